// Stand-in for CodeStage Anti-Cheat Toolkit's obscured types: plain wrappers with the conversions of the plain
// types (nothing is encrypted).
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		int value;
		public static implicit operator ObscuredInt(int v) { return new ObscuredInt { value = v }; }
		public static implicit operator int(ObscuredInt v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredFloat
	{
		float value;
		public static implicit operator ObscuredFloat(float v) { return new ObscuredFloat { value = v }; }
		public static implicit operator float(ObscuredFloat v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredLong
	{
		long value;
		public static implicit operator ObscuredLong(long v) { return new ObscuredLong { value = v }; }
		public static implicit operator long(ObscuredLong v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredBool
	{
		bool value;
		public static implicit operator ObscuredBool(bool v) { return new ObscuredBool { value = v }; }
		public static implicit operator bool(ObscuredBool v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredSByte
	{
		sbyte value;
		public static implicit operator ObscuredSByte(sbyte v) { return new ObscuredSByte { value = v }; }
		public static implicit operator sbyte(ObscuredSByte v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredShort
	{
		short value;
		public static implicit operator ObscuredShort(short v) { return new ObscuredShort { value = v }; }
		public static implicit operator short(ObscuredShort v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredUShort
	{
		ushort value;
		public static implicit operator ObscuredUShort(ushort v) { return new ObscuredUShort { value = v }; }
		public static implicit operator ushort(ObscuredUShort v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredUInt
	{
		uint value;
		public static implicit operator ObscuredUInt(uint v) { return new ObscuredUInt { value = v }; }
		public static implicit operator uint(ObscuredUInt v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredULong
	{
		ulong value;
		public static implicit operator ObscuredULong(ulong v) { return new ObscuredULong { value = v }; }
		public static implicit operator ulong(ObscuredULong v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredVector2
	{
		Vector2 value;
		public static implicit operator ObscuredVector2(Vector2 v) { return new ObscuredVector2 { value = v }; }
		public static implicit operator Vector2(ObscuredVector2 v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredVector3
	{
		Vector3 value;
		public static implicit operator ObscuredVector3(Vector3 v) { return new ObscuredVector3 { value = v }; }
		public static implicit operator Vector3(ObscuredVector3 v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	public struct ObscuredQuaternion
	{
		Quaternion value;
		public static implicit operator ObscuredQuaternion(Quaternion v) { return new ObscuredQuaternion { value = v }; }
		public static implicit operator Quaternion(ObscuredQuaternion v) { return v.value; }
		public override string ToString() { return value.ToString(); }
	}

	/// <summary>A string holder; compares equal to the same text, as a string or an ObscuredString.</summary>
	public sealed class ObscuredString
	{
		readonly string value;

		ObscuredString(string v)
		{
			value = v;
		}

		public static implicit operator ObscuredString(string v) { return v == null ? null : new ObscuredString(v); }
		public static implicit operator string(ObscuredString v) { return v == null ? null : v.value; }

		public bool Equals(string other) { return value == other; }
		public override bool Equals(object obj) { return obj is ObscuredString ? value == ((ObscuredString)obj).value : obj is string && value == (string)obj; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value; }
	}
}
