// Plain stand-in for Unity's 2D physics (not the real engine), only what the game's code needs: no
// gravity or forces; MovePosition of a body that is not kinematic stops where its non-trigger
// colliders would first overlap another body's on a layer that collides with theirs (the layer
// matrix set through IgnoreLayerCollision); colliders answer OverlapCircleAll, and each fixed step a
// trigger that starts to overlap another enabled collider sends OnTriggerEnter2D to both objects.
// Shapes ignore scale and rotation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        internal Vector2 Center { get { return transform.position; } }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    /// <summary>position is the transform's world x/y; velocity is stored only. A body's colliders are
    /// those on its object and below it without a body of their own.</summary>
    public sealed class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
        public Vector2 velocity { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 p) { position = isKinematic ? p : Physics2D.Sweep(this, p); }
    }

    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
    }

    public static class Physics2D
    {
        private const float Eps = 1e-4f;
        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        private static readonly bool[,] ignored = new bool[32, 32];

        /// <summary>Layer matrix of the project's settings: every pair collides unless set here.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        /// <summary>Enabled colliders (triggers too) of active objects on the mask's layers touching the circle.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1)
        {
            var hits = new List<Collider2D>();
            foreach (Collider2D c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && Distance(c, point) <= radius)
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }

        private static List<Collider2D> Live()
        {
            var list = new List<Collider2D>();
            foreach (Component c in Engine.all)
            {
                if (c is Collider2D col && !col.destroyed && col.enabled && col.gameObject.activeInHierarchy)
                {
                    list.Add(col);
                }
            }
            return list;
        }

        /// <summary>
        /// The farthest point on the way to target (checked every 0.05, then narrowed) where the body's
        /// enabled non-trigger colliders overlap none of the others they collide with; one they
        /// already overlap does not hold them.
        /// </summary>
        internal static Vector2 Sweep(Rigidbody2D body, Vector2 target)
        {
            List<Collider2D> cols = Live().FindAll(c => !c.isTrigger);
            List<Collider2D> own = cols.FindAll(c => Array.IndexOf(c.GetComponentsInParent<Rigidbody2D>(), body) == 0);
            var pairs = new List<(Collider2D, Collider2D)>();
            foreach (Collider2D a in own)
            {
                foreach (Collider2D b in cols)
                {
                    if (!own.Contains(b) && !ignored[a.gameObject.layer, b.gameObject.layer] && !Overlap(a, b))
                    {
                        pairs.Add((a, b));
                    }
                }
            }
            Vector2 from = body.position;
            Func<float, bool> clear = t =>
            {
                body.position = Vector2.Lerp(from, target, t);
                return !pairs.Exists(p => Overlap(p.Item1, p.Item2));
            };
            int steps = (int)Math.Ceiling(Vector2.Distance(from, target) / 0.05f);
            float lo = 0f, hi = 1f;
            for (int i = 1; i <= steps; i++)
            {
                if (!clear((float)i / steps))
                {
                    hi = (float)i / steps;
                    break;
                }
                lo = (float)i / steps;
            }
            for (int i = 0; i < 12 && lo < hi; i++)
            {
                float mid = (lo + hi) / 2f;
                if (clear(mid))
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            body.position = from;
            return Vector2.Lerp(from, target, lo);
        }

        /// <summary>Distance from the collider's shape to a point (0 inside).</summary>
        private static float Distance(Collider2D c, Vector2 p)
        {
            Vector2 center = c.Center;
            if (c is CircleCollider2D circle)
            {
                return Math.Max(0f, Vector2.Distance(center, p) - circle.radius);
            }
            Vector2 half = ((BoxCollider2D)c).size / 2f;
            var nearest = new Vector2(Mathf.Clamp(p.x, center.x - half.x, center.x + half.x), Mathf.Clamp(p.y, center.y - half.y, center.y + half.y));
            return Vector2.Distance(nearest, p);
        }

        private static bool Overlap(Collider2D a, Collider2D b)
        {
            if (a is BoxCollider2D ba && b is BoxCollider2D bb)
            {
                Vector2 d = a.Center - b.Center;
                Vector2 s = (ba.size + bb.size) / 2f;
                return Math.Abs(d.x) < s.x - Eps && Math.Abs(d.y) < s.y - Eps;
            }
            if (a is CircleCollider2D ca)
            {
                return Distance(b, ca.Center) < ca.radius - Eps;
            }
            return Distance(a, ((CircleCollider2D)b).Center) < ((CircleCollider2D)b).radius - Eps;
        }

        /// <summary>Trigger detection of one fixed step.</summary>
        internal static void Step()
        {
            List<Collider2D> cols = Live();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var entered = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
            {
                for (int j = 0; j < cols.Count && cols[i].isTrigger; j++)
                {
                    // Each pair once: a trigger against every non-trigger, and against later triggers.
                    Collider2D a = cols[i], b = cols[j];
                    if (j != i && (!b.isTrigger || j > i) && !ReferenceEquals(a.gameObject, b.gameObject) && Overlap(a, b))
                    {
                        now.Add((a, b));
                        if (!touching.Contains((a, b)))
                        {
                            entered.Add((a, b));
                        }
                    }
                }
            }
            touching = now;
            foreach ((Collider2D a, Collider2D b) in entered)
            {
                if (!a.destroyed && !b.destroyed)
                {
                    Engine.SendToObject(a.gameObject, "OnTriggerEnter2D", b, true);
                    Engine.SendToObject(b.gameObject, "OnTriggerEnter2D", a, true);
                }
            }
        }

        internal static void Reset()
        {
            touching.Clear();
            Array.Clear(ignored, 0, ignored.Length);
        }
    }
}
