using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

/// <summary>
/// Fills the featuring gauge with the stones of every combination and, once it is full, lets the
/// player run the featuring guest's skill from the gauge button.
/// </summary>
public class FeaturePointController : Singleton<FeaturePointController>, IEventListener
{
    /// <summary>
    /// The gauge button, shown while the gauge is full.
    /// </summary>
    public GameObject button;

    /// <summary>
    /// Change the points a combination adds, after the ExtraFeaturingPointPercent bonus.
    /// </summary>
    public event PlayerData.ValueFilter FeaturingPointFilters;

    private PlayerData playerData;

    private void Awake()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Stones_Combined);
    }

    public bool HandleEvent(IEvent evt)
    {
        switch (EnumHelper.Parse<Events>(evt.GetName()))
        {
            case Events.Data_Initialized:
                playerData = (evt.GetData() as GameContext).PlayerData;
                if (IsFull)
                {
                    ButtonEnableAnimation();
                }
                break;
            case Events.Stones_Combined:
                AddPoints((List<CombinationInfo>)evt.GetData());
                break;
        }
        return false;
    }

    private bool IsFull
    {
        get { return playerData.FeaturePoint >= playerData.MaxFeaturePoint; }
    }

    /// <summary>
    /// One point per combined stone, raised by ExtraFeaturingPointPercent (floored), then filtered.
    /// </summary>
    private void AddPoints(List<CombinationInfo> combines)
    {
        int points = 0;
        foreach (CombinationInfo info in combines)
        {
            points += info.stoneGroup.Count;
        }
        points += Mathf.FloorToInt(points * playerData.ExtraFeaturingPointPercent);
        if (FeaturingPointFilters != null)
        {
            FeaturingPointFilters(ref points);
        }
        bool wasFull = IsFull;
        playerData.FeaturePoint += points;
        if (!wasFull && IsFull)
        {
            ButtonEnableAnimation();
        }
    }

    public void ButtonEnableAnimation()
    {
        if (button != null)
        {
            button.SetActive(true);
        }
    }

    /// <summary>
    /// The gauge button: with a full gauge it empties it and runs the guest's active skill.
    /// </summary>
    public void OnClick()
    {
        if (playerData == null || !IsFull || !playerData.HasFeaturingSkill || playerData.IsSilence ||
            playerData.FeaturingCharacter.Skill is CharacterPassiveSkill)
        {
            return;
        }
        StartCoroutine(ActivateFeaturingSkill(playerData.FeaturingCharacter.Skill));
    }

    private IEnumerator ActivateFeaturingSkill(CharacterSkill skill)
    {
        playerData.FeaturePoint = 0;
        if (button != null)
        {
            button.SetActive(false);
        }
        EventManager.instance.QueueEvent(new BaseEvent(Events.Active_Featuring_Skill, skill));
        Singleton<SkillActivatedAnimation>.Instance.QueueAnimation(skill);
        while (Singleton<SkillActivatedAnimation>.Instance.IsPlaying)
        {
            yield return null;
        }
        skill.GetAction().Execute(transform.position);
        EventManager.instance.QueueEvent(new BaseEvent(Events.Featuring_Skill_Finished, skill));
    }
}
