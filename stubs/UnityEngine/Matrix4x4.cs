// Stand-in for Unity's UnityEngine.Matrix4x4 (real maths, row-major storage of Unity's column-vector
// matrix): only what GUI.matrix needs.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        readonly float[] m;

        Matrix4x4(float[] values)
        {
            m = values;
        }

        public static Matrix4x4 identity
        {
            get { return TRS(Vector3.zero, Quaternion.identity, Vector3.one); }
        }

        /// <summary>Translation, rotation and scale: p' = pos + q * (s * p).</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 x = q * new Vector3(s.x, 0f, 0f);
            Vector3 y = q * new Vector3(0f, s.y, 0f);
            Vector3 z = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4(new float[]
            {
                x.x, y.x, z.x, pos.x,
                x.y, y.y, z.y, pos.y,
                x.z, y.z, z.z, pos.z,
                0f, 0f, 0f, 1f
            });
        }

        /// <summary>The element at a row and column.</summary>
        public float this[int row, int column]
        {
            get { return m == null ? 0f : m[row * 4 + column]; }
        }
    }
}
