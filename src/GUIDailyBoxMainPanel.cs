/*
 * Runs the daily popup sequence of announcements, then rewards, then events, then close. Each step
 * builds its panel from a prefab under widgetPanels, on this object's layer, only when DataManager
 * has data for it. The next step is chained through the panel's onCloseFinished, and a step with
 * nothing to show goes straight to the next one. After the event step, or when it is skipped,
 * OnCloseFinished reports true to the owner and destroys this object.
 */
using System;
using UnityEngine;


public class GUIDailyBoxMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
    public Transform widgetPanels;

    public GameObject announcePanelPrefab;
    public GameObject rewardPanelPrefab;
    public GameObject eventPanelPrefab;


    public void FadeIn()
    {
        SetValueOnStart();
    }

    public void FadeOut()
    {
        OnCloseFinished(true);
    }

    void SetValueOnStart()
    {
        transform.gameObject.SetActive(true);

        OpenAnnouncePanel();
    }

    void OpenAnnouncePanel()
    {
        if (DynamicSingleton<DataManager>.Instance.HaveAnnouncements)
        {               
            GUIDailyAnnouncePanel announce = FunctionBeta.CreatePrefab<GUIDailyAnnouncePanel>(announcePanelPrefab, widgetPanels);

            NGUITools.SetLayer(announce.gameObject, this.gameObject.layer);

            // Set before InitSet, so closing the announce panel always leads on to the reward
            // step.
            announce.onCloseFinished = OpenRewardPanel;
            
            // The announce panel fades in only after its table has been laid out, which InitSet
            // reports through this callback.
            announce.InitSet(() =>
            {
                announce.FadeIn();
            });
        }
        else
        {
            OpenRewardPanel();
        }
    }

    void OpenRewardPanel()
    {
        if (DynamicSingleton<DataManager>.Instance.HaveChipsReward || DynamicSingleton<DataManager>.Instance.HaveFeaturingPoint)
        {

            GUIDailyRewardPanel reward = FunctionBeta.CreatePrefab<GUIDailyRewardPanel>(rewardPanelPrefab, widgetPanels);

            NGUITools.SetLayer(reward.gameObject, this.gameObject.layer);

            reward.onCloseFinished = OpenEventPanel;

            // Same pattern as the announce step: when the reward panel closes, the event step
            // runs.
            reward.InitSet(() =>
            {
                reward.FadeIn();
            });
        }
        else
        {
            OpenEventPanel();
        }
    }

    void OpenEventPanel()
    {
        DataManager manager = DynamicSingleton<DataManager>.Instance;

        // A league, a daily event, or a non-empty season or one-time event list is each enough to
        // show the event panel.
        if(manager.League != null || manager.DailyEvent != null || (manager.SeasonEvents != null && manager.SeasonEvents.Count > 0) || (manager.OneTimeEvents != null && manager.OneTimeEvents.Count > 0))
        {
            GUIDailyEventPanel evt = FunctionBeta.CreatePrefab<GUIDailyEventPanel>(eventPanelPrefab, widgetPanels);

            NGUITools.SetLayer(evt.gameObject, this.gameObject.layer);

            // The final step: when the event panel closes, the whole sequence reports true and
            // ends.
            evt.onCloseFinished = () => { OnCloseFinished(true); };

            evt.FadeIn();
        }
        else
        {
            OnCloseFinished(true);
        }
    }

    void OnStartFinished()
    {
        if(onStartFinished != null)
        {
            onStartFinished();
        }
    }

    public void OnCloseFinished(bool _isTomainmap)
    {
        if(onCloseFinished != null)
        {
            onCloseFinished(_isTomainmap);
        }

        // onCloseFinished is raised first; Unity delays the Destroy to the end of the frame.
        Destroy(this.gameObject);
    }

     public Action onStartFinished { get; set; }
     public Action<bool> onCloseFinished { get; set; }

}
