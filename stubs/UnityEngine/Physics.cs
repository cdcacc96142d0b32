// Stand-in for Unity's physics types Collider, BoxCollider, Collider2D, BoxCollider2D, Physics,
// Physics2D, Ray, RaycastHit and LayerMask (plain stand-in, nothing is simulated): colliders keep their
// values, and every hit test (Physics.Raycast, Physics2D.OverlapPoint...) finds nothing. LayerMask maps
// names over a fixed table of layers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class BoxCollider2D : Collider2D
    {
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider
        {
            get { return null; }
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point)
        {
            return null;
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
        {
            return 0;
        }
    }

    public static class LayerMask
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" },
            { 8, "Top_UILayer" }, { 9, "Overlay_UI_Effect" }
        };

        /// <summary>The layer index for a name in the fixed table, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            foreach (KeyValuePair<int, string> kv in names)
            {
                if (kv.Value == layerName)
                {
                    return kv.Key;
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            string n;
            return names.TryGetValue(layer, out n) ? n : "";
        }
    }
}
