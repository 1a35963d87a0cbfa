// Stand-in for Unity's physics module (Physics, Collider and its shapes, Rigidbody, RaycastHit, Collision,
// ContactPoint, LayerMask): Unity is not available here. No simulation: a body keeps its values and the step
// adds the forces given since the last step and moves it by its velocity (gravity, plain drag); queries test
// colliders by their world bounds; trigger messages are sent where a trigger's bounds overlap another collider's
// and one of them has a Rigidbody. Collision messages are sent by the caller with a Collision it builds (after
// each step, through Engine.PhysicsStep).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        // Overlapping trigger pairs, by the instance ids of the trigger and the other collider.
        static Dictionary<(int, int), (Collider, Collider)> pairs = new Dictionary<(int, int), (Collider, Collider)>();

        static Physics() { Engine.OnReset += () => { pairs.Clear(); gravity = new Vector3(0f, -9.81f, 0f); }; }

        static bool Live(Component c) { return c && c.EngineEnabled && c.gameObject.activeInHierarchy && c.gameObject.scene.isLoaded; }
        static List<Collider> Colliders(int layerMask, QueryTriggerInteraction q) {
            return Engine.components.OfType<Collider>().Where(c => Live(c) && ((1 << c.gameObject.layer) & layerMask) != 0
                && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();
        }

        public static void Simulate(float step) {
            foreach (Rigidbody rb in Engine.components.OfType<Rigidbody>().Where(Live).ToList()) {
                if (rb.pending.HasValue) { rb.transform.position = rb.pending.Value; rb.pending = null; }
                Vector3 dv = rb.addedVelocity, dw = rb.addedAngularVelocity;
                rb.addedVelocity = rb.addedAngularVelocity = Vector3.zero;
                if (rb.isKinematic) { if (rb.moveFrom == null) rb.velocity = Vector3.zero; rb.moveFrom = null; continue; }
                rb.velocity += dv;
                rb.angularVelocity += dw;
                if (rb.useGravity) rb.velocity += gravity * step;
                rb.velocity *= Mathf.Max(0f, 1f - rb.drag * step);
                rb.angularVelocity *= Mathf.Max(0f, 1f - rb.angularDrag * step);
                rb.transform.position += rb.velocity * step;
                Vector3 w = rb.angularVelocity;
                if (w.sqrMagnitude > 0f) rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * step * Mathf.Rad2Deg, w.normalized) * rb.transform.rotation;
            }
            Triggers();
        }

        static void Triggers() {
            List<Collider> live = Colliders(AllLayers, QueryTriggerInteraction.Collide);
            HashSet<(int, int)> now = new HashSet<(int, int)>();
            foreach (Collider t in live.Where(c => c.isTrigger)) {
                Rigidbody rt = t.attachedRigidbody;
                foreach (Collider o in live) {
                    if (ReferenceEquals(o, t) || !t || !o || o.isTrigger && o.GetInstanceID() < t.GetInstanceID()) continue;
                    Rigidbody ro = o.attachedRigidbody;
                    if (rt == null && ro == null || rt != null && ReferenceEquals(rt, ro) || !t.bounds.Intersects(o.bounds)) continue;
                    (int, int) key = (t.GetInstanceID(), o.GetInstanceID());
                    now.Add(key);
                    bool stay = pairs.ContainsKey(key);
                    pairs[key] = (t, o);
                    SendPair(t, o, stay ? "OnTriggerStay" : "OnTriggerEnter");
                }
            }
            foreach (var pair in pairs.Where(p => !now.Contains(p.Key)).ToList()) {
                pairs.Remove(pair.Key);
                SendPair(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit");
            }
        }
        // To the scripts of both objects (and of the body's object when the collider is on a child), each given the other collider.
        static void SendPair(Collider a, Collider b, string message) { SendTo(a, b, message); SendTo(b, a, message); }
        static void SendTo(Collider self, Collider other, string message) {
            List<GameObject> targets = new List<GameObject> { self.gameObject };
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject g in targets) foreach (Component c in g.components.ToArray()) Engine.Send(c, message, other);
        }

        // Ray against each collider's bounds grown by the radius; hits where the origin starts inside are left out
        // unless `inside` (SphereCastAll reports them at distance 0, point zero, normal against the sweep).
        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool inside) {
            Ray ray = new Ray(origin, direction);
            List<RaycastHit> hits = new List<RaycastHit>();
            // Casts test each collider's axis-aligned world bounds, not its shape as Unity's do,
            // so a hit's distance, point and normal are those of the box around the collider.
            foreach (Collider c in Colliders(layerMask, q)) {
                Bounds b = c.bounds, grown = b;
                grown.extents += Vector3.one * radius;
                if (!grown.IntersectRay(ray, out float d) || d > maxDistance) continue;
                if (d < 0f) {
                    if (inside) hits.Add(new RaycastHit { m_Collider = c, normal = -ray.direction });
                    continue;
                }
                Vector3 at = ray.GetPoint(d);
                hits.Add(new RaycastHit { m_Collider = c, distance = d, point = b.ClosestPoint(at), normal = FaceNormal(grown, at) });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }
        static Vector3 FaceNormal(Bounds b, Vector3 p) {
            Vector3 d = p - b.center, n = Vector3.zero;
            int axis = 0;
            float best = -1f;
            for (int i = 0; i < 3; i++) {
                float r = Mathf.Abs(d[i]) / Mathf.Max(b.extents[i], 1e-6f);
                if (r > best) { best = r; axis = i; }
            }
            n[axis] = Mathf.Sign(d[axis]);
            return n;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            return Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            return SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            hitInfo = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            return Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            // Tests each collider's axis-aligned world bounds, not its shape as Unity does, so a
            // sphere near a box's corner or a turned collider can count as overlapping where
            // Unity's would not.
            return Colliders(layerMask, queryTriggerInteraction).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }
        // The point of the collider, placed at position and rotation, nearest to point.
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation) {
            return collider.WorldBounds(Matrix4x4.TRS(position, rotation, collider.transform.lossyScale)).ClosestPoint(point);
        }
    }

    public class Collider : Component {
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        internal override bool EngineEnabled { get { return m_Enabled; } }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public Rigidbody attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent) { Rigidbody rb = t.gameObject.GetComponent<Rigidbody>(); if (rb) return rb; }
                return null;
            }
        }
        public Bounds bounds { get { return WorldBounds(transform.localToWorldMatrix); } }
        // The shape's local box carried to world space by the matrix (the box around the turned box).
        internal virtual Bounds WorldBounds(Matrix4x4 m) { return Box(m, Vector3.zero, Vector3.one * 0.5f); }
        internal static Bounds Box(Matrix4x4 m, Vector3 center, Vector3 extents) {
            Vector3 e = Vector3.zero;
            for (int i = 0; i < 3; i++) e[i] = Mathf.Abs(m[i, 0]) * extents.x + Mathf.Abs(m[i, 1]) * extents.y + Mathf.Abs(m[i, 2]) * extents.z;
            return new Bounds(m.MultiplyPoint3x4(center), e * 2f);
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds(Matrix4x4 m) { return Box(m, center, size * 0.5f); }
    }

    public class CapsuleCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds WorldBounds(Matrix4x4 m) {
            Vector3 e = Vector3.one * radius;
            e[direction] = Mathf.Max(radius, height * 0.5f);
            return Box(m, center, e);
        }
    }

    // Its bounds: the box around the mesh's vertices.
    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }
        internal override Bounds WorldBounds(Matrix4x4 m) {
            Vector3[] v = sharedMesh != null ? sharedMesh.vertices : new Vector3[0];
            Bounds b = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 p in v) b.Encapsulate(p);
            return Box(m, b.center, b.extents);
        }
    }

    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        // As Unity's: a position set moves the body; its transform follows at the next physics step.
        [NonSerialized] internal Vector3? pending;
        // As Unity's: forces are added at the next physics step; a kinematic body moved with MovePosition
        // reports the velocity of its move over the step (moveFrom: where it stood when the step began).
        [NonSerialized] internal Vector3 addedVelocity, addedAngularVelocity;
        [NonSerialized] internal Vector3? moveFrom;
        public Vector3 position { get { return pending ?? transform.position; } set { pending = value; } }
        /// <summary>
        /// Unlike position, a rotation set here turns the transform at once; Unity's
        /// Rigidbody.rotation, like its position, reaches the transform at the next physics step.
        /// </summary>
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        static Vector3 Change(Vector3 f, ForceMode mode, float mass) {
            switch (mode) {
                case ForceMode.Force: return f * Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { addedVelocity += Change(force, mode, mass); }
        /// <summary>
        /// The change is divided by mass, where Unity's torque uses the body's inertia tensor, so
        /// turning rates differ from Unity's for the same torque.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { addedAngularVelocity += Change(torque, mode, mass); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
            AddForce(force, mode);
            // The lever arm is taken from the transform's position, where Unity's uses the body's
            // centre of mass; GetPointVelocity below does the same.
            AddTorque(Vector3.Cross(position - transform.position, force), mode);
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.position); }
        /// <summary>
        /// The transform moves at once here, where Unity's MovePosition moves the body during the
        /// next physics step; a kinematic body's velocity is set from the distance moved since the
        /// step began.
        /// </summary>
        public void MovePosition(Vector3 position) {
            pending = null;
            if (isKinematic) { moveFrom = moveFrom ?? transform.position; velocity = (position - moveFrom.Value) / Time.fixedDeltaTime; }
            transform.position = position;
        }
        /// <summary>
        /// Turns the transform at once, where Unity's turns the body during the next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        /// <summary>
        /// Empty, where Unity's wakes a sleeping body; bodies here never sleep.
        /// </summary>
        public void WakeUp() { }
    }

    public struct RaycastHit {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { Rigidbody rb = m_Collider != null ? m_Collider.attachedRigidbody : null; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; } }
    }

    public struct ContactPoint {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    // Built by the caller (a test, as the physics engine would) and sent with SendMessage("OnCollisionEnter", collision).
    public class Collision {
        public Collider collider { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public Vector3 impulse { get; set; }
        // The body's object when the collider has one, else the collider's.
        public GameObject gameObject { get { Rigidbody rb = collider != null ? collider.attachedRigidbody : null; return rb != null ? rb.gameObject : collider != null ? collider.gameObject : null; } }
    }

    public struct LayerMask {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        // A name the project has not met yet gets the next free user layer (8 and up).
        public static int NameToLayer(string layerName) {
            // Unity's NameToLayer returns -1 for a name not set up in the project, and GetMask
            // leaves such names out; here each new name is given a layer, so GetMask includes it.
            if (!layers.TryGetValue(layerName, out int layer)) layers[layerName] = layer = Math.Max(8, layers.Values.Max() + 1);
            return layer;
        }
        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (string n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }
}
