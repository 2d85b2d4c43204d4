// Stand-in for Unity's RectTransformUtility (engine replaced by a plain .NET stand-in).
namespace UnityEngine
{
    /// <summary>
    /// Converts between screen points and the plane of a RectTransform. A null camera means a
    /// screen-space overlay canvas, where world units are screen pixels.
    /// </summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            return cam.WorldToScreenPoint(worldPoint);
        }

        private static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null)
            {
                return cam.ScreenPointToRay(screenPos);
            }
            Vector3 pos = screenPos;
            pos.z -= 100f;
            return new Ray(pos, Vector3.forward);
        }

        /// <summary>
        /// Where the ray through the screen point meets the plane of rect, in world space; false when it
        /// does not meet it in front of the ray's start.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(along) < 1e-6f)
            {
                return false;
            }
            float enter = Vector3.Dot(rect.position - ray.origin, normal) / along;
            if (enter <= 0f)
            {
                return false;
            }
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        /// <summary>
        /// The screen point in rect's local space (on its plane); false when the point's ray misses it.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 worldPoint;
            if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
            {
                localPoint = rect.InverseTransformPoint(worldPoint);
                return true;
            }
            return false;
        }
    }
}
