// Stand-in for UnityEngine.Camera: projection maths and viewports; Render draws nothing, it only clears its target to a colour.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(49 / 255f, 77 / 255f, 121 / 255f, 5 / 255f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);

        bool customProjection;
        Matrix4x4 projection;

        /// <summary>The enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>The viewport in pixels: rect clamped to 0..1 and scaled by the target size.</summary>
        public Rect pixelRect
        {
            get
            {
                float x0 = Mathf.Clamp(rect.x, 0f, 1f), y0 = Mathf.Clamp(rect.y, 0f, 1f);
                float x1 = Mathf.Clamp(rect.x + rect.width, 0f, 1f), y1 = Mathf.Clamp(rect.y + rect.height, 0f, 1f);
                float w = TargetWidth, h = TargetHeight;
                return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
            }
            set
            {
                float w = TargetWidth, h = TargetHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        /// <summary>
        /// Unlike Unity, where assigning aspect overrides the pixel ratio until ResetAspect is
        /// called, this stub has no setter. It always derives aspect from pixelRect and gives 1 for
        /// a zero-height viewport.
        /// </summary>
        public float aspect
        {
            get { Rect p = pixelRect; return p.height > 0 ? p.width / p.height : 1f; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection) return projection;
                float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                float n = nearClipPlane, far = farClipPlane;
                Matrix4x4 m = new Matrix4x4();
                m[0, 0] = f / aspect;
                m[1, 1] = f;
                m[2, 2] = -(far + n) / (far - n);
                m[2, 3] = -2f * far * n / (far - n);
                m[3, 2] = -1f;
                return m;
            }
            set { projection = value; customProjection = true; }
        }

        public void ResetProjectionMatrix() { customProjection = false; }

        // Camera space looks down -z; the transform's scale is ignored, as in Unity.
        internal Matrix4x4 CameraToWorld
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1)); }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = MatrixMath.MultiplyPoint3x4(MatrixMath.Invert(CameraToWorld), position);
            float x, y, w;
            MatrixMath.Project(projectionMatrix, view, out x, out y, out w);
            // Points behind the camera are mirrored as in Unity (w negative); w == 0 is left as is.
            if (w != 0) { x /= w; y /= w; }
            return new Vector3((x + 1) * 0.5f, (y + 1) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        // The camera-space points on the near and far planes under a screen point.
        void ScreenToNearFar(Vector3 screen, out Vector3 near, out Vector3 far)
        {
            Vector3 v = ScreenToViewportPoint(screen);
            Matrix4x4 inv = MatrixMath.Invert(projectionMatrix);
            float nx = v.x * 2 - 1, ny = v.y * 2 - 1;
            near = MatrixMath.Unproject(inv, nx, ny, -1);
            far = MatrixMath.Unproject(inv, nx, ny, 1);
        }

        /// <summary>z of the result is the distance in front of the camera, as in Unity.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 near, far;
            ScreenToNearFar(position, out near, out far);
            float s = (far.z - near.z) != 0 ? (-position.z - near.z) / (far.z - near.z) : 0;
            return MatrixMath.MultiplyPoint3x4(CameraToWorld, near + (far - near) * s);
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near, far;
            ScreenToNearFar(position, out near, out far);
            Matrix4x4 c2w = CameraToWorld;
            Vector3 a = MatrixMath.MultiplyPoint3x4(c2w, near);
            Vector3 b = MatrixMath.MultiplyPoint3x4(c2w, far);
            return new Ray(a, (b - a).normalized);
        }

        /// <summary>Draws nothing: clears the target (targetTexture or the screen) to the clear colour.</summary>
        public void Render()
        {
            Color c;
            switch (clearFlags)
            {
                // Unity draws the skybox material here, falling back to RenderSettings.skybox when
                // the camera has no Skybox component. This stub only takes the Skybox component
                // material's colour, or else backgroundColor.
                case CameraClearFlags.Skybox:
                    Skybox sb = GetComponent<Skybox>();
                    c = sb != null && sb.material != null ? sb.material.color : backgroundColor;
                    break;
                case CameraClearFlags.SolidColor:
                    c = backgroundColor;
                    break;
                default:
                    return;
            }
            if (targetTexture != null) targetTexture.clearColor = c;
            else RenderTexture.screenClearColor = c;
        }

        // World-space frustum test of an axis-aligned box: false when all corners lie outside one clip plane.
        internal bool Sees(Bounds b)
        {
            Matrix4x4 w2c = MatrixMath.Invert(CameraToWorld);
            Matrix4x4 p = projectionMatrix;
            int[] outside = new int[6];
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z);
                float x, y, w;
                Vector3 view = MatrixMath.MultiplyPoint3x4(w2c, corner);
                MatrixMath.Project(p, view, out x, out y, out w);
                float z = p[2, 0] * view.x + p[2, 1] * view.y + p[2, 2] * view.z + p[2, 3];
                if (x < -w) outside[0]++;
                if (x > w) outside[1]++;
                if (y < -w) outside[2]++;
                if (y > w) outside[3]++;
                if (z < -w) outside[4]++;
                if (z > w) outside[5]++;
            }
            foreach (int n in outside) if (n == 8) return false;
            return true;
        }
    }

    // 4x4 helpers on Unity's row/column indexer, used by cameras and physics.
    internal static class MatrixMath
    {
        public static Vector3 MultiplyPoint3x4(Matrix4x4 m, Vector3 p)
        {
            return new Vector3(
                m[0, 0] * p.x + m[0, 1] * p.y + m[0, 2] * p.z + m[0, 3],
                m[1, 0] * p.x + m[1, 1] * p.y + m[1, 2] * p.z + m[1, 3],
                m[2, 0] * p.x + m[2, 1] * p.y + m[2, 2] * p.z + m[2, 3]);
        }

        // Clip-space x, y and w of a camera-space point.
        public static void Project(Matrix4x4 p, Vector3 v, out float x, out float y, out float w)
        {
            x = p[0, 0] * v.x + p[0, 1] * v.y + p[0, 2] * v.z + p[0, 3];
            y = p[1, 0] * v.x + p[1, 1] * v.y + p[1, 2] * v.z + p[1, 3];
            w = p[3, 0] * v.x + p[3, 1] * v.y + p[3, 2] * v.z + p[3, 3];
        }

        // Normalized device coordinates back to camera space through the inverse projection.
        public static Vector3 Unproject(Matrix4x4 inv, float x, float y, float z)
        {
            float[] r = new float[4];
            for (int i = 0; i < 4; i++)
                r[i] = inv[i, 0] * x + inv[i, 1] * y + inv[i, 2] * z + inv[i, 3];
            return new Vector3(r[0] / r[3], r[1] / r[3], r[2] / r[3]);
        }

        public static Matrix4x4 Invert(Matrix4x4 m)
        {
            // Gauss-Jordan elimination with partial pivoting.
            float[,] a = new float[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = m[i, j];
                a[i, 4 + i] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++)
                    if (System.Math.Abs(a[r, c]) > System.Math.Abs(a[pivot, c])) pivot = r;
                if (a[pivot, c] == 0) return new Matrix4x4();
                for (int j = 0; j < 8; j++) { float t = a[c, j]; a[c, j] = a[pivot, j]; a[pivot, j] = t; }
                float d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                {
                    if (r == c || a[r, c] == 0) continue;
                    float f = a[r, c];
                    for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                }
            }
            Matrix4x4 inv = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) inv[i, j] = a[i, 4 + j];
            return inv;
        }
    }
}
