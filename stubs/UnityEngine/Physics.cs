// Stand-in for the Unity engine's Collider, BoxCollider, Rigidbody and Physics. No bodies move; the only simulation is
// trigger overlap of box colliders (world-space boxes, tested as axis-aligned), raising OnTriggerEnter/OnTriggerExit
// once per frame from Physics.UpdateTriggers. Ray casts hit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>
        /// A plain Collider has zero-size bounds at its object's position in this stub, where Unity
        /// gives the world-space box around the collider's shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        internal static readonly List<BoxCollider> all = new List<BoxCollider>();

        public BoxCollider()
        {
            size = Vector3.one;
            lock (all) all.Add(this);
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        // The rotated, scaled box, enclosed in an axis-aligned box.
        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 scale = t.lossyScale;
                Vector3 half = new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)) * 0.5f;
                Quaternion r = t.rotation;
                Vector3 ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward;
                Vector3 extents = new Vector3(
                    Math.Abs(ax.x) * half.x + Math.Abs(ay.x) * half.y + Math.Abs(az.x) * half.z,
                    Math.Abs(ax.y) * half.x + Math.Abs(ay.y) * half.y + Math.Abs(az.y) * half.z,
                    Math.Abs(ax.z) * half.x + Math.Abs(ay.z) * half.y + Math.Abs(az.z) * half.z);
                return new Bounds(t.TransformPoint(center), extents * 2f);
            }
        }
    }

    public sealed class Rigidbody : Component
    {
        public Rigidbody() { useGravity = true; }

        public bool isKinematic { get; set; }
        public bool useGravity { get; set; }
    }

    public class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }

        struct Pair
        {
            public Collider a, b;
        }

        static readonly Dictionary<long, Pair> touching = new Dictionary<long, Pair>();

        static bool Usable(BoxCollider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        static long Key(Collider a, Collider b)
        {
            return ((long)a.GetInstanceID() << 32) ^ (uint)b.GetInstanceID();
        }

        static void Send(Collider self, Rigidbody body, string message, Collider other)
        {
            self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != self.gameObject && body.gameObject != null)
                body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        // Called once per frame by the engine loop. A pair counts when at least one box is a trigger and at least one
        // has a Rigidbody on its object or a parent. As in Unity 5, disabling or destroying a collider ends its
        // contacts without OnTriggerExit.
        internal static void UpdateTriggers()
        {
            List<BoxCollider> live = new List<BoxCollider>();
            lock (BoxCollider.all)
            {
                BoxCollider.all.RemoveAll(c => c == null);
                foreach (BoxCollider c in BoxCollider.all)
                    if (Usable(c)) live.Add(c);
            }

            int n = live.Count;
            Rigidbody[] bodies = new Rigidbody[n];
            Bounds[] boxes = new Bounds[n];
            for (int i = 0; i < n; i++)
            {
                bodies[i] = live[i].GetComponentInParent<Rigidbody>();
                if (bodies[i] != null)
                    boxes[i] = live[i].bounds;
            }

            HashSet<long> now = new HashSet<long>();
            List<Pair> entered = new List<Pair>();
            for (int i = 0; i < n; i++)
            {
                if (bodies[i] == null) continue;
                for (int j = 0; j < n; j++)
                {
                    if (i == j || (bodies[j] != null && j < i)) continue;
                    BoxCollider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (bodies[j] == bodies[i]) continue;
                    if (bodies[j] == null) boxes[j] = b.bounds;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    BoxCollider first = a.GetInstanceID() < b.GetInstanceID() ? a : b;
                    BoxCollider second = first == a ? b : a;
                    long key = Key(first, second);
                    if (!now.Add(key)) continue;
                    if (!touching.ContainsKey(key))
                    {
                        Pair p = new Pair { a = first, b = second };
                        touching[key] = p;
                        entered.Add(p);
                    }
                }
            }

            List<Pair> exited = new List<Pair>();
            foreach (KeyValuePair<long, Pair> kv in new List<KeyValuePair<long, Pair>>(touching))
            {
                if (now.Contains(kv.Key)) continue;
                touching.Remove(kv.Key);
                BoxCollider a = kv.Value.a as BoxCollider, b = kv.Value.b as BoxCollider;
                if (Usable(a) && Usable(b))
                    exited.Add(kv.Value);
            }

            // Only exit and enter messages are sent: no OnTriggerStay is ever raised here, whereas
            // Unity sends it for each touching pair on every physics step.
            foreach (Pair p in exited)
            {
                if (!Usable((BoxCollider)p.a) || !Usable((BoxCollider)p.b)) continue;
                Send(p.a, p.a.attachedRigidbody, "OnTriggerExit", p.b);
                if (!Usable((BoxCollider)p.a) || !Usable((BoxCollider)p.b)) continue;
                Send(p.b, p.b.attachedRigidbody, "OnTriggerExit", p.a);
            }
            foreach (Pair p in entered)
            {
                if (!Usable((BoxCollider)p.a) || !Usable((BoxCollider)p.b)) continue;
                Send(p.a, p.a.attachedRigidbody, "OnTriggerEnter", p.b);
                if (!Usable((BoxCollider)p.a) || !Usable((BoxCollider)p.b)) continue;
                Send(p.b, p.b.attachedRigidbody, "OnTriggerEnter", p.a);
            }
        }
    }
}
