// Stand-in for the Unity engine's 2D physics, no more than the run game needs: a Rigidbody2D
// moves by its velocity under simple gravity, impulses change the velocity, boxes stop it against
// solid (non-trigger) boxes, box casts find solid boxes, and overlaps with trigger boxes send
// OnTriggerEnter2D / OnTriggerExit2D. Boxes are not rotated. Not Unity's source.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse,
    }

    public class Rigidbody2D : Component
    {
        [SerializeField] private float m_GravityScale = 1f;

        public Vector2 velocity { get; set; }
        public bool simulated { get; set; } = true;

        public float gravityScale
        {
            get => m_GravityScale;
            set => m_GravityScale = value;
        }

        /// <summary>
        /// Mass is taken as 1 in both modes, whereas Unity divides the force or impulse by the
        /// body's mass.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
            velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private Vector2 m_Offset;

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        public Vector2 offset
        {
            get => m_Offset;
            set => m_Offset = value;
        }

        internal virtual Rect WorldBox => new Rect(transform.position.x, transform.position.y, 0, 0);

        /// <summary>The colliders overlapping this one that pass the filter.</summary>
        public int GetContacts(ContactFilter2D contactFilter, Collider2D[] colliders)
        {
            int count = 0;
            foreach (var other in Physics2D.ActiveColliders())
            {
                if (count >= colliders.Length) break;
                if (other == this || !other.WorldBox.Overlaps(WorldBox)) continue;
                if (other.isTrigger && !contactFilter.useTriggers) continue;
                if (contactFilter.useLayerMask && (contactFilter.layerMask & (1 << other.gameObject.layer)) == 0) continue;
                colliders[count++] = other;
            }
            return count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Rect WorldBox
        {
            get
            {
                var scale = transform.lossyScale;
                var width = Math.Abs(size.x * scale.x);
                var height = Math.Abs(size.y * scale.y);
                var center = transform.position + new Vector3(offset.x * scale.x, offset.y * scale.y);
                return new Rect(center.x - width / 2f, center.y - height / 2f, width, height);
            }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public int layerMask;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        private static readonly HashSet<KeyValuePair<Collider2D, Collider2D>> touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

        internal static List<Collider2D> ActiveColliders() =>
            Engine.SceneObjects().Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();

        /// <summary>Sweeps the box along the direction and returns the first solid box on the layers in the mask.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            // The angle is ignored and the box is tested at 21 evenly spaced points along the
            // path, so with distance 2 a hit reports 0, 0.1, 0.2 and so on up to 2. Only collider
            // and distance are set, and triggers are skipped. Unity sweeps the rotated box
            // continuously, also fills point, normal and fraction, and hits triggers while
            // Physics2D.queriesHitTriggers is true, its default.
            var step = direction.magnitude > 0 ? direction / direction.magnitude : Vector2.zero;
            var solids = ActiveColliders().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
            const int samples = 20;
            for (int i = 0; i <= samples; i++)
            {
                var travelled = distance * i / samples;
                var center = origin + step * travelled;
                var box = new Rect(center.x - size.x / 2f, center.y - size.y / 2f, size.x, size.y);
                var hit = solids.FirstOrDefault(c => c.WorldBox.Overlaps(box));
                if (hit != null) return new RaycastHit2D { collider = hit, distance = travelled };
            }
            return new RaycastHit2D();
        }

        /// <summary>One physics step; Engine runs it after FixedUpdate.</summary>
        internal static void Step()
        {
            var colliders = ActiveColliders();
            var solids = colliders.Where(c => !c.isTrigger).ToList();
            foreach (var body in Engine.SceneObjects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(b => b != null && b.simulated))
            {
                var dt = Time.fixedDeltaTime;
                body.velocity += gravity * body.gravityScale * dt;
                var own = body.GetComponents<Collider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
                var others = solids.Where(c => c.gameObject != body.gameObject).ToList();
                Move(body, own, others, new Vector2(body.velocity.x * dt, 0f));
                Move(body, own, others, new Vector2(0f, body.velocity.y * dt));
            }
            SendTriggers(colliders);
        }

        /// <summary>
        /// Moves the body along one axis; a box it runs into pushes it back to touch that box and
        /// stops its velocity on that axis. Boxes it already overlapped do not stop it.
        /// </summary>
        private static void Move(Rigidbody2D body, List<Collider2D> own, List<Collider2D> others, Vector2 delta)
        {
            if (delta == Vector2.zero) return;
            var transform = body.transform;
            var overlapped = others.Where(o => own.Any(c => o.WorldBox.Overlaps(c.WorldBox))).ToList();
            transform.position += (Vector3)delta;
            foreach (var mine in own)
            {
                foreach (var other in others.Except(overlapped))
                {
                    Rect a = mine.WorldBox, b = other.WorldBox;
                    if (!a.Overlaps(b)) continue;
                    var back = delta.x > 0 ? b.xMin - a.xMax : delta.x < 0 ? b.xMax - a.xMin : 0f;
                    var backY = delta.y > 0 ? b.yMin - a.yMax : delta.y < 0 ? b.yMax - a.yMin : 0f;
                    transform.position += new Vector3(back, backY);
                    body.velocity = delta.x != 0 ? new Vector2(0f, body.velocity.y) : new Vector2(body.velocity.x, 0f);
                }
            }
        }

        private static void SendTriggers(List<Collider2D> colliders)
        {
            var now = new HashSet<KeyValuePair<Collider2D, Collider2D>>();
            foreach (var a in colliders)
            {
                foreach (var b in colliders)
                {
                    if (a == b || a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    if (!Simulated(a) && !Simulated(b)) continue;
                    if (a.WorldBox.Overlaps(b.WorldBox)) now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                }
            }
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Notify(pair.Key, pair.Value, "OnTriggerEnter2D");
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (pair.Key != null && pair.Value != null) Notify(pair.Key, pair.Value, "OnTriggerExit2D");
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        private static bool Simulated(Collider2D collider)
        {
            var body = collider.GetComponentInParent<Rigidbody2D>();
            return body != null && body.simulated;
        }

        /// <summary>The object of the first collider hears about the second.</summary>
        private static void Notify(Collider2D receiver, Collider2D other, string message)
        {
            foreach (var behaviour in receiver.GetComponents<MonoBehaviour>()) Engine.Send(behaviour, message, other);
        }
    }
}
