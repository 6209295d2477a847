// Stand-in for the Unity engine's Renderer family, ParticleSystem and Camera. Nothing is drawn: renderers hold their
// materials and sorting values, a particle system only keeps time, the camera does plain projection maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials;
        Renderer m_InstancedBy;   // this renderer once it has its own copies; a field copy of a renderer has not
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingLayerID { get; set; }
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public bool receiveShadows { get; set; }

        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        Material[] Shared
        {
            get
            {
                if (m_Materials == null) m_Materials = new Material[] { new Material() };
                return m_Materials;
            }
        }

        // Like Unity, reading material(s) gives this renderer its own copies the first time.
        void Instance()
        {
            if (ReferenceEquals(m_InstancedBy, this)) return;
            Material[] copies = (Material[])Shared.Clone();
            for (int i = 0; i < copies.Length; i++)
            {
                if (copies[i] == null) continue;
                Material copy = new Material(copies[i]);
                copy.name = copies[i].name + " (Instance)";
                copies[i] = copy;
            }
            m_Materials = copies;
            m_InstancedBy = this;
        }

        public Material sharedMaterial
        {
            get { Material[] s = Shared; return s.Length > 0 ? s[0] : null; }
            set { m_Materials = new Material[] { value }; m_InstancedBy = null; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Shared.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_InstancedBy = null; }
        }

        public Material material
        {
            get { Instance(); Material[] s = Shared; return s.Length > 0 ? s[0] : null; }
            set { m_Materials = new Material[] { value }; m_InstancedBy = this; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])Shared.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_InstancedBy = this; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Color m_Color = Color.white;

        public Sprite sprite { get; set; }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public sealed class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; }
        public float velocityScale { get; set; }
        public float maxParticleSize { get; set; }
    }

    // Plays for `duration` seconds of game time (or for ever when looping) from Play or, with playOnAwake, from the
    // first time it is asked; emits nothing.
    public sealed class ParticleSystem : Component
    {
        bool m_Started;
        bool m_Playing;
        float m_StartTime;

        public ParticleSystem()
        {
            duration = 5f;
            startSize = 1f;
            startSpeed = 5f;
            startLifetime = 5f;
            startColor = Color.white;
            playbackSpeed = 1f;
            playOnAwake = true;
        }

        void AutoStart()
        {
            if (m_Started) return;
            m_Started = true;
            m_Playing = playOnAwake;
            m_StartTime = Time.time;
        }

        public float duration { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public float startSize { get; set; }
        public float startSpeed { get; set; }
        public float startLifetime { get; set; }
        public float startDelay { get; set; }
        public Color startColor { get; set; }
        public float startRotation { get; set; }
        public float gravityModifier { get; set; }
        public float playbackSpeed { get; set; }
        public float emissionRate { get; set; }
        public bool enableEmission { get; set; }
        public int particleCount { get { return 0; } }

        public float time
        {
            get { return isPlaying ? (Time.time - m_StartTime) % Math.Max(duration, 0.0001f) : 0f; }
        }

        public bool isPlaying
        {
            get { AutoStart(); return m_Playing && (loop || Time.time - m_StartTime < startDelay + duration); }
        }

        public bool isStopped { get { return !isPlaying; } }

        ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
        }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Targets(withChildren))
            {
                if (p.isPlaying) continue;
                p.m_Started = true;
                p.m_Playing = true;
                p.m_StartTime = Time.time;
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in Targets(withChildren))
            {
                p.m_Started = true;
                p.m_Playing = false;
            }
        }
        public void Pause() { Stop(true); }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Emit(int count) { }
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public Camera()
        {
            orthographicSize = 5f;
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            cullingMask = -1;
            rect = new Rect(0f, 0f, 1f, 1f);
            clearFlags = CameraClearFlags.Skybox;
        }

        // The first enabled camera on an active object tagged "MainCamera", or null as in Unity.
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }

        public static Camera current { get { return main; } }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.activeInHierarchy)
                        list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        public int eventMask { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public Rect rect { get; set; }
        public bool useOcclusionCulling { get; set; }
        public Texture targetTexture { get; set; }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
        }

        // Camera space ignores the transform's scale, as Unity's view matrix does.
        Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromCamera(Vector3 local) { return transform.position + transform.rotation * local; }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToCamera(position);
            float halfH, halfW;
            if (orthographic)
            {
                halfH = orthographicSize;
                halfW = halfH * aspect;
            }
            else
            {
                float z = Math.Abs(local.z) < 1E-06f ? 1E-06f : local.z;
                halfH = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
                halfW = halfH * aspect;
            }
            return new Vector3((local.x / halfW + 1f) * 0.5f, (local.y / halfH + 1f) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            float halfW = halfH * aspect;
            return FromCamera(new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect p = pixelRect;
            return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
                return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.rotation * Vector3.forward);
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(transform.position, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        public void Render() { }
    }
}
