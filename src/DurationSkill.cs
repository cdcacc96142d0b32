/// <summary>
/// Gives a skill a float Duration that can be read and written.
/// </summary>
public interface DurationSkill
{
    float Duration { get; set; }
}
