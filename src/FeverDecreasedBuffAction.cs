/*
 * Acts on fever changes. On Fever_Increased it records the current FeverStep. In WillBack mode it
 * sets IsFeverWillBack when the recorded step + 1 equals feverBrokenStep. In Immune mode, on
 * Fever_Decreased with recorded step + 1 at or above feverBrokenStep, it adds a damage filter that
 * zeroes damage and submits itself to DelayedActionController with Delay set to sec; its Execute
 * removes that filter. Equality depends on step and sec only, so the Contains check stops the
 * filter being added twice while a submission is pending. Fever_Willback only plays the effect.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[SerializeAll]
class FeverDecreasedBuffAction : IDeserialized, DelayedAction, IEventListener {
    /// <summary>
    /// The last step recorded on Fever_Increased; it is reset to 0 after a match.
    /// </summary>
    private int fromFeverStep;
    private int feverBrokenStep;
    private float sec;
    private FeverDecreased.SkillType skillType;
    [DoNotSerialize] private TriggerEffectController triggerFX;

    protected FeverDecreasedBuffAction() {

    }

    internal FeverDecreasedBuffAction(int _feverBrokenStep, float _sec, FeverDecreased.SkillType _skillType) {
        feverBrokenStep = _feverBrokenStep;
        sec = _sec;
        skillType = _skillType;
    }

    public bool HandleEvent(IEvent evt) {
        Events eventId = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventId) {
            case Events.Data_Initialized:
                triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
                break;
            case Events.GameStart:
                break;
            case Events.Fever_Increased:
                // Read when the event is handled, so it holds the step as it is after the increase
                // has been published.
                fromFeverStep = DataInitializer.Instance.GameContext.GameData.FeverStep;
                OnFeverIncrease();
                break;
            case Events.Fever_Willback:
                OnFeverWillback();
                break;
            case Events.Fever_Decreased:
                OnFeverDecrease();
                break;
        }

        return false;
    }

    private void OnFeverIncrease() {
        // With feverBrokenStep 3, a recorded step of 2 gives 2 + 1 == 3, so will-back is set.
        if (skillType == FeverDecreased.SkillType.WillBack && fromFeverStep + 1 == feverBrokenStep) {
            DataInitializer.Instance.GameContext.GameData.IsFeverWillBack = true;
            fromFeverStep = 0;
        }
    }

    private void OnFeverDecrease() {
        // Uses >= unlike the WillBack check, so with a break step of 3 a recorded 4 also fires.
        if (skillType == FeverDecreased.SkillType.Immune && fromFeverStep + 1 >= feverBrokenStep) {
            PlayerData playerData = DataInitializer.Instance.GameContext.PlayerData;
            // The filter and effect are added only when no equal action is pending; SubmitAction
            // is called either way.
            if (!Singleton<DelayedActionController>.Instance.Contains(this)) {
                playerData.DamageFilters += ImmuneAction;
                triggerFX.Play();
            }
            Singleton<DelayedActionController>.Instance.SubmitAction(this);
            // After the reset, a second decrease with no new increase fires only when
            // feverBrokenStep is 1 or less.
            fromFeverStep = 0;
        }
    }
    private void OnFeverWillback() {
        triggerFX.Play();
    }


    /// <summary>
    /// Zeroes every hit, whether it is a prediction or not.
    /// </summary>
    private void ImmuneAction(ref Damage _damage, bool _prediction = false) {
        _damage = 0;
    }

    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Fever_Increased);
        EventManager.instance.AddListener(this, Events.Fever_Decreased);
        EventManager.instance.AddListener(this, Events.Fever_Willback);
        EventManager.instance.AddListener(this, Events.GameStart);
    }

    /// <summary>
    /// Removes the immunity filter that OnFeverDecrease added.
    /// </summary>
    public void Execute(GameContext gameContext) {
        gameContext.PlayerData.DamageFilters -= ImmuneAction;
        UnityEngine.Debug.Log("Remove Filter");
    }

    public float Delay { get { return sec; } }

    /// <summary>
    /// Built from the same fields that Equals compares, which leaves out skillType and
    /// fromFeverStep.
    /// </summary>
    public override int GetHashCode() {
        return Hash.HashObject(17, typeof(FeverDecreasedBuffAction)).HashValue(feverBrokenStep).HashValue(sec);
    }

    public override bool Equals(object obj) {
        if (obj is FeverDecreasedBuffAction) {
            var o = obj as FeverDecreasedBuffAction;
            return o.feverBrokenStep == feverBrokenStep && o.sec == sec;
        }
        return false;
    }
}
