// Stand-in for the engine's Camera: orthographic only, unrotated, looking along +z and filling the screen; converts
// between world, viewport and screen points from its position, orthographicSize and the screen's aspect. A stand-in.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in Component.all)
                {
                    if (c is Camera cam && !cam.destroyed && cam.enabledSelf && cam.go.activeInHierarchy
                        && cam.go.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float height = 2f * orthographicSize;
            return new Vector3((position.x - cam.x) / (height * aspect) + 0.5f, (position.y - cam.y) / height + 0.5f,
                               position.z - cam.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float height = 2f * orthographicSize;
            return new Vector3(cam.x + (position.x - 0.5f) * height * aspect, cam.y + (position.y - 0.5f) * height,
                               cam.z + position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
    }
}
