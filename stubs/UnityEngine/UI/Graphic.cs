// Stand-in for UnityEngine.UI.Graphic (Unity's uGUI): a UI element with a colour whose mesh is rebuilt through
// OnPopulateMesh once a frame after it was marked dirty. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> _dirtyGraphics = new List<Graphic>();

        [SerializeField]
        private Color _color = Color.white;
        private VertexHelper _vertexHelper;

        public virtual Color color
        {
            get { return _color; }
            set
            {
                if (_color == value)
                {
                    return;
                }
                _color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
        }

        /// <summary>
        /// Queues the graphic; its mesh is rebuilt with OnPopulateMesh on the next frame tick, as Unity
        /// rebuilds dirty graphics once a frame.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
            if (_dirtyGraphics.Contains(this))
            {
                return;
            }
            _dirtyGraphics.Add(this);
            EngineLoop.FrameTick -= RebuildDirtyGraphics;
            EngineLoop.FrameTick += RebuildDirtyGraphics;
        }

        public Rect GetPixelAdjustedRect()
        {
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect : new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Fills vh with the graphic's mesh: by default one quad over the rect in the graphic's colour.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.x, r.y), color32, new Vector4(0, 0, 0, 0));
            vh.AddVert(new Vector3(r.x, r.y + r.height), color32, new Vector4(0, 1, 0, 0));
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height), color32, new Vector4(1, 1, 0, 0));
            vh.AddVert(new Vector3(r.x + r.width, r.y), color32, new Vector4(1, 0, 0, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        private void RebuildMesh()
        {
            if (_vertexHelper == null)
            {
                _vertexHelper = new VertexHelper();
            }
            _vertexHelper.Clear();
            OnPopulateMesh(_vertexHelper);
        }

        private static void RebuildDirtyGraphics()
        {
            EngineLoop.FrameTick -= RebuildDirtyGraphics;
            Graphic[] dirty = _dirtyGraphics.ToArray();
            _dirtyGraphics.Clear();
            foreach (Graphic graphic in dirty)
            {
                if (graphic == null || !graphic.IsActive())
                {
                    continue;
                }
                try
                {
                    graphic.RebuildMesh();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
