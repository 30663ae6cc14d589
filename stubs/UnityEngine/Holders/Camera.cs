// Stand-in for UnityEngine.Camera: holds its settings and maps between world, viewport and screen as a plain
// orthographic projection centred on the camera's position, looking along +z, whatever its rotation or
// projection settings. Nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField]
        private float _orthographicSize = 5f;
        [SerializeField]
        private float _fieldOfView = 60f;
        [SerializeField]
        private Rect _rect = new Rect(0, 0, 1, 1);

        /// <summary>
        /// The first enabled camera on an active object, or null when there is none.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera != null && camera.enabled && camera.gameObject.activeInHierarchy)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        public float fieldOfView
        {
            get { return _fieldOfView; }
            set { _fieldOfView = value; }
        }

        /// <summary>
        /// The normalized viewport rect on the screen.
        /// </summary>
        public Rect rect
        {
            get { return _rect; }
            set { _rect = value; }
        }

        /// <summary>
        /// Width over height of the camera's part of the screen.
        /// </summary>
        public float aspect
        {
            get
            {
                float height = PixelHeight;
                return height > 0 ? PixelWidth / height : 1f;
            }
        }

        private float PixelWidth
        {
            get { return Screen.width * _rect.width; }
        }

        private float PixelHeight
        {
            get { return Screen.height * _rect.height; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            float halfHeight = _orthographicSize;
            float halfWidth = _orthographicSize * aspect;
            float x = halfWidth != 0 ? offset.x / (2f * halfWidth) + 0.5f : 0.5f;
            float y = halfHeight != 0 ? offset.y / (2f * halfHeight) + 0.5f : 0.5f;
            return new Vector3(x, y, offset.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(
                Screen.width * _rect.x + viewport.x * PixelWidth,
                Screen.height * _rect.y + viewport.y * PixelHeight,
                viewport.z);
        }

        /// <summary>
        /// The world point at screen position (x, y) and distance z in front of the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float pixelWidth = PixelWidth;
            float pixelHeight = PixelHeight;
            float viewportX = pixelWidth != 0 ? (position.x - Screen.width * _rect.x) / pixelWidth : 0.5f;
            float viewportY = pixelHeight != 0 ? (position.y - Screen.height * _rect.y) / pixelHeight : 0.5f;
            Vector3 origin = transform.position;
            return new Vector3(
                origin.x + (viewportX - 0.5f) * 2f * _orthographicSize * aspect,
                origin.y + (viewportY - 0.5f) * 2f * _orthographicSize,
                origin.z + position.z);
        }

        /// <summary>
        /// A ray from the screen point on the camera's plane, pointing along +z.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0));
            return new Ray(origin, new Vector3(0, 0, 1));
        }
    }
}
