/// <summary>
/// Four ordered values, with Kid first and Released last.
/// </summary>
public enum Age {
	Kid, Teen, Adult, Released
}
