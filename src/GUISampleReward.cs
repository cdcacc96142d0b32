/// <summary>
/// Reward built from a quantity, a gift box type and an optional title. Its name is a localized
/// gift box name for diamonds or chips, and empty for any other type. Title returns the title it
/// was given; when that is null or empty, it returns a localized heading for diamonds or chips, and
/// otherwise the value as given.
/// </summary>
public class GUISampleReward : IReward
{
	private string m_title;

	private int m_number;

	private GiftBoxType m_type;

	public GUISampleReward(int _number, GiftBoxType _type, string _title)
	{
		this.m_number = _number;
		this.m_type = _type;
		this.m_title = _title;
	}

	public string name
	{
		get
		{
			string result = string.Empty;
			if (this.m_type == global::GiftBoxType.DIAMONDS)
			{
				result = Localization.Get("diamonds_gift_box_name");
			}
			if (this.m_type == global::GiftBoxType.CHIPS)
			{
				result = Localization.Get("chips_gift_box_name");
			}
			return result;
		}
	}

	public int number
	{
		get
		{
			return this.m_number;
		}
	}

	public GiftBoxType GiftBoxType
	{
		get
		{
			return this.m_type;
		}
	}

	public string Title
	{
		get
		{
			string title = this.m_title;
			if (string.IsNullOrEmpty(title))
			{
				if (this.m_type == global::GiftBoxType.DIAMONDS)
				{
					title = Localization.Get("ms_free_head");
				}
				if (this.m_type == global::GiftBoxType.CHIPS)
				{
					title = Localization.Get("chip_free_head");
				}
			}
			return title;
		}
	}
}
