/// <summary>
/// Names four parameter value types, String, Float, Integer and Boolean, implicitly numbered 0 to
/// 3.
/// </summary>
public enum ConfigParameterType
{
	String,
	Float,
	Integer,
	Boolean
}
