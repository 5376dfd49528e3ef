// Stand-in for the Unity engine's Camera (UnityEngine); no engine on this machine.
using System.Collections.Generic;

namespace UnityEngine
{
    // Holds its settings and does the projection math of a camera; nothing is rendered.
    public class Camera : Behaviour
    {
        /// <summary>
        /// Both clip distances are fixed at Unity's default values here, while Unity's Camera
        /// exposes them as nearClipPlane and farClipPlane, which can be set.
        /// </summary>
        const float NearClipPlane = 0.3f;
        const float FarClipPlane = 1000f;

        public float fieldOfView { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public int cullingMask { get; set; }
        public Rect rect { get; set; }

        public Camera()
        {
            fieldOfView = 60f;
            orthographicSize = 5f;
            cullingMask = -1;
            rect = new Rect(0f, 0f, 1f, 1f);
        }

        public float fov
        {
            get { return fieldOfView; }
            set { fieldOfView = value; }
        }

        // The enabled cameras on active objects.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> cameras = new List<Camera>();
                foreach (Camera c in (Camera[])FindObjectsOfType(typeof(Camera)))
                {
                    if (c.enabled)
                        cameras.Add(c);
                }
                return cameras.ToArray();
            }
        }

        // The first enabled camera tagged "MainCamera".
        public static Camera mainCamera
        {
            get
            {
                foreach (Camera c in allCameras)
                {
                    if (c.tag == "MainCamera")
                        return c;
                }
                return null;
            }
        }

        /// <summary>
        /// The aspect is always derived from the screen size and rect here and cannot be set,
        /// unlike Unity, where setting it overrides that ratio.
        /// </summary>
        public float aspect
        {
            get
            {
                Rect r = rect;
                float h = Screen.height * r.height;
                return h > 0f ? Screen.width * r.width / h : 1f;
            }
        }

        // OpenGL-style, as Unity's: the camera looks down -z in camera space.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m22 = -1f;
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                Matrix4x4 m = new Matrix4x4();
                float depth = FarClipPlane - NearClipPlane;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / depth;
                    m.m23 = -(FarClipPlane + NearClipPlane) / depth;
                    m.m33 = 1f;
                }
                else
                {
                    float f = 1f / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                    m.m00 = f / aspect;
                    m.m11 = f;
                    m.m22 = -(FarClipPlane + NearClipPlane) / depth;
                    m.m23 = -2f * FarClipPlane * NearClipPlane / depth;
                    m.m32 = -1f;
                }
                return m;
            }
        }

        // x and y from 0 to 1 across the camera's view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
    }
}
