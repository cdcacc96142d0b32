/// <summary>
/// Value types a property list entry can hold, either scalar or nested.
/// </summary>
public enum ISD_PlistValueTypes
{
	String,
	Integer,
	Float,
	Boolean,
	Array,
	Dictionary
}
