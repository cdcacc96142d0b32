// Stand-in for Unity Serializer's attributes and interfaces: which members a save keeps, and the hooks it calls.
using System;

/// <summary>Every instance field of the class, public or not, base classes included, is saved.</summary>
public class SerializeAllAttribute : Attribute
{
}

/// <summary>The field or property is never saved.</summary>
public class DoNotSerializeAttribute : Attribute
{
}

/// <summary>A non-public field that is saved although its class is not [SerializeAll].</summary>
public class SerializeThisAttribute : Attribute
{
}

/// <summary>Called on every restored object once the whole tree is loaded.</summary>
public interface IDeserialized
{
	void Deserialized();
}

namespace Serialization
{
	/// <summary>Turns a value into a plain one for saving, and back on loading.</summary>
	public interface ISpecialist
	{
		object Serialize(object value);
		object Deserialize(object value);
	}

	/// <summary>The member is saved as what the ISpecialist type gives for it.</summary>
	public class SpecialistAttribute : Attribute
	{
		public Type Type;

		public SpecialistAttribute(Type type)
		{
			Type = type;
		}
	}

	/// <summary>Marks an ISpecialist implementation.</summary>
	public class SpecialistProviderAttribute : Attribute
	{
	}
}
