/*
 * Fills a daily reward row's description by choosing a localized template for the given reward
 * kind and filling in counts read from DataManager or Player. It also shows or hides the row's
 * gold bar.
 */
using UnityEngine;

public class GUIDailyRewardDescriptionBlog : MonoBehaviour, GUIIDailyContentBlog
{
  public UILabel descriptionLabel;
  public UIWidget goldBarWidget;
  
  /// <summary>
  /// Each kind fills its placeholders with numbers formatted with thousands separators; for
  /// example, a login count of 1200 becomes "1,200" in {day}. Featuring fills both {time} and
  /// {chip}. Any other kind throws ArgumentOutOfRangeException and leaves the label unchanged.
  /// </summary>
  public void SetValueOnRewardBlog(GUIDailyRewardPanel.Rewards _type)
  {
    int point;
    switch (_type)
    {
    case GUIDailyRewardPanel.Rewards.Login:
      point = DynamicSingleton<DataManager>.Instance.LoginDaysCount;
      descriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.announce_login_daily).Replace("{day}", point.ToString("#,0"));
      break;
    case GUIDailyRewardPanel.Rewards.Chip:
      point = DynamicSingleton<DataManager>.Instance.RewardChips;
      descriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.announce_chip_daily).Replace("{chip}", point.ToString("#,0"));
      break;
    case GUIDailyRewardPanel.Rewards.Featuring:
      point = DynamicSingleton<DataManager>.Instance.FeaturingPoint;
      int count = DynamicSingleton<DataManager>.Instance.FeaturingCount;
      descriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.announce_feat_daily).Replace("{time}", count.ToString("#,0")).Replace("{chip}", point.ToString("#,0"));
      break;
    case GUIDailyRewardPanel.Rewards.FriendRequest:
      point = Player.Instance.FriendRequestsCount;
      descriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.announce_request_friend_daily).Replace("{unit}", point.ToString("#,0"));
      break;
    default:
      throw new System.ArgumentOutOfRangeException();
    }
  }

  public void ShowGoldBar()
  {
    goldBarWidget.gameObject.SetActive(true); 
  }

  public void CloseGoldBar()
  {
    goldBarWidget.gameObject.SetActive(false);
  }
}
