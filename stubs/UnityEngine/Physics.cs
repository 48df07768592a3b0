// Stand-in for Unity's physics: sphere colliders and a ray cast against every live one.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        internal virtual bool Hit(Ray ray, out float distance) { distance = 0f; return false; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        // A ray that starts inside the sphere doesn't hit it, as in Unity.
        internal override bool Hit(Ray ray, out float distance)
        {
            var toCentre = transform.position + center - ray.origin;
            var along = Vector3.Dot(toCentre, ray.direction);
            var off = Vector3.Dot(toCentre, toCentre) - along * along;
            distance = along - (float)Math.Sqrt(Math.Max(0f, radius * radius - off));
            return off <= radius * radius && distance >= 0f;
        }
    }

    public static class Physics
    {
        // Every collider the ray crosses within maxDistance, in no particular order; all layers count.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Resources.FindObjectsOfTypeAll<Collider>())
            {
                if (!c.gameObject.activeInHierarchy || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                if (c.Hit(ray, out var d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.origin + ray.direction * d });
            }
            return hits.ToArray();
        }
    }
}
