/*
 * Keeps a camera's viewport matched to a screen panel at any window size and can animate the
 * camera. Each frame, LateUpdate reads the assigned Panel's rectangle, shrinks it by borderWidth
 * on every side, and converts it into the normalized viewport rect the camera renders into.
 * SetMoveTargets starts DOTween animations that shift position, roll and orthographic size by
 * offsets from their current values.
 */
using UnityEngine;
using DG.Tweening;

namespace Derelicts
{
    public class ComicPanelCamera : MonoBehaviour
    {
        /// <summary>
        /// Inset in reference-resolution units, taken off each side of the panel before it becomes
        /// the viewport.
        /// </summary>
        public float borderWidth;

        private Camera _camera;

        public RectTransform Panel { get; set; }

        public Camera Camera {
            get { return _camera; }
        }

        public float Size {
            get { return _camera.orthographicSize; }
            set { _camera.orthographicSize = value; }
        }

        void Awake()
        {
            // Requires a Camera on this GameObject; Size, SetEnabled and LateUpdate all depend on
            // this being set first.
            _camera = GetComponent<Camera>();
        }

        public void SetEnabled(bool enabled)
        {
            _camera.enabled = enabled;
        }

        /// <summary>
        /// All three offsets are added to values read at call time and share one duration and
        /// InOutSine ease; rotation changes only the z (roll) angle.
        /// </summary>
        public void SetMoveTargets(Vector3 moveOffset, float rotationOffset, float zoomOffset, float duration)
        {
            transform.DOMove(transform.position + moveOffset, duration).SetEase(Ease.InOutSine);

            Vector3 eulerAngles = transform.rotation.eulerAngles;
            transform.DORotate(new Vector3(eulerAngles.x, eulerAngles.y, eulerAngles.z + rotationOffset), duration).SetEase(Ease.InOutSine);
            _camera.DOOrthoSize(_camera.orthographicSize + zoomOffset, duration).SetEase(Ease.InOutSine);
        }

        void LateUpdate()
        {
            // With no panel, the viewport keeps whatever rect it last had.
            if (Panel == null)
                return;

            // derive a corresponding profile space rect
            Vector2 refRes = CombatUIManager.Instance.referenceResolution;
            Rect profileRect = new Rect
            {
                min = Panel.anchoredPosition,
                max = Panel.anchoredPosition + Panel.sizeDelta
            };

            // NOTE the following calculations are horrible, but oh well. fingers crossed
            // that they never change. the main problem is that all camera viewrects are
            // relative to their target frame buffer, which alreay accounts for the size
            // of the game window, which is not what we want here because we want the
            // panel camera to always render to the same relative viewport defined by the
            // refRes, no matter what the actual window resolution is.

            Vector2 profileUnitMin = profileRect.min + new Vector2(borderWidth, borderWidth);
            // Dividing by the reference height times the main camera's aspect scales width the
            // same way as height, e.g. refRes.y 1080 at 16:9 gives 1920, so x 110 becomes about
            // 0.057.
            profileUnitMin.x /= refRes.y * CombatUIManager.Instance.MainCamera.aspect;
            profileUnitMin.y /= refRes.y;

            Rect camRect = new Rect();
            camRect.min = profileUnitMin;

            Vector2 profileUnitMax = profileRect.max - new Vector2(borderWidth, borderWidth);
            profileUnitMax.x /= refRes.y * CombatUIManager.Instance.MainCamera.aspect;
            profileUnitMax.y /= refRes.y;

            camRect.max = profileUnitMax;
            _camera.rect = camRect;
        }
    }

}
