// Stand-in for the Unity engine's physics (UnityEngine.dll): axis-aligned box and sphere
// colliders, placed and sized by their transform, and rays cast through them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }

        // Distance along the ray to where it enters the shape; a ray that starts inside meets nothing.
        internal abstract bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, size);
                return new Bounds(transform.position + Vector3.Scale(transform.lossyScale, center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (origin[i] < b.min[i] || origin[i] > b.max[i]) { distance = 0f; normal = Vector3.zero; return false; }
                    continue;
                }
                float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                if (t1 > near) { near = t1; axis = i; }
                far = Math.Min(far, t2);
            }
            distance = near;
            float side = dir[axis] > 0f ? -1f : 1f;
            normal = new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f);
            return near >= 0f && near <= far;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }

        public override Bounds bounds => new Bounds(transform.position + Vector3.Scale(transform.lossyScale, center), Vector3.one * (2f * WorldRadius));

        internal override bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 c = bounds.center, oc = origin - c;
            float r = WorldRadius, half = Vector3.Dot(oc, dir), disc = half * half - (oc.sqrMagnitude - r * r);
            distance = disc < 0f ? -1f : -half - (float)Math.Sqrt(disc);
            normal = (origin + dir * distance - c).normalized;
            return distance >= 0f;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// layerMask is ignored here, so every enabled collider is tested, while Unity tests only
        /// colliders on the mask's layers. UseGlobal acts like Collide and hits triggers, where
        /// Unity follows the project's Queries Hit Triggers setting.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 dir = direction.normalized;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go._components)
                {
                    Collider col = c as Collider;
                    if (col == null || !col.enabled || (col.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                    if (col.Raycast(origin, dir, out float d, out Vector3 n) && d <= maxDistance)
                        hits.Add(new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = col });
                }
            }
            return hits.ToArray();
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only layer 0 has a name here. Unity also names its other built-in layers and those the
        /// project defines.
        /// </summary>
        public static string LayerToName(int layer) => layer == 0 ? "Default" : "";
    }
}
