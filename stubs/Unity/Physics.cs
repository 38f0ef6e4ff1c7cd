// Stand-in of Unity's physics queries: colliders with world bounds, Rigidbody, Physics.Raycast/RaycastAll, RaycastHit and LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>World-space axis-aligned bounds; a plain collider is a point at its position.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Axis-aligned world box around a local box transformed by this object's transform.</summary>
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Bounds b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            }
            return b;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public override Bounds bounds => sharedMesh != null ? WorldBox(sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds;
    }

    public partial class Rigidbody : Component
    {
    }

    public partial struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>Queries against the world bounds of every enabled collider on an active object whose layer is in the mask.</summary>
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        /// <summary>Nearest hit along the ray.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, query);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            Ray ray = new Ray(origin, direction);
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, query))
            {
                Bounds b = c.bounds;
                // Hits are tested against the collider's axis-aligned world bounds, so a rotated
                // box or a mesh collider is hit wherever its enclosing box is, and the normal is a
                // face of that box; Unity tests the collider's actual shape.
                if (b.IntersectRay(ray, out float d) && d <= maxDistance)
                {
                    Vector3 p = ray.GetPoint(d);
                    hits.Add(new RaycastHit { collider = c, point = p, distance = d, normal = Normal(b, p, ray.direction) });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
            => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore));

        private static Vector3 Normal(Bounds b, Vector3 p, Vector3 dir)
        {
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(p[i] - min[i]) < 1e-4f && dir[i] > 0f || Math.Abs(p[i] - max[i]) < 1e-4f && dir[i] < 0f)
                {
                    Vector3 n = Vector3.zero;
                    n[i] = dir[i] > 0f ? -1f : 1f;
                    return n;
                }
            }
            return -dir.normalized;
        }
    }

    /// <summary>Layer mask with the layer name table (engine layers plus the game's).</summary>
    public partial struct LayerMask
    {
        private static readonly string[] _names = new string[32];

        static LayerMask()
        {
            // The names are a fixed table in this stub. Unity reads user layer names from the
            // project's Tags and Layers settings.
            string[] known = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
                "static_solid", "terrain", "piece", "Default_small", "piece_nonsolid", "item", "character", "character_net",
                "character_ghost", "hitbox", "character_noenv", "vehicle", "viewblock", "smoke", "effect", "pathblocker" };
            Array.Copy(known, _names, known.Length);
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? _names[layer] ?? "" : "";
        public static int NameToLayer(string name) => string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(_names, name);

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names)
            {
                int l = NameToLayer(n);
                if (l >= 0)
                {
                    mask |= 1 << l;
                }
            }
            return mask;
        }
    }
}
