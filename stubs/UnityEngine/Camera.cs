/* Stand-in for Unity's Camera (projection maths between world, viewport and screen; rendering draws nothing)
   and GeometryUtility (frustum planes and box tests). */
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float? fixedAspect;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// These are private here, though Unity's Camera exposes pixelWidth and pixelHeight
        /// publicly; without a target texture both follow Screen, so every projection below tracks
        /// Screen.SetResolution.
        /// </summary>
        int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => fixedAspect ?? (float)pixelWidth / pixelHeight; set => fixedAspect = value; }

        // Nothing is drawn: the target stays blank.
        public void Render() { }

        // Half the view's extent at depth 1 (perspective) or at any depth (orthographic).
        Vector2 HalfExtent(float depth)
        {
            float hy = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(hy * aspect, hy);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 e = HalfExtent(v.z);
            return new Vector3((v.x / e.x + 1f) * 0.5f, (v.y / e.y + 1f) * 0.5f, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 e = HalfExtent(position.z);
            var local = new Vector3((position.x * 2f - 1f) * e.x, (position.y * 2f - 1f) * e.y, position.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { var v = WorldToViewportPoint(position); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        /// <summary>
        /// This is private here as well, unlike Unity's public ScreenToViewportPoint.
        /// </summary>
        Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(o, orthographic ? transform.forward : o - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point into the frustum.
        public static void CalculateFrustumPlanes(Camera camera, Plane[] planes)
        {
            Vector3 C(float x, float y, float z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
            float n = camera.nearClipPlane, f = camera.farClipPlane;
            Vector3 center = C(0.5f, 0.5f, (n + f) * 0.5f);
            Plane P(Vector3 a, Vector3 b, Vector3 c)
            {
                var p = new Plane(Vector3.Cross(b - a, c - a), a);
                return p.GetDistanceToPoint(center) < 0 ? new Plane(-p.normal, -p.distance) : p;
            }
            planes[0] = P(C(0, 0, n), C(0, 1, n), C(0, 0, f));
            planes[1] = P(C(1, 0, n), C(1, 1, n), C(1, 0, f));
            planes[2] = P(C(0, 0, n), C(1, 0, n), C(0, 0, f));
            planes[3] = P(C(0, 1, n), C(1, 1, n), C(0, 1, f));
            planes[4] = P(C(0, 0, n), C(1, 0, n), C(0, 1, n));
            planes[5] = P(C(0, 0, f), C(1, 0, f), C(0, 1, f));
        }

        // False when the box lies wholly behind any plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                Vector3 n = p.normal, e = bounds.extents;
                float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (p.GetDistanceToPoint(bounds.center) + r < 0) return false;
            }
            return true;
        }
    }
}
