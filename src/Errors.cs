/*
 * Pairs an ErrorCode with a description. FromErrorCode looks up the text in Localization using the
 * enum member's name as the key. The implicit conversion yields that description, so an Errors
 * value can stand wherever a string is expected.
 */
using UnityEngine;

public class Errors
{
    private ErrorCode code;
    private string description;

    public Errors(ErrorCode code, string description)
    {
        this.code = code;
        this.description = description;
    }

    public ErrorCode Code
    {
        get { return code; }
    }

    public string Description
    {
        get { return description; }
    }

    public override string ToString()
    {
        return description;
    }

    public static Errors FromErrorCode(ErrorCode code)
    {
        return new Errors(code, Localization.Get(code.ToString()));
    }

    public static implicit operator string(Errors errors)
    {
        return errors.ToString();
    }
}
