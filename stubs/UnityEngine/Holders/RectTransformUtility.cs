// Stand-in for UnityEngine.RectTransformUtility: conversions between screen points and UI rects, through the
// Camera stand-in's plain orthographic mapping. Without a camera (an overlay canvas), world and screen
// coordinates are the same.
namespace UnityEngine
{
    public sealed class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }

        /// <summary>
        /// The world point under screenPoint on the plane of rect (at the rect's z). Always hits, as the
        /// camera looks straight at the plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            float planeZ = rect != null ? rect.position.z : 0f;
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, planeZ);
                return true;
            }
            float distance = planeZ - cam.transform.position.z;
            worldPoint = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, distance));
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 worldPoint;
            if (rect == null || !ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
            {
                localPoint = new Vector2(0, 0);
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(worldPoint);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
