/*
 * Draws a soft horizontal band across the graphic's rect, eight vertices in four rows that reach
 * 50 units past each side. The outer rows are transparent and the inner rows use shineColor's
 * alpha, so the band fades in and out vertically. Width scales every row's position and Yoffset
 * shifts them all together. Setting either property marks the graphic dirty, and Unity then
 * rebuilds the mesh through OnPopulateMesh.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class ShineEffect : MaskableGraphic
    {
        public Color shineColor;

        [SerializeField]
        float yoffset = -1f;
        [SerializeField]
        float width = 1f;

        public float Yoffset
        {
            get { return this.yoffset; }
            set { this.SetVerticesDirty(); this.yoffset = value; }
        }

        public float Width
        {
            get { return this.width; }
            set { this.SetAllDirty(); this.width = value; }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Rect bounds = this.GetPixelAdjustedRect();
           
            Vector4 v = new Vector4(bounds.x, bounds.y, bounds.x + bounds.width, bounds.y + bounds.height);

            // Despite its name, this is twice the rect height. A 100-unit rect gives 200, so the
            // default yoffset of -1 shifts every row down by 200.
            float halfHeight = (v.w - v.y)*2;


            Color32 color32 = shineColor;

            vh.Clear();

            //Vertical Shape
            color32.a = (byte)0;
            // Bottom row, fully transparent. Its y is width times the rect's bottom edge plus the
            // offset.
            vh.AddVert(new Vector3(v.x-50f, (width * v.y)+(yoffset * halfHeight)), color32, new Vector2(0, 0));
            vh.AddVert(new Vector3(v.z+50f, (width * v.y)+(yoffset * halfHeight)), color32, new Vector2(1, 0));
            // shineColor.a runs from 0 to 1 and is scaled to a byte, so 0.5 becomes 127.
            color32.a = (byte)((shineColor.a) * 255);

            // The inner rows sit at a quarter of the bottom and top edge coordinates. For a
            // centred rect from -50 to 50 with width 1, they land at -12.5 and 12.5, so the opaque
            // part hugs the middle.
            vh.AddVert(new Vector3(v.x-50f, (width * (v.y/4))+(yoffset * halfHeight)), color32, new Vector2(0, 1));
            vh.AddVert(new Vector3(v.z+50f, (width * (v.y/4))+(yoffset * halfHeight)), color32, new Vector2(1, 1));

            color32.a = (byte)((shineColor.a) * 255);

            vh.AddVert(new Vector3(v.x-50f, (width * (v.w/4))+(yoffset * halfHeight)), color32, new Vector2(0, 1));
            vh.AddVert(new Vector3(v.z+50f, (width * (v.w/4))+(yoffset * halfHeight)), color32, new Vector2(1, 1));

            color32.a = (byte)((shineColor.a) * 255);
            // The top row goes back to transparent, so the band fades out on both edges.
            color32.a = (byte)0;
            vh.AddVert(new Vector3(v.x-50f, (width * v.w)+(yoffset * halfHeight)), color32, new Vector2(0, 1));
            vh.AddVert(new Vector3(v.z+50f, (width * v.w)+(yoffset * halfHeight)), color32, new Vector2(1, 1));

            // Even indices are the left vertices and odd indices the right ones. Each pair of
            // triangles fills the quad between two rows: 0-3, then 2-5, then 4-7.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 1);

            vh.AddTriangle(2, 3, 4);
            vh.AddTriangle(4, 5, 3);

            vh.AddTriangle(4, 5, 6);
            vh.AddTriangle(6, 7, 5);
        }

        public void Triangulate(VertexHelper vh)
        {
            int count = vh.currentVertCount;

            Debug.Log(count - 2);

            // This adds quads between consecutive row pairs. With 8 vertices the bound is
            // (8-2)/2+1 = 4, so i takes 0, 2 and 4, which gives the same six triangles as above.
            for (int i = 0; i <= (count - 2) / 2 + 1; i += 2)
            {
                vh.AddTriangle(i, i + 1, i + 2);
                vh.AddTriangle(i + 2, i + 3, i + 1);

            }
        }
    
    }   
}
