/*
 * Builds waypoint arrays for effects between two points. The four-point particle path is cached
 * per start and end pair. The six-point enemy attack path is rebuilt on each call and bowed
 * sideways.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathManager : Singleton<PathManager> {
    /// <summary>
    /// Holds one entry per distinct start and end pair and is never cleared. Every caller gets the
    /// same array instance, so changing a returned path changes the cached one.
    /// </summary>
    private Dictionary<CacheKey, Vector3[]> cache = new Dictionary<CacheKey, Vector3[]>();

    public Vector3[] GetParticleMovePath(Vector3 start, Vector3 end) {
        Vector3[] path;
        CacheKey key = new CacheKey(start, end);

        if (!cache.TryGetValue(key, out path)) {
            path = GenerateParticlePath(start, end);
            cache.Add(key, path);
        }

        return path;
    }

    private Vector3[] GenerateParticlePath(Vector3 start, Vector3 end) {
        int cnt = 4;
        // delta is one third of the distance. The middle points move one and two thirds along x
        // but overshoot on y and z: start (0,0,0) to end (3,3,3) gives (1,1.5,1.5) and
        // (2,2.5,2.5).
        Vector3 delta = (end - start) / (cnt - 1);
        return new Vector3[] {
            start,
            new Vector3(start.x + delta.x, start.y + delta.y * 1.5f, start.z + delta.z * 1.5f),
            new Vector3(start.x + delta.x * 2, start.y + delta.y * 2.5f, start.z + delta.z * 2.5f),
            end
        };
    }

    public Vector3[] GetEnemyAttackEffectPath(Vector3 start, Vector3 end) {
        int cnt = 6;
        Vector3 delta = (end - start) / (cnt - 1);
        // The bulge points away from x = 0: a start at x >= 0 bows towards positive x, and a
        // negative start bows towards negative x.
        float dir = start.x >= 0 ? 1 : -1;
        float d = delta.magnitude;

        Vector3[] path = new Vector3[cnt];
        for (int i = 0; i < cnt; i++) {
            // The sine runs over 0 to 180 degrees in 36-degree steps, so the offset is zero at
            // both ends and largest in the middle. For start (0,0,0) and end (0,-5,0), d is 1 and
            // the x offsets are 0, 0.59, 0.95, 0.95, 0.59, 0.
            path[i] = new Vector3(start.x + delta.x * i + dir * Mathf.Sin((float)i / (cnt - 1) * 180 * Mathf.Deg2Rad) * d,
                start.y + delta.y * i, start.z + delta.z * i);
        }

        return path;
    }

    // BezierPath를 만들지 말고, Cache용 키임  
    internal class CacheKey : System.IEquatable<CacheKey> {
        private Vector3 start;
        private Vector3 end;

        internal CacheKey(Vector3 start, Vector3 end) {
            this.start = start;
            this.end = end;
        }

        public bool Equals(CacheKey other) {
            if (other == null) return false;
            return start == other.start && end == other.end;
        }

        public override int GetHashCode() {
            return start.GetHashCode() ^ end.GetHashCode();
        }
    }
}
