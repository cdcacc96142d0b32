using System;

public static class EnhancedMath
{
    /// <summary>
    /// Rounds down to the given number of decimals: RoundDown(0.2999f, 2) is 0.29. Done in
    /// decimal, so 0.29f stays 0.29 rather than dropping to 0.28.
    /// </summary>
    public static float RoundDown(float value, int digits)
    {
        decimal factor = (decimal)Math.Pow(10, digits);
        return (float)(Math.Floor((decimal)value * factor) / factor);
    }
}
