// Stand-in for Unity's BoxCollider (engine replaced by a plain .NET stand-in): a box in its transform's space.
using System;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 half = size * 0.5f;
                Bounds result = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        (i & 1) == 0 ? -half.x : half.x,
                        (i & 2) == 0 ? -half.y : half.y,
                        (i & 4) == 0 ? -half.z : half.z);
                    result.Encapsulate(transform.TransformPoint(center + corner));
                }
                return result;
            }
        }

        /// <summary>
        /// Tests the ray against the box in the collider's local space (so position, rotation and scale all count);
        /// the ray parameter is the same in both spaces, so it is the world distance.
        /// </summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Transform t = transform;
            Vector3 localOrigin = t.InverseTransformPoint(ray.origin);
            Vector3 localDirection = t.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            Vector3 half = size * 0.5f;
            Vector3 lo = center - half;
            Vector3 hi = center + half;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int hitAxis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(localDirection[i]) < 1E-12f)
                {
                    if (localOrigin[i] < lo[i] || localOrigin[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - localOrigin[i]) / localDirection[i];
                float t2 = (hi[i] - localOrigin[i]) / localDirection[i];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    hitAxis = i;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            // A ray that starts inside the box does not hit it, as in Unity.
            if (tMin < 0f || tMin > maxDistance)
            {
                return false;
            }
            Vector3 localNormal = Vector3.zero;
            localNormal[hitAxis] = localDirection[hitAxis] > 0f ? -1f : 1f;
            hitInfo = new RaycastHit(ray.GetPoint(tMin), (t.rotation * localNormal).normalized, tMin, this);
            return true;
        }
    }
}
