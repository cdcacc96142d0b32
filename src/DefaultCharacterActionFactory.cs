/*
 * Turns the stone combinations matched on a turn into character actions: plain attacks, skill
 * activations bundled with attacks, and cures. Player data and a multiplier state arrive with the
 * data-initialized event. The state is kept in the game context, so an existing one is reused.
 * Damage and healing are raised by a bonus that sums a per-level value, a stone-count step value
 * and the combo controller's fever step bonus. Start turns the inspector's level mappings into a
 * lookup, and Update ticks the timed multipliers each frame.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class DefaultCharacterActionFactory : Singleton<DefaultCharacterActionFactory>, CharacterActionFactory, Factory<CharacterActionFactory>, IEventListener {  
  public const string STATE_KEY     = "DefaultCharacterActionFactory_State";
  public float normalAttackAnimationTime;
  /// <summary>
  /// Stone-count thresholds. stonesCountStepsBouns is read at the same index, so it needs at least
  /// as many entries.
  /// </summary>
  public int[] stonesCountSteps;
  public float[] stonesCountStepsBouns;
  public StoneLevelBonusMapping[] stoneLevelBonusMappings;
  private Dictionary<StoneLevel, float> stoneLevelsBonus;

  private PlayerData playerData;
  private DefaultCharacterActionFactoryState state;
  [DoNotSerialize] public RecoveryFilter cureDamageFilter;  

  public event RecoveryFilter recoveryFilters;

  /// <summary>
  /// Forwards to the state, which exists only after Data_Initialized, so a call before that throws.
  /// A non-positive duration is ignored.
  /// </summary>
  public void SetTransientDamageMultipler(string id, float mutipler, float duration) {
    state.SetMultipler(id, mutipler, duration);
  }

  private void Awake() {    
    EventManager.instance.AddListener(this, Events.Data_Initialized);
    EventManager.instance.AddListener(this, Events.GameStart);
    EventManager.instance.AddListener(this, Events.Enemy_Death);
  }

  public bool HandleEvent(IEvent evt) {
    var name = EnumHelper.Parse<Events>(evt.GetName());

    switch(name) {
      case Events.Data_Initialized:
        var gameContext = evt.GetData() as GameContext;
        playerData = (evt.GetData() as GameContext).PlayerData;
        // A state already stored under STATE_KEY is kept rather than replaced, along with its
        // timed multipliers.
        if(!gameContext.TryGetValue<DefaultCharacterActionFactoryState>(STATE_KEY, out state)) {
          state = new DefaultCharacterActionFactoryState();
          gameContext.SetValue(STATE_KEY, state);
        }
        state.pause = true;
        break;
      case Events.GameStart:
        state.pause = false;
        break;
      case Events.Enemy_Death:
        state.pause = true;
        break;
    }

    return false;
  }

  private void Start() {
    // A level listed twice makes Add throw. The inspector array is dropped afterwards, leaving the
    // lookup as the only copy.
    stoneLevelsBonus = new Dictionary<StoneLevel, float>(stoneLevelBonusMappings.Length);
    foreach(var mapping in stoneLevelBonusMappings) {
      stoneLevelsBonus.Add(mapping.type, mapping.bonus);
    }
    stoneLevelBonusMappings = null;
  }

  public CharacterAction[] Get(CombinationInfo[] infoes) {
    CharacterSkill skill;
    var returnValue = new List<CharacterAction>();

    // Sums hit amounts over every non-recover group, and each normal attack receives that sum. For
    // groups with 2 and 3 hits, it is 5.
    var totalHits = 0;
    foreach(var info in infoes) {
      if (info.stoneGroup.Type != StoneType.Recover) {
        totalHits += playerData.GetHitAmount(info.stoneGroup.Type);
      }
    }

    var isCriticals = GameController.Instance.criticals;
    // The index advances only for groups that become skill or attack actions, so cure groups take
    // no entry from the criticals array.
    var index = 0;
    foreach(var info in infoes) {

      // The activated skill's action comes first, followed by the group's normal attacks, all
      // bundled in one composite.
      if (playerData.TryGetActivatedSkill(info, out skill)) {        
        var normalAttacks = GetNormalAttackCharacterActions(info, totalHits, isCriticals[index]);

        var list = new List<CharacterAction>();
        list.Add(skill.GetAction());
        foreach(var normalAttack in normalAttacks) {
          list.Add(normalAttack);
        }

        returnValue.Add(CompositeCharacterAction.Create(skill, list.ToArray()));
        index++;
        continue;
      }

      if (info.stoneGroup.Type != StoneType.Recover) {
        returnValue.Add(CompositeSeperateHitAction.Create(GetNormalAttackCharacterActions(info, totalHits, isCriticals[index])));
        index++;
        continue;
      }

      // Cure groups heal playerData.Recover, raised by the bonus and passed through the recovery
      // filters. Timed multipliers are not applied here.
      var count = ApplyBonusAndRecoveryFilter(playerData.Recover, info.stoneGroup.Level, info.stoneGroup.Count);
      returnValue.Add(new CureCharacterAction(count));
    }

    return returnValue.ToArray();
  }

  private NormalAttackCharacterAction[] GetNormalAttackCharacterActions(CombinationInfo info, int totalHits, bool[] isCriticals) {
    var hitAmount     = playerData.GetHitAmount(info.stoneGroup.Type);
    var values        = playerData.GetAllDamages(info.stoneGroup.Type, hitAmount, info.stoneGroup.Count, info.stoneGroup.Level);
    var modifiedDmges = new int[hitAmount];   
    var attackTypes   = playerData.GetAllAttackTypes(info.stoneGroup.Type, hitAmount);    
    var returnValue   = new NormalAttackCharacterAction[hitAmount];

    for(var i=0;i<hitAmount;i++) {      
      // FinalMutipler enters ApplyBonus as an extra bonus term, so it is added to the bonus rather
      // than multiplied into the damage.
      modifiedDmges[i] = ApplyBonus((int)values[i], info.stoneGroup.Level, info.stoneGroup.Count, state.FinalMutipler);
      returnValue[i]   = new NormalAttackCharacterAction(isCriticals[i], playerData.CriticalRate, modifiedDmges[i], attackTypes[i], values[i].Genre, totalHits, false, i, values[i].StoneType, values[i].StoneLevel);
    }

    return returnValue;
  }

  /// <summary>
  /// Always returns the no-op action, so callers never receive null.
  /// </summary>
  public StonesDestroyedCharacterAction Get(StoneGroup destroyedGroup) {    
    return new NullCharacterAction();
  }

  /// <summary>
  /// Only the bonus part is floored. A value of 100 with bonus 0.35 gives 100 + 35 = 135, and 10
  /// with bonus -0.25 gives 10 + floor(-2.5) = 7.
  /// </summary>
  private int ApplyBonus(int val, StoneLevel level, int stonesCount, float extraBonus = 0) {
    var bouns = GetStoneBonus(level, stonesCount) + Singleton<ComboController>.Instance.FeverStepBonus + extraBonus;
    return val + Mathf.FloorToInt(val * bouns);
  }

  /// <summary>
  /// Applies the same bonus as ApplyBonus. Then each recovery filter subscriber may change the
  /// value through its ref parameter, in subscription order.
  /// </summary>
  public int ApplyBonusAndRecoveryFilter(int val, StoneLevel level, int stonesCount, float extraBonus = 0) {
    var bouns = GetStoneBonus(level, stonesCount) + Singleton<ComboController>.Instance.FeverStepBonus + extraBonus;
    var damage = val + Mathf.FloorToInt(val * bouns);

    if(recoveryFilters != null) {
      recoveryFilters(ref damage);
    }

    return damage;
  }

  /// <summary>
  /// The loop runs downward and the first match wins, so the highest reached step is picked.
  /// For steps [3,5,7] and count 6, index 1 is chosen. With no step reached the count bonus is 0. A
  /// level with no mapping throws.
  /// </summary>
  public float GetStoneBonus(StoneLevel level, int stonesCount) {
    var additionalBonus     = stoneLevelsBonus[level];
    var additionalStoneBonus = 0f;
    for(int i = stonesCountSteps.Length-1; i >= 0 ; i--) {
      if(stonesCountSteps[i] <= stonesCount) {
        additionalStoneBonus = stonesCountStepsBouns[i];
        break;
      }
    }

    return additionalBonus + additionalStoneBonus;
  }

  private void Update() {
    if(state!=null) {
      state.OnUpdate();
    }
  }
  
  public CharacterActionFactory Get() {
    return this;
  }
}
