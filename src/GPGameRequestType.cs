/// <summary>
/// Represents the type of request.
/// </summary>

public enum GPGameRequestType
{
    /// The type indicating that a request is a gift request.
    TYPE_GIFT = 1,

    /// The type indicating that a request is a wish request.
    TYPE_WISH = 2
}
