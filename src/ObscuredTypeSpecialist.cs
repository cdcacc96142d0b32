/*
 * Converts the Obscured wrapper types from the CodeStage.AntiCheat namespace to and from their
 * plain counterparts, so a serializer stores only the underlying data. Serialize unwraps each
 * supported Obscured type, plus two dictionaries keyed by MusicalInstrument, through the library's
 * conversion operators. Deserialize reverses the mapping by runtime type. Anything that matches no
 * branch passes through unchanged in both directions.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Serialization;
using UnityEngine;
using System.Collections.Generic;

// 将混淆数据中的关键数据抽出来，以优化序列化和反序列化的性能
[SpecialistProvider]
public class ObscuredTypeSpecialist : ISpecialist
{
	public object Serialize(object value)
	{
		// The checks run in order and the first match returns. Each pair of casts unboxes the
		// Obscured struct and then converts it to its plain type.
		if(value is ObscuredInt) return (int)(ObscuredInt)value;
        if(value is ObscuredFloat) return (float)(ObscuredFloat)value;
        if(value is ObscuredLong) return (long)(ObscuredLong)value;
        if(value is ObscuredBool) return (bool)(ObscuredBool)value;
        if(value is ObscuredSByte) return(sbyte)(ObscuredSByte)value;
        if(value is ObscuredShort) return (short)(ObscuredShort)value;
        if(value is ObscuredString) return (string)(ObscuredString)value;
        if(value is ObscuredUInt) return (uint)(ObscuredUInt)value;
        if(value is ObscuredULong) return (ulong)(ObscuredULong)value;
        if(value is ObscuredQuaternion) return (Quaternion)(ObscuredQuaternion)value;
        if(value is ObscuredUShort) return (ushort)(ObscuredUShort)value;
        if(value is ObscuredVector2) return (Vector2)(ObscuredVector2)value;
        if(value is ObscuredVector3) return (Vector3)(ObscuredVector3)value;
        if (value is Dictionary<MusicalInstrument, ObscuredInt>)
        {
            // The input is copied before iterating, and each ObscuredInt value becomes an int
            // through implicit conversion when it is added. The result is a new dictionary with
            // the same keys, and the caller's dictionary is left untouched.
            var dict = new Dictionary<MusicalInstrument, ObscuredInt>((Dictionary<MusicalInstrument, ObscuredInt>)value);
            var obscuredInts = new Dictionary<MusicalInstrument, int>();
            foreach (var key in dict.Keys)
            {
                obscuredInts.Add(key, dict[key]);
            }
            return obscuredInts;
        }
        if (value is Dictionary<MusicalInstrument, ObscuredFloat>)
        {
            var dict = new Dictionary<MusicalInstrument, ObscuredFloat>((Dictionary<MusicalInstrument, ObscuredFloat>)(value));
            var floats = new Dictionary<MusicalInstrument, float>();
            foreach (var key in dict.Keys)
            {
                floats.Add(key,dict[key]);
            }
            return floats;
        }
        return value;
	}

	/// <summary>
	/// A wrapper is chosen by runtime type alone, so any boxed int, string, float or other listed
	/// plain value passed in comes back wrapped, whether or not it started as an Obscured value.
	/// </summary>
	public object Deserialize(object value)
	{
        if (value is int) return (ObscuredInt)(int)value;
        if (value is float) return (ObscuredFloat)(float)value;
        if (value is long) return (ObscuredLong)(long)value;
        if (value is bool) return (ObscuredBool)(bool)value;
        if (value is sbyte) return (ObscuredSByte)(sbyte)value;
        if (value is short) return (ObscuredShort)(short)value;
        if (value is string) return (ObscuredString)(string)value;
        if (value is uint) return (ObscuredUInt)(uint)value;
        if (value is ulong) return (ObscuredULong)(ulong)value;
        if (value is Quaternion) return (ObscuredQuaternion)(Quaternion)value;
        if (value is ushort) return (ObscuredUShort)(ushort)value;
        if (value is Vector2) return (ObscuredVector2)(Vector2)value;
        if (value is Vector3) return (ObscuredVector3)(Vector3)value;
        if (value is Dictionary<MusicalInstrument, int>)
        {
            // This mirrors the Serialize branch: the Dictionary<MusicalInstrument, int> is rebuilt
            // with each value wrapped as an ObscuredInt, and an empty dictionary yields an empty
            // one.
            var dict = new Dictionary<MusicalInstrument, int>((Dictionary<MusicalInstrument, int>)(value));
            var obscuredInts = new Dictionary<MusicalInstrument, ObscuredInt>();
            foreach (var key in dict.Keys)
            {
                obscuredInts.Add(key, (ObscuredInt)dict[key]);
            }
            return obscuredInts;
        }
        if (value is Dictionary<MusicalInstrument, float>)
        {
            var dict = new Dictionary<MusicalInstrument, float>((Dictionary<MusicalInstrument, float>)(value));
            var floats = new Dictionary<MusicalInstrument, ObscuredFloat>();
            foreach (var key in dict.Keys)
            {
                floats.Add(key, (ObscuredFloat)dict[key]);
            }
            return floats;
        }
        return value;
	}
}
