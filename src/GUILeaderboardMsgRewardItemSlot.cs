/*
 * Fills one reward row of a leaderboard message with an icon, an upper-cased shortened name, and a
 * quantity line. The quantity's localized unit depends on the reward's gift box type.
 */
using UnityEngine;

public class GUILeaderboardMsgRewardItemSlot : MonoBehaviour
{
    #region Variable
    private IReward mBaseReward;
    public int maxNameTextLength = 18;
    public UI2DSprite profileImage2dSprite;
    public UILabel nameLabel;
    public UILabel quantityLabel;
    #endregion
    #region Method
    public void SetValueOnMsgRewardItemSlot(GUILeaderboardMsgRewardPanel.RewardClass _class, IReward _reward, Sprite _image)
    {
        // The stored reward's GiftBoxType selects the unit wording below.
        mBaseReward = _reward;

        profileImage2dSprite.sprite2D = _image;
        // GUILimitText.Get shortens the name against maxNameTextLength before it is upper-cased.
        nameLabel.text = GUILimitText.Get(_reward.name, maxNameTextLength, 3).ToUpper();

        // Every case replaces "{unit}" with the number grouped by thousands through "#,0", so
        // 1234567 becomes "1,234,567" under a comma-grouping culture. Types not listed share the
        // ITEM piece wording.
        switch (mBaseReward.GiftBoxType)
        {
            case GiftBoxType.ITEM:
                quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", _reward.number.ToString("#,0"));
                quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.COINS:
                quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_oz).Replace("{unit}", _reward.number.ToString("#,0"));
                quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.CHIPS:
                quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_chip).Replace("{unit}", _reward.number.ToString("#,0"));
                quantityLabel.gameObject.SetActive(true);
                break;
            case GiftBoxType.DIAMONDS:
                quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms).Replace("{unit}", _reward.number.ToString("#,0"));
                quantityLabel.gameObject.SetActive(true);
                break;
            default:
                quantityLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", _reward.number.ToString("#,0"));
                quantityLabel.gameObject.SetActive(true);
                break;
        }
    }
    #endregion
    #region Property
    /// <summary>
    /// Reads and writes the icon sprite directly, so the icon can be swapped after
    /// SetValueOnMsgRewardItemSlot.
    /// </summary>
    public Sprite Image
    {
        get { return profileImage2dSprite.sprite2D; }
        set { profileImage2dSprite.sprite2D = value; }
    }
    #endregion
}
