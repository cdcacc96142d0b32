// Stand-in for Unity's UnityEngine.Matrix4x4 (plain stand-in): only what GUI.matrix needs; nothing is
// drawn, so nothing reads a matrix's elements and none are kept.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            return new Matrix4x4();
        }
    }
}
