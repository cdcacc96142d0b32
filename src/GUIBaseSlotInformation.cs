/*
 * Base for slot widgets that each display one value of type T with a sprite. It holds sprite names
 * and instrument colours shared by subclasses. Each subclass must expose its value and image and
 * fill itself through SetValue. Baton_Slot and Mystery_Slot hold the same sprite name.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public abstract class GUIBaseSlotInformation<T> : MonoBehaviour
{
	protected const string String_Slot = "Red Slot";

	protected const string Percussion_Slot = "Green Slot";

	protected const string Wind_Slot = "Blue Slot";

	protected const string Keyboard_Slot = "Purple Slot";

	protected const string Mystery_Slot = "Black Slot";

	protected const string Phantomkey_Slot = "PK Black Slot";

	protected const string Baton_Slot = "Black Slot";

	protected const string Gold_Slot = "Gold Slot";

	protected const string String_Slot_Release = "release_Red";

	protected const string Percussion_Slot_Release = "release_Green";

	protected const string Wind_Slot_Release = "release_Blue";

	protected const string Keyboard_Slot_Release = "release_Violet";

	protected const string Mystery_Slot_Release = "release_Black";

	protected const string Phantomkey_Slot_Max = "PK_max_SLOT";

	protected const string Genre_Rock_Slot = "Genre Rock slot";

	protected const string Genre_Pop_Slot = "Genre Jazz slot";

	protected const string Genre_Country_Slot = "Genre Country slot";

	protected const string Genre_Classic_Slot = "Genre Classic slot";

	protected const string Genre_None_Gold_Slot = "Genre None Gold slot";

	protected const string Genre_None_Black_Slot = "Genre None Black slot";

	protected const string Genre_Phantomkey_Slot = "Genre Phantomkey slot";

	protected const string Genre_Baton_Slot = "Genre Baton Slot";

	protected const string Type_Red_Circle = "Red Circle";

	protected const string Type_Green_Circle = "Green Circle";

	protected const string Type_Blue_Circle = "Blue Circle";

	protected const string Type_Violet_Circle = "Violet Circle";

	protected const string Type_Black_Circle = "Black Circle";

	/// <summary>
	/// Each instance builds its colours from 0–255 channel values through ConvertColor.
	/// </summary>
	protected readonly Color Color_String = GUIBaseSlotInformation<T>.ConvertColor(205, 0, 0, 255);

	protected readonly Color Color_Percussion = GUIBaseSlotInformation<T>.ConvertColor(35, 131, 36, 255);

	protected readonly Color Color_Wind = GUIBaseSlotInformation<T>.ConvertColor(15, 129, 180, 255);

	protected readonly Color Color_Keyboard = GUIBaseSlotInformation<T>.ConvertColor(147, 4, 163, 255);

	/// <summary>
	/// Alpha 200 makes this colour about 78% opaque, since 200 / 255 ≈ 0.784.
	/// </summary>
	protected readonly Color Color_Mystery = GUIBaseSlotInformation<T>.ConvertColor(0, 0, 0, 200);

	public abstract T Value
	{
		get;
	}

	public abstract Sprite Image
	{
		get;
	}

	/// <summary>
	/// Turns 0–255 byte channels into Unity's 0–1 float Color. Each channel is clamped first, so
	/// out-of-range input saturates instead of leaving the range: (205, 0, 0, 255) gives about
	/// (0.804, 0, 0, 1), 300 becomes 1 and -5 becomes 0.
	/// </summary>
	protected static Color ConvertColor(int _r, int _g, int _b, int _a)
	{
		_r = Mathf.Clamp(_r, 0, 255);
		_g = Mathf.Clamp(_g, 0, 255);
		_b = Mathf.Clamp(_b, 0, 255);
		_a = Mathf.Clamp(_a, 0, 255);
		float r = _r / 255f;
		float g = _g / 255f;
		float b = _b / 255f;
		float a = _a / 255f;
		return new Color(r, g, b, a);
	}

	protected abstract void SetValue(T _value, Sprite _image);
}
