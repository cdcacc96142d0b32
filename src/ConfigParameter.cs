/*
 * One named, typed configuration value; the value is held as an ObscuredString and serialized
 * through ObscuredTypeSpecialist, and ToString prints all three fields.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class ConfigParameter
{
	public string name;
    [Serialization.Specialist(typeof(ObscuredTypeSpecialist))]
    public ObscuredString value;
	public ConfigParameterType type;

	public ConfigParameter() { }

	public override string ToString()
	{
		return string.Format("[ConfigParameter: name={0} value={1} type={2}]", name, value, type);
	}
}
