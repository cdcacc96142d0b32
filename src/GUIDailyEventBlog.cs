/*
 * Shows one of three event summaries in the daily event list. SetValueOnEventBlog stores the
 * reward type, sets a localized heading and calls SetValue on the matching nested content. That
 * content pulls its data straight from DataManager and activates its panel. ShowGoldBar and
 * CloseGoldBar act on whichever content the stored type selected, so SetValueOnEventBlog must run
 * first. Each nested content implements InnerEventInterface, which pairs a SetValue that fills
 * labels with a Value getter for the shown data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIDailyEventBlog : MonoBehaviour, GUIIDailyContentBlog
{

    public UILabel titleLabel;

    public InnerWorldbossEvent worldbossContent;
    public InnerDailyEvent dailyContent;    
    public InnerAllEvent allEventContent;


    GUIDailyEventPanel.Rewards mReward;

    public void SetValueOnDailyEventBlog(string _titleName, string _description)
    {
        // Upper-cases the given name into the heading.
        titleLabel.text = _titleName.ToUpper();
    }

    public void SetValueOnEventBlog(GUIDailyEventPanel.Rewards _type)
    {
        mReward = _type;

        // Any type other than League, Daily or All throws ArgumentOutOfRangeException, as the gold
        // bar switches below also do.
        switch (mReward)
        {
            case GUIDailyEventPanel.Rewards.League:
		        titleLabel.text = Localization.Get("leaderboard_event_head");
                worldbossContent.SetValue();
			break;
		    case GUIDailyEventPanel.Rewards.Daily:
                titleLabel.text = Localization.Get("daily_event_head");
                dailyContent.SetValue();
			break;
            case GUIDailyEventPanel.Rewards.All:
                titleLabel.text = Localization.Get("all_event_head");
                allEventContent.SetValue();
            break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void ShowGoldBar()
    {
        // Uses the type stored by SetValueOnEventBlog, so the gold bar toggled belongs to the
        // content that call filled.
        switch (mReward)
        {
            case GUIDailyEventPanel.Rewards.League:
                worldbossContent.goldBarWidget.gameObject.SetActive(true);
                break;
            case GUIDailyEventPanel.Rewards.Daily:
                Debug.Log("setvalue type daily");
                dailyContent.goldBarWidget.gameObject.SetActive(true);
                break;
            case GUIDailyEventPanel.Rewards.All:
                allEventContent.goldBarWidget.gameObject.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void CloseGoldBar()
    {
        switch (mReward)
        {
            case GUIDailyEventPanel.Rewards.League:
                worldbossContent.goldBarWidget.gameObject.SetActive(false);
                break;
            case GUIDailyEventPanel.Rewards.Daily:
                dailyContent.goldBarWidget.gameObject.SetActive(false);
                break;
            case GUIDailyEventPanel.Rewards.All:
                allEventContent.goldBarWidget.gameObject.SetActive(false);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public GUIDailyEventPanel.Rewards CurrentReward
    {
        get
        {
            return mReward;
        }
    }

    /// <summary>
    /// Fields shared by the three contents: the panel that SetValue activates and the gold bar the
    /// blog toggles.
    /// </summary>
    public class InnerBaseContent
    {
        public Transform contentPanels;
        public UIWidget goldBarWidget;
    }

    [Serializable]
    public class InnerWorldbossEvent : InnerBaseContent, InnerEventInterface<WorldBossLeague>
    {
        public UILabel nameLabel;
        public UILabel dateLabel;
        public UILabel prizeRankLabel;
        public UILabel itemsPrizeLabel;

        /// <summary>
        /// NGUI colour tag placed before each prize amount; the [-] after the amount ends the
        /// colour.
        /// </summary>
        public string amountColour = "ffce00";

        WorldBossLeague mLeague;

        public void SetValue()
        {
            // Stored so Value returns the league this content last displayed.
            mLeague = DynamicSingleton<DataManager>.Instance.League;

            // EndTime is a Unix timestamp that DateTimeUtils converts before formatting.
            DateTime endTime = DateTimeUtils.UnixTimeStampToDateTime(mLeague.EndTime);

            // Day and month pad to two digits and the year to four, so day 5 of month 3 shows as
            // 05/03, and 9:07 shows as 09:07.
            string _date = string.Format("{0:00}/{1:00}/{2:0000}", endTime.Day, endTime.Month, endTime.Year);
            string _time = string.Format("{0:00}:{1:00}", endTime.Hour, endTime.Minute);

            // Replaces the {name} placeholder in the localized heading with the upper-cased league
            // name.
            nameLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.event_worldboss_name_head).Replace("{name}",mLeague.Name.ToUpper());
            dateLabel.text = "END : " + _date + " , " + _time;


            // With no rank rewards, the rank label is hidden and the gold bar is pinned to
            // absolute anchors, 80 at the bottom and 84 at the top. Otherwise the anchors are left
            // as they are.
            if (mLeague.RankRewards == null)
            {
                prizeRankLabel.gameObject.SetActive(false);
                goldBarWidget.bottomAnchor.absolute = 80;
                goldBarWidget.topAnchor.absolute = 84;
            }
            else
            {
                prizeRankLabel.gameObject.SetActive(true);

                // Only the first rank tier is shown. "#,0" adds group separators, so 1000 becomes
                // 1,000 under an English culture.
                prizeRankLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.event_winner_prize_rank).Replace("{upper}", mLeague.RankRewards[0].UpperRank.ToString("#,0")).Replace("{lower}", mLeague.RankRewards[0].LowerRank.ToString("#,0"));

                itemsPrizeLabel.text = string.Empty;
                for (int i = 0; i < mLeague.RankRewards[0].rewards.Count; i++)
                {
                    var item = mLeague.RankRewards[0].rewards[i];
                    string spacer = string.Empty;
                    if (i > 0)
                    {
                        spacer = "\n";
                    }
                    // One line per prize, separated by newlines. A reward named gem with number 3
                    // becomes "- GEM[ffce00] x3[-]" with the default colour.
                    itemsPrizeLabel.text += spacer + "- " + item.name.ToUpper() + "[" + amountColour + "] x" + item.number.ToString("#,0") + "[-]";
                } 
            }
                      

            contentPanels.gameObject.SetActive(true);

            
        }

        public WorldBossLeague Value
        {
            get
            {
                return mLeague;
            }
        }
    }

    [Serializable]
    public class InnerDailyEvent : InnerBaseContent, InnerEventInterface<EventDetails>
    {
        public UILabel descriptionLabel;

        public void SetValue()
        {
            EventDetails evt = DynamicSingleton<DataManager>.Instance.DailyEvent;

            descriptionLabel.text = evt.Description;

            contentPanels.gameObject.SetActive(true);
        }

        public EventDetails Value
        {
            get
            {
                // Read from DataManager on every access rather than stored, so it always reflects
                // the current daily event.
                return DynamicSingleton<DataManager>.Instance.DailyEvent;
            }
        }
            
    }

    [Serializable]
    public class InnerAllEvent: InnerBaseContent, InnerEventInterface<string>
    {
        public UILabel weekDescriptionLabel;
        public UILabel timeDescriptionLabel;

        public void SetValue()
        {
            List<EventDetails> evtSeason = DynamicSingleton<DataManager>.Instance.SeasonEvents;
            List<EventDetails> evtOnetime = DynamicSingleton<DataManager>.Instance.OneTimeEvents;

            

            // Season events fill the week label and one-time events fill the time label, one name
            // per line. A null or empty list shows "EMPTY EVENT".
            if (evtSeason != null && evtSeason.Count > 0)
            {
                weekDescriptionLabel.text = string.Empty;
                for (int i = 0; i < evtSeason.Count; i++)
                {
                    string spacer = string.Empty;
                    if (i > 0)
                    {
                        spacer = "\n";
                    }
                    weekDescriptionLabel.text += spacer + evtSeason[i].Name;
                }
            }
            else
            {
                weekDescriptionLabel.text = "EMPTY EVENT";
            }        

            if (evtOnetime != null && evtOnetime.Count > 0)
            {
                timeDescriptionLabel.text = string.Empty;
                for (int i = 0; i < evtOnetime.Count; i++)
                {
                    string spacer = string.Empty;
                    if (i > 0)
                    {
                        spacer = "\n";
                    }
                    timeDescriptionLabel.text += spacer + evtOnetime[i].Name;                    
                }
            }
            else
            {
                timeDescriptionLabel.text = "EMPTY EVENT";
            }

            contentPanels.gameObject.SetActive(true);
        }

        public string Value
        {
            get
            {
                // Joins all season names, then all one-time names, with no separator. Season A and
                // B plus one-time C give "ABC"; both lists null give an empty string.
                string res = string.Empty;

                List<EventDetails> evtSeason = DynamicSingleton<DataManager>.Instance.SeasonEvents;
                List<EventDetails> evtOnetime = DynamicSingleton<DataManager>.Instance.OneTimeEvents;

                if (evtSeason != null)
                {
                    evtSeason.ForEach(x =>
                    { 
                        res += x.Name;
                    });
                }

                if (evtOnetime != null)
                {
                    evtOnetime.ForEach(x =>
                    {
                        res += x.Name; 
                    });
                }

                return res;
            }
        }
    }

    public interface InnerEventInterface<T>
    {
        /// <summary>
        /// Fills the content's labels from DataManager and activates its panel.
        /// </summary>
        void SetValue();
        /// <summary>
        /// The data behind what SetValue displayed.
        /// </summary>
        T Value { get; }
    }
}
