// Stand-in for Unity's UnityEngine.Camera (plain stand-in, nothing is rendered). Screen <-> world uses
// a fixed orthographic mapping that ignores rotation: the screen (Screen.width x Screen.height pixels,
// origin bottom-left) spans 2 * orthographicSize world units vertically around the camera's position,
// so world = camera.position + (pixel - screen centre) * (2 * orthographicSize / Screen.height), and
// world z = camera z + the point's z (its distance from the camera). WorldToScreenPoint is the inverse.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera (on an active object) tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled)
                    {
                        continue;
                    }
                    if (c.tag == "MainCamera")
                    {
                        return c;
                    }
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        float UnitsPerPixel
        {
            get { return 2f * orthographicSize / Screen.height; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float k = UnitsPerPixel;
            return new Vector3(cam.x + (position.x - Screen.width / 2f) * k, cam.y + (position.y - Screen.height / 2f) * k, cam.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float k = UnitsPerPixel;
            return new Vector3((position.x - cam.x) / k + Screen.width / 2f, (position.y - cam.y) / k + Screen.height / 2f, position.z - cam.z);
        }

        /// <summary>A ray from the screen point on the camera's plane, straight along +z.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            position.z = 0f;
            return new Ray(ScreenToWorldPoint(position), Vector3.forward);
        }
    }
}
