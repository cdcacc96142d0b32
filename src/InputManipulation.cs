/// <summary>
/// Maps an input for one index, given a screen length and row and column flags, to a float.
/// </summary>
public interface InputManipulation
{
	float ManipulateInput(int index, float screenLength, bool isRow, bool isColumn);
}
