// Stand-in for the Unity engine's Renderer family, ParticleSystem and Camera. Nothing is drawn: renderers hold their
// materials and sorting values, a particle system only keeps time, the camera does plain projection maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials;
        int m_InstancedFor;   // this renderer's id once it has its own copies; a copy of the renderer has another id
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get; set; }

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
            if (m_InstancedFor == GetInstanceID()) return;
            Material[] copies = (Material[])Shared.Clone();
            for (int i = 0; i < copies.Length; i++)
            {
                if (copies[i] == null) continue;
                Material copy = new Material(copies[i]);
                copy.name = copies[i].name + " (Instance)";
                copies[i] = copy;
            }
            m_Materials = copies;
            m_InstancedFor = GetInstanceID();
        }

        public Material sharedMaterial
        {
            get { Material[] s = Shared; return s.Length > 0 ? s[0] : null; }
            set { m_Materials = new Material[] { value }; m_InstancedFor = 0; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Shared.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_InstancedFor = 0; }
        }

        public Material material
        {
            get { Instance(); Material[] s = Shared; return s.Length > 0 ? s[0] : null; }
            set { m_Materials = new Material[] { value }; m_InstancedFor = GetInstanceID(); }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])Shared.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_InstancedFor = GetInstanceID(); }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Color m_Color = Color.white;

        public Sprite sprite { get; set; }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; }
        public float velocityScale { get; set; }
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
            // Looping is left false here, while a particle system newly made in Unity loops by
            // default, so isPlaying ends after startDelay + duration unless loop is set.
            duration = 5f;
            startSize = 1f;
            startSpeed = 5f;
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
        public float startDelay { get; set; }
        public float gravityModifier { get; set; }

        public bool isPlaying
        {
            // Playing ends exactly at startDelay + duration here, while Unity keeps isPlaying true
            // until the last emitted particles have died.
            get { AutoStart(); return m_Playing && (loop || Time.time - m_StartTime < startDelay + duration); }
        }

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
    }

    public sealed class Camera : Behaviour
    {
        public Camera()
        {
            orthographicSize = 5f;
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            rect = new Rect(0f, 0f, 1f, 1f);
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

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float depth { get; set; }
        public Rect rect { get; set; }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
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

        /// <summary>
        /// ScreenToViewportPoint and ViewportPointToRay are private here, while Unity's Camera
        /// exposes both as public methods.
        /// </summary>
        Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
                return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.rotation * Vector3.forward);
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            // A perspective ray here starts at the camera's position, while Unity's
            // ScreenPointToRay starts the ray on the near clip plane; the direction through that
            // near-plane point is the same.
            return new Ray(transform.position, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
