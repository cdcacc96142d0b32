using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;

/// <summary>
/// Class EnemyInfo.
/// </summary>
public class EnemyInfo : BaseMonoBehaviour, IEventListener
{
   /// <summary>
   /// Groups thousands with no decimals, so 12345 becomes "12,345". A value of 0 formats as an
   /// empty string with this pattern.
   /// </summary>
   internal const string NUMBER_FORMAT = "#,###";
   /// <summary>
   /// Shows at most one decimal place, so 2.25 becomes "2.3" and 3 becomes "3". Zero formats as an
   /// empty string.
   /// </summary>
   internal const string CD_NUMBER_FORMAT = "##.#";

   //========================================================

   /// <summary>
   /// Enumeration State
   /// </summary>
   public enum State
   {
      WaitingEnemy,
      DisplayEnemyName,
      DisplayEnemyInfoFirsStep,
      DisplayEnemyInfoSecondStep,
      DisplayEnemyInfoThirdStep
   }

   /// <summary>
   /// Gets or sets the top roll position.
   /// </summary>
   /// <value>The top roll position.</value>
   public float topRollPosition;
   /// <summary>
   /// Gets or sets the first step roll position.
   /// </summary>
   /// <value>The first step roll position.</value>
   public float firstStepRollPosition;
   /// <summary>
   /// Gets or sets the second step roll position.
   /// </summary>
   /// <value>The second step roll position.</value>
   public float secondStepRollPosition;
   /// <summary>
   /// Gets or sets the bottom roll position.
   /// </summary>
   /// <value>The bottom roll position.</value>
   public float bottomRollPosition;

   /// <summary>
   /// Gets or sets the delay move.
   /// </summary>
   /// <value>The delay move.</value>
   public float delayMove;

   /// <summary>
   /// Gets or sets the type of the move up ease.
   /// </summary>
   /// <value>The type of the move up ease.</value>
   public iTween.EaseType moveUpEaseType;
   /// <summary>
   /// Gets or sets the type of the move down ease.
   /// </summary>
   /// <value>The type of the move down ease.</value>
   public iTween.EaseType moveDownEaseType;

   /// <summary>
   /// Gets or sets the round.
   /// </summary>
   /// <value>The round.</value>
   public GameObject round;
   
   /// <summary>
   /// Gets or sets the round number.
   /// </summary>
   /// <value>The round number.</value>
   public UILabel roundNumber;
   /// <summary>
   /// Gets or sets the final round.
   /// </summary>
   /// <value>The final round.</value>
   public UILabel finalRound;

   /// <summary>
   /// Gets or sets the first step information.
   /// </summary>
   /// <value>The first step information.</value>
   public GameObject firstStepInfo;
   /// <summary>
   /// Gets or sets the first step information hp row.
   /// </summary>
   /// <value>The first step information hp row.</value>
   public GameObject firstStepInfoHpRow;
   /// <summary>
   /// Gets or sets the first step information multiply atk row.
   /// </summary>
   /// <value>The first step information multiply atk row.</value>
   public GameObject firstStepInfoMultiplyAtkRow;
   /// <summary>
   /// Gets or sets the first step information hp.
   /// </summary>
   /// <value>The first step information hp.</value>
   public UILabel firstStepInfoHp;
   /// <summary>
   /// Gets or sets the first step information multiply atk.
   /// </summary>
   /// <value>The first step information multiply atk.</value>
   public UILabel firstStepInfoMultiplyAtk;
   /// <summary>
   /// Gets or sets the first step information atk.
   /// </summary>
   /// <value>The first step information atk.</value>
   public UILabel firstStepInfoAtk;
   /// <summary>
   /// Gets or sets the first step information cd.
   /// </summary>
   /// <value>The first step information cd.</value>
   public UILabel firstStepInfoCd;
   /// <summary>
   /// Gets or sets the first step information genre.
   /// </summary>
   /// <value>The first step information genre.</value>
   public UISprite firstStepInfoGenre;
   /// <summary>
   /// Gets or sets the first step information single row.
   /// </summary>
   /// <value>The first step information single row.</value>
   public GameObject firstStepInfoSingleRow;
   /// <summary>
   /// Gets or sets the first step information single hp row.
   /// </summary>
   /// <value>The first step information single hp row.</value>
   public GameObject firstStepInfoSingleHpRow;
   /// <summary>
   /// Gets or sets the first step information single multiply atk row.
   /// </summary>
   /// <value>The first step information single multiply atk row.</value>
   public GameObject firstStepInfoSingleMultiplyAtkRow;
   /// <summary>
   /// Gets or sets the first step information single row hp.
   /// </summary>
   /// <value>The first step information single row hp.</value>
   public UILabel firstStepInfoSingleRowHp;
   /// <summary>
   /// Gets or sets the first step information single row multiply atk.
   /// </summary>
   /// <value>The first step information single row multiply atk.</value>
   public UILabel firstStepInfoSingleRowMultiplyAtk;
   /// <summary>
   /// Gets or sets the first step information single row genre.
   /// </summary>
   /// <value>The first step information single row genre.</value>
   public UISprite firstStepInfoSingleRowGenre;

   /// <summary>
   /// Gets or sets the slide bar.
   /// </summary>
   /// <value>The slide bar.</value>
   public EnemyInfoSlideBar slideBar;

   /// <summary>
   /// Gets or sets the name label.
   /// </summary>
   /// <value>The name label.</value>
   public UILabel nameLabel;
   /// <summary>
   /// Gets or sets the title.
   /// </summary>
   /// <value>The title.</value>
   public UILabel title;
   /// <summary>
   /// Gets or sets the title tween.
   /// </summary>
   /// <value>The title tween.</value>
   public TweenAlpha titleTween;

   /// <summary>
   /// Gets or sets the roll.
   /// </summary>
   /// <value>The roll.</value>
   public GameObject roll;

   /// <summary>
   /// Gets or sets the red warning panel.
   /// </summary>
   /// <value>The red warning panel.</value>
   public GameObject redWarningPanel;
   /// <summary>
   /// Gets or sets the green warning panel.
   /// </summary>
   /// <value>The green warning panel.</value>
   public GameObject greenWarningPanel;

   /// <summary>
   /// Gets or sets the roll speed.
   /// </summary>
   /// <value>The roll speed.</value>
   public float rollSpeed;
   /// <summary>
   /// Gets or sets the behaviour infos.
   /// </summary>
   /// <value>The behaviour infos.</value>
   public BehaviourInfo[] behaviourInfos;
   /// <summary>
   /// Gets or sets the warning light prefab.
   /// </summary>
   /// <value>The warning light prefab.</value>
   public string warningLightPrefab;
   /// <summary>
   /// Gets or sets the warning2 nd step prefab.
   /// </summary>
   /// <value>The warning2 nd step prefab.</value>
   public string warning2ndStepPrefab;
   /// <summary>
   /// Gets or sets the start point.
   /// </summary>
   /// <value>The start point.</value>
   public Vector3 startPoint;
   /// <summary>
   /// Gets or sets the end point.
   /// </summary>
   /// <value>The end point.</value>
   public Vector3 endPoint;

   /// <summary>
   /// Gets or sets the animation duration.
   /// </summary>
   /// <value>The animation duration.</value>
   public float animationDuration;
   /// <summary>
   /// Gets or sets the type of the ease.
   /// </summary>
   /// <value>The type of the ease.</value>
   public iTween.EaseType easeType;
   /// <summary>
   /// Gets or sets the type of the ease fade out last.
   /// </summary>
   /// <value>The type of the ease fade out last.</value>
   public iTween.EaseType easeTypeFadeOutLast;

   /// <summary>
   /// Gets or sets the open effect prefab.
   /// </summary>
   /// <value>The open effect prefab.</value>
   public GameObject openEffectPrefab;
   /// <summary>
   /// Gets or sets the first step open move duration.
   /// </summary>
   /// <value>The first step open move duration.</value>
   public float firstStepOpenMoveDuration;
   /// <summary>
   /// Gets or sets the first step open move distance.
   /// </summary>
   /// <value>The first step open move distance.</value>
   public float firstStepOpenMoveDistance;

   [NonSerialized]
   private bool isPlaying;
   [NonSerialized]
   private GameObject cachedGameObject;
   [NonSerialized]
   private TimeManager timeManager;
   [NonSerialized]
   private Transform trans;
   [NonSerialized]
   private UIWidget[] widgets;
   [NonSerialized]
   private EnemyData enemyData;
   [NonSerialized]
   private EventManager eventManager;
   [NonSerialized]
   private bool withAnimation;
   [NonSerialized]
   private int savedWarningLayer;
   [NonSerialized]
   private bool fadingOut;
   [NonSerialized]
   private GameObject warning;

   /// <summary>
   /// Gets or sets a value indicating whether this instance is menu show information.
   /// </summary>
   /// <value><c>true</c> if this instance is menu show information; otherwise, <c>false</c>.</value>
   [NonSerialized]
   private bool isMenuShowInfo;

   /// <summary>
   /// Gets or sets the on roll moved.
   /// </summary>
   /// <value>The on roll moved.</value>
   private Action onRollMoved;
   /// <summary>
   /// Gets or sets the on roll started.
   /// </summary>
   /// <value>The on roll started.</value>
   private Action onRollStarted;

   /// <summary>
   /// Gets or sets the inside on roll moved.
   /// </summary>
   /// <value>The inside on roll moved.</value>
   private Action InsideOnRollMoved;

   /// <summary>
   /// Gets or sets the on start finished.
   /// </summary>
   /// <value>The on start finished.</value>
   public Action onStartFinished;

   /// <summary>
   /// Gets or sets the allow to go.
   /// </summary>
   /// <value>The allow to go.</value>
   public bool AllowToGo { get; set; }

   /// <summary>
   /// Awakes this instance.
   /// </summary>
   private void Awake()
   {
      eventManager = EventManager.instance;
      eventManager.AddListener(this, Events.GamePause);
      eventManager.AddListener(this, Events.SFX_Volume_Change);

      // These are cached once, because the tweens and pause handling use them repeatedly.
      cachedGameObject = base.gameObject;
      trans = base.transform; 
      // The widget lookup includes inactive children, so widgets that are hidden now are still
      // toggled on pause.
      widgets = GetComponentsInChildren<UIWidget>(true);

      roll.audio.volume = SoundSettingManager.SFXVolume;
      audio.volume = SoundSettingManager.SFXVolume;
   }

   /// <summary>
   /// Start this instance.
   /// </summary>
   /// <returns>The start.</returns>
   private IEnumerator Start()
   {
      // The menu path is driven by ShowMenuInfo, so Start only runs the in-battle intro.
      if (!isMenuShowInfo)
      {
         slideBar.IsAllowClick = false;
         // Show may be called after the component is instantiated. Waiting here keeps OnStart from
         // reading null enemy data.
         while (enemyData == null)
         {
            yield return new WaitForEndOfFrame();
         }

         if (withAnimation)
         {
            trans.localPosition = startPoint;
            iTween.MoveTo(cachedGameObject, iTween.Hash("time", animationDuration,
                                                "easetype", easeType,
                                                "position", endPoint,
                                                "onstart", "OnStart",
                                                "oncomplete", "FadeInCompleted",
                                                "oncompletetarget", cachedGameObject));
         }
         else
         {
            trans.localPosition = endPoint;
            OnStart();
            FadeInCompleted();
         }
      }
   }

   /// <summary>
   /// Shows the menu info.
   /// </summary>
   /// <param name="enemyData">Enemy data.</param>
   public void ShowMenuInfo(EnemyData enemyData)
   { 
      isMenuShowInfo = true;
      isPlaying = true;
      this.enemyData = enemyData;
      slideBar.IsAllowClick = false;

      trans.localPosition = startPoint;
      iTween.MoveTo(cachedGameObject, iTween.Hash("time", 0.1f,
                                                "easetype", easeType,
                                                "position", endPoint,
                                                "onstart", "OnStartShowMenuInfo",
                                                "oncomplete", "FadeInCompletedShowMenuInfo",
                                                "oncompletetarget", cachedGameObject));
   }

   /// <summary>
   /// Moves the roll.
   /// </summary>
   /// <param name="toPosition">To position.</param>
   /// <param name="easeType">Ease type.</param>
   /// <param name="delay">Delay.</param>
   /// <param name="isWithOutAnimation">If set to <c>true</c> is with out animation.</param>
   private void MoveRoll(float toPosition, iTween.EaseType easeType, float delay = 0, bool isWithOutAnimation = false)
   {
      if (!isWithOutAnimation)
      {
         Vector3 position = new Vector3(0, toPosition, 0);
         iTween.MoveTo(roll, iTween.Hash("speed", rollSpeed,
                                         "onstarttarget", cachedGameObject,
                                         "onstart", "OnRollStartMove",
                                         "delay", delay,
                                         "easetype", easeType,
                                         "position", position,
                                         "isLocal", true,
                                         "oncompletetarget", cachedGameObject,
                                         "oncomplete", "RollMoveFinished"
                                         ));
      }
      else
      {
         roll.transform.localPosition = new Vector3(0, toPosition, 0);
         RollMoveFinished();
      }
   }

   /// <summary>
   /// Called when [roll start move].
   /// </summary>
   private void OnRollStartMove()
   {
      roll.audio.Play();
      if (onRollStarted != null)
      {
         onRollStarted();
      }
   }

   /// <summary>
   /// Rolls the move finished.
   /// </summary>
   private void RollMoveFinished()
   {
      if (onRollMoved != null)
      {
         onRollMoved();
      }
      if (InsideOnRollMoved != null)
      {
         InsideOnRollMoved();
      }
   }

   /// <summary>
   /// Raises the start show menu info event.
   /// </summary>
   private void OnStartShowMenuInfo()
   {
      roundNumber.cachedGameObject.SetActive(false);
      round.SetActive(false);
      redWarningPanel.SetActive(false);
      finalRound.cachedGameObject.SetActive(false);
      title.cachedGameObject.SetActive(false);
   }

   /// <summary>
   /// Called when [start].
   /// </summary>
   private void OnStart()
   {
      roundNumber.cachedGameObject.SetActive(true);
      round.SetActive(true);
      // Only rounds before the last one that are not boss rounds show a "current/total" counter.
      // Example: index 1 of 5 shows "2/5".
      if (enemyData.CurrentIndex < enemyData.EnemiesCount - 1 && !enemyData.IsBoss)
      {
         roundNumber.text = string.Format("{0}/{1}", enemyData.CurrentIndex + 1, enemyData.EnemiesCount);
      }
      else
      {
         roundNumber.text = null;
         round.SetActive(false);
         // The last round and boss rounds hide the counter. A boss gets the red warning, and a
         // normal final round gets the green panel with the final-round label.
         if (enemyData.IsBoss)
         {
            redWarningPanel.SetActive(true);
            title.cachedGameObject.SetActive(false);
         }
         else
         {
            greenWarningPanel.SetActive(true);
            finalRound.cachedGameObject.SetActive(true);
            finalRound.text = Localization.Get("final_round");
         }
      }

      // The title is chosen by position: first, last or middle. A boss on the last round gets no
      // title text.
      if (enemyData.CurrentIndex == 0)
      {
         title.text = Localization.Get("first_round");   
      }
      else if (enemyData.CurrentIndex == enemyData.EnemiesCount - 1)
      {
         if (!enemyData.IsBoss)
         {
            title.text = Localization.Get("last_round");
         }
         else
         {
            title.text = null;
         }
      }
      else
      {
         title.text = Localization.Get("middle_round");
      }

      // The event is only queued when someone listens for it.
      if (EventManager.instance.HaveListeners(Events.Enemy_Info_Fading_In))
      {
         EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Info_Fading_In, this));
      }
   }

   /// <summary>
   /// Gets a value indicating whether this instance is playing.
   /// </summary>
   /// <value><c>true</c> if this instance is playing; otherwise, <c>false</c>.</value>
   public bool IsPlaying
   {
      get
      {
         return isPlaying;
      }
   }

   /// <summary>
   /// Handles the event.
   /// </summary>
   /// <returns><c>true</c>, if event was handled, <c>false</c> otherwise.</returns>
   /// <param name="evt">Evt.</param>
   public bool HandleEvent(IEvent evt)
   {
      Events eventEnum = EnumHelper.Parse<Events>(evt.GetName());
      switch (eventEnum)
      {
         case Events.GamePause:
            bool isGamePause = (bool)evt.GetData();
            foreach (UIWidget widget in widgets)
            {
               widget.enabled = !isGamePause;
            }
            // While paused the warning effect moves to the TransparentFX layer. Its own layer is
            // saved so it can be restored on resume.
            if (warning != null)
            {
               if (isGamePause)
               {
                  savedWarningLayer = warning.layer;
                  NGUITools.SetLayer(warning, LayerMask.NameToLayer("TransparentFX"));
               }
               else
               {
                  NGUITools.SetLayer(warning, savedWarningLayer);
               }
            }
            break;
         case Events.SFX_Volume_Change:
            audio.volume = (float)evt.GetData();
            roll.audio.volume = (float)evt.GetData();
            break;
      }

      // Returning false does not consume the event, so other listeners still receive it.
      return false;
   }

   /// <summary>
   /// Show the specified enemyData and withAnimation.
   /// </summary>
   /// <param name="enemyData">Enemy data.</param>
   /// <param name="withAnimation">If set to <c>true</c> with animation.</param>
   public void Show(EnemyData enemyData, bool withAnimation = false)
   {
      // Only an animated show marks the card as playing. A show without animation finishes at once
      // inside Start.
      if (withAnimation)
      {
         isPlaying = true;
      }
      this.withAnimation = withAnimation;
      this.enemyData = enemyData;
   }

   /// <summary>
   /// Raises the destroy event.
   /// </summary>
   private void OnDestroy()
   {
      // Stops pending tweens, so their callbacks never reach a destroyed object.
      iTween.Stop(this.gameObject);

      if (eventManager != null)
      {
         eventManager.DetachListener(this, Events.GamePause);
         eventManager.DetachListener(this, Events.SFX_Volume_Change);
      }
   }

   /// <summary>
   /// Fades the in completed.
   /// </summary>
   private void FadeInCompleted()
   {
      isPlaying = false;
      if (enemyData.IsBoss)
      {
         StartCoroutine(WarningEffect());
      }
      slideBar.gameObject.SetActive(true);
   }

   /// <summary>
   /// Fades the in completed.
   /// </summary>
   private void FadeInCompletedShowMenuInfo()
   {
      isPlaying = false;
      if (onStartFinished != null)
      {
         onStartFinished();
      }
      slideBar.gameObject.SetActive(true);
      InitInformationShowMenuInfo();
   }

   /// <summary>
   /// Warnings the effect.
   /// </summary>
   /// <returns>The effect.</returns>
   private IEnumerator WarningEffect()
   {
      // The coroutine waits until the pooled warning object reference becomes null.
      warning = ResourcesObjectPool.GetObjectOnPath(warningLightPrefab);

      while(warning != null)
      {
         yield return null;
      }
   }

   /// <summary>
   /// Fades the out completed.
   /// </summary>
   private void FadeOutCompleted()
   {
      if (EventManager.instance.HaveListeners(Events.Enemy_Info_Fade_Out_Finished))
      {
         EventManager.instance.QueueEvent(new BaseEvent(Events.Enemy_Info_Fade_Out_Finished, null));
      }

      Destroy(gameObject);
   }
   
   /// <summary>
   /// Fades the out.
   /// </summary>
   public void FadeOut()
   {
      // The fadingOut flag makes repeated slide confirmations start only one fade-out.
      if (!fadingOut)
      {
         audio.Play();
         iTween.MoveTo(cachedGameObject, iTween.Hash("time", firstStepOpenMoveDuration,
                                                "position", new Vector3(trans.localPosition.x, trans.localPosition.y - firstStepOpenMoveDistance, trans.localPosition.z),
                                                "oncomplete", "FadeOutLastStep", "isLocal", true));

         fadingOut = true;
      }
   }

   /// <summary>
   /// Fades the out completed menu show information.
   /// </summary>
   public void FadeOutCompletedMenuShowInfo()
   {
      // Pausing is only re-enabled when the Settings singleton exists.
      if (Singleton<Settings>.InstanceExists)
      {
         Singleton<Settings>.Instance.pauseAllowed = true;
         Singleton<Settings>.Instance.OnClicked();
      }
      Destroy(gameObject);
   }

   /// <summary>
   /// Fades the out menu show information.
   /// </summary>
   public void FadeOutMenuShowInfo()
   {
      // The fadingOut flag makes repeated slide confirmations start only one fade-out.
      if (!fadingOut)
      {
         audio.Play();
         iTween.MoveTo(cachedGameObject, iTween.Hash("time", firstStepOpenMoveDuration,
                                                "position", new Vector3(trans.localPosition.x, trans.localPosition.y - firstStepOpenMoveDistance, trans.localPosition.z),
                                                "oncomplete", "FadeOutLastStepMenuShowInfo", "isLocal", true));

         fadingOut = true;
      }
   }

   /// <summary>
   /// Fades the out last step menu show information.
   /// </summary>
   public void FadeOutLastStepMenuShowInfo()
   {
      Instantiate(openEffectPrefab);

      iTween.MoveTo(cachedGameObject, iTween.Hash("delay", 0.5F,
                                                "time", 0.1f,
                                                "easetype", easeTypeFadeOutLast,
                                                "position", startPoint,
                                                "movetopath", false,
                                                "oncomplete", "FadeOutCompletedMenuShowInfo",
                                                "oncompletetarget", cachedGameObject, "isLocal", true));
   }

   /// <summary>
   /// Fades the out last step.
   /// </summary>
   private void FadeOutLastStep()
   {
      Instantiate(openEffectPrefab);

      iTween.MoveTo(cachedGameObject, iTween.Hash("delay", 0.5F,
                                                "time", animationDuration,
                                                "easetype", easeTypeFadeOutLast,
                                                "position", startPoint,
                                                "movetopath", false,
                                                "oncomplete", "FadeOutCompleted",
                                                "oncompletetarget", cachedGameObject, "isLocal", true));
   }

   /// <summary>
   /// Inits the information show menu info.
   /// </summary>
   public void InitInformationShowMenuInfo()
   {
      isPlaying = true;
      Enemy enemy = enemyData.Enemy;
      List<EnemyBehaviour> activeSkills = enemy.ActiveSkillBehaviours;
      List<EnemyBehaviour> passiveSkills = enemy.PassiveSkillBehaviours;
      EnemyBehaviour mainBehaviour = enemy.MainBehaviour;

      onRollMoved = () =>
      {
         // In the menu flow the name and stats are set in the same callback, because the roll
         // jumps without animation.
         StartInfomationStep();
         if (activeSkills.Count == 0)
         {
            firstStepInfo.SetActive(true);
            firstStepInfoAtk.text = mainBehaviour.Atk.ToString(NUMBER_FORMAT);
            firstStepInfoCd.text = mainBehaviour.Cd.ToString(CD_NUMBER_FORMAT);
            if (enemy.Genre != Genre.None)
            {
               firstStepInfoGenre.spriteName = enemy.Genre.ToString();
            }

            if (!enemyData.IsWorldBoss)
            {
               firstStepInfoHpRow.SetActive(true);
               firstStepInfoMultiplyAtkRow.SetActive(false);
               firstStepInfoHp.text = enemy.Hp.ToString(NUMBER_FORMAT);
            }
            else
            {
               firstStepInfoHpRow.SetActive(false);
               firstStepInfoMultiplyAtkRow.SetActive(true);
               firstStepInfoMultiplyAtk.text = ((WorldBossPhantomKey)enemyData.Enemy).AtkIncreaseRate.ToString("P0");
            }
         }
         else
         {
            firstStepInfoSingleRow.SetActive(true);
            if (enemy.Genre != Genre.None)
            {
               firstStepInfoSingleRowGenre.spriteName = enemy.Genre.ToString();
            }

            if (!enemyData.IsWorldBoss)
            {
               firstStepInfoSingleHpRow.SetActive(true);
               firstStepInfoSingleMultiplyAtkRow.SetActive(false);
               firstStepInfoSingleRowHp.text = enemy.Hp.ToString(NUMBER_FORMAT);
            }
            else
            {
               firstStepInfoSingleHpRow.SetActive(false);
               firstStepInfoSingleMultiplyAtkRow.SetActive(true);
               firstStepInfoSingleRowMultiplyAtk.text = ((WorldBossPhantomKey)enemyData.Enemy).AtkIncreaseRate.ToString("P0");
            }
         }

         // When there are at least as many active skills as slots, only the first
         // behaviourInfos.Length skills are shown. Extra skills are dropped by the bounds check
         // inside the loop.
         if (activeSkills.Count >= behaviourInfos.Length)
         {
            for (int i = 0; i < activeSkills.Count; i++)
            {
               if (behaviourInfos.Length > i)
               {
                  behaviourInfos[i].SetInfo(activeSkills[i].Atk,
                     activeSkills[i].Cd,
                     activeSkills[i].Skill.Name,
                     activeSkills[i].Skill.Description,
                     activeSkills[i].Skill.SkillLogo);
               }
            }
         }
         else if (activeSkills.Count > 0 && activeSkills.Count < behaviourInfos.Length)
         {
            for (int i = 0; i < activeSkills.Count; i++)
            {
               behaviourInfos[i].SetInfo(activeSkills[i].Atk,
                  activeSkills[i].Cd,
                  activeSkills[i].Skill.Name,
                  activeSkills[i].Skill.Description,
                  activeSkills[i].Skill.SkillLogo);
            }
         }

         // Passive skills fill the slots left after the active ones. Example: 3 slots and 1 active
         // skill put passives at slots 1 and 2, and a third passive is not shown.
         if (behaviourInfos.Length - activeSkills.Count > 0 && passiveSkills.Count > 0)
         {
            for (int i = 0; i < passiveSkills.Count; i++)
            {
               int indexPosition = activeSkills.Count + i;
               if (indexPosition < behaviourInfos.Length)
               {
                  behaviourInfos[indexPosition].SetPassiveInfo(passiveSkills[i].Skill.Name,
                     passiveSkills[i].Skill.Description,
                     passiveSkills[i].Skill.SkillLogo,
                     ((EnemyPassiveSkill)passiveSkills[i].Skill).ImmuneToSilent);
               }
               else
               {
                  break;
               }
            }
         }
         isPlaying = false;
      };

      // This handler clears itself, so it runs once, after the stats handler above.
      InsideOnRollMoved = () =>
      {
         InsideOnRollMoved = null;
         isPlaying = false;
         StartCoroutine(DelaySetDraggableShowMenuEnemyInfo());
      };

      if (this.enemyData == null)
      {
         Debug.LogError("No enemy data");
         return;
      }

      // With no animation the roll snaps into place and RollMoveFinished runs immediately, calling
      // both handlers.
      MoveRoll(firstStepRollPosition, moveUpEaseType, 0, true);
   }

   /// <summary>
   /// Delay the set draggable show menu enemy information.
   /// </summary>
   /// <returns>The set draggable show menu enemy information.</returns>
   private IEnumerator DelaySetDraggableShowMenuEnemyInfo()
   {
      // A one second delay before the slide bar accepts input keeps an early swipe from closing
      // the card.
      yield return new WaitForSeconds(1f);
      slideBar.IsAllowClick = true;
      slideBar.onOk = () =>
      {
         FadeOutMenuShowInfo();
      };
   }

   /// <summary>
   /// Inits the information.
   /// </summary>
   public void InitInformation()
   {
      isPlaying = true;

      // The title fades out only if it is still shown, and it is hidden when the tween finishes.
      if (title.cachedGameObject.activeSelf)
      {
         titleTween.enabled = true;
         titleTween.SetOnFinished(() => 
         {
            title.cachedGameObject.SetActive(false);
         });
      }

      // The round and warning labels hide as soon as the roll starts to move, so they do not
      // overlap the stats.
      onRollStarted = () =>
      {
         round.SetActive(false);
         roundNumber.gameObject.SetActive(false);
          greenWarningPanel.SetActive(false);
         redWarningPanel.SetActive(false);
         finalRound.cachedGameObject.SetActive(false);
      };

      onRollMoved = () =>
      {
         Enemy enemy = enemyData.Enemy;
         List<EnemyBehaviour> activeSkills = enemy.ActiveSkillBehaviours;
         List<EnemyBehaviour> passiveSkills = enemy.PassiveSkillBehaviours;
         EnemyBehaviour mainBehaviour = enemy.MainBehaviour;
         // With no active skills the full first-step panel shows the main behaviour's attack and
         // cooldown. Otherwise only the single row with HP and genre is shown, and the skills
         // appear in the behaviour slots.
         if (activeSkills.Count == 0)
         {
            firstStepInfo.SetActive(true);
            firstStepInfoAtk.text = mainBehaviour.Atk.ToString(NUMBER_FORMAT);
            firstStepInfoCd.text = mainBehaviour.Cd.ToString(CD_NUMBER_FORMAT);
            if (enemy.Genre != Genre.None)
            {
               firstStepInfoGenre.spriteName = enemy.Genre.ToString();
            }

            // A world boss shows its attack increase rate instead of HP. The cast assumes every
            // world boss enemy is a WorldBossPhantomKey.
            if (!enemyData.IsWorldBoss)
            {
               firstStepInfoHpRow.SetActive(true);
               firstStepInfoMultiplyAtkRow.SetActive(false);
               firstStepInfoHp.text = enemy.Hp.ToString(NUMBER_FORMAT);
            }
            else
            {
               firstStepInfoHpRow.SetActive(false);
               firstStepInfoMultiplyAtkRow.SetActive(true);
               // "P0" formats as a whole percentage, so 0.25 is shown as "25 %" or similar,
               // depending on culture.
               firstStepInfoMultiplyAtk.text = ((WorldBossPhantomKey)enemyData.Enemy).AtkIncreaseRate.ToString("P0");
            }
         }
         else
         {
            firstStepInfoSingleRow.SetActive(true);
            if (enemy.Genre != Genre.None)
            {
               firstStepInfoSingleRowGenre.spriteName = enemy.Genre.ToString();
            }

            if (!enemyData.IsWorldBoss)
            {
               firstStepInfoSingleHpRow.SetActive(true);
               firstStepInfoSingleMultiplyAtkRow.SetActive(false);
               firstStepInfoSingleRowHp.text = enemy.Hp.ToString(NUMBER_FORMAT);
            }
            else
            {
               firstStepInfoSingleHpRow.SetActive(false);
               firstStepInfoSingleMultiplyAtkRow.SetActive(true);
               firstStepInfoSingleRowMultiplyAtk.text = ((WorldBossPhantomKey)enemyData.Enemy).AtkIncreaseRate.ToString("P0");
            }
         }

         // When there are at least as many active skills as slots, only the first
         // behaviourInfos.Length skills are shown. Extra skills are dropped by the bounds check
         // inside the loop.
         if (activeSkills.Count >= behaviourInfos.Length)
         {
            for (int i = 0; i < activeSkills.Count; i++)
            {
               if (behaviourInfos.Length > i)
               {
                  behaviourInfos[i].SetInfo(activeSkills[i].Atk,
                                            activeSkills[i].Cd,
                                            activeSkills[i].Skill.Name,
                                            activeSkills[i].Skill.Description,
                                            activeSkills[i].Skill.SkillLogo);
               }
            }
         }
         else if (activeSkills.Count > 0 && activeSkills.Count < behaviourInfos.Length)
         {
            for (int i = 0; i < activeSkills.Count; i++)
            {
               behaviourInfos[i].SetInfo(activeSkills[i].Atk,
                                         activeSkills[i].Cd,
                                         activeSkills[i].Skill.Name,
                                         activeSkills[i].Skill.Description,
                                         activeSkills[i].Skill.SkillLogo);
            }
         }

         // Passive skills fill the slots left after the active ones. Once the slot index reaches
         // the array length, the loop stops.
         if (behaviourInfos.Length - activeSkills.Count > 0 && passiveSkills.Count > 0)
         {
            for (int i = 0; i < passiveSkills.Count; i++)
            {
               int indexPosition = activeSkills.Count + i;
               if (indexPosition < behaviourInfos.Length)
               {
                  behaviourInfos[indexPosition].SetPassiveInfo(passiveSkills[i].Skill.Name,
                                                               passiveSkills[i].Skill.Description,
                                                               passiveSkills[i].Skill.SkillLogo,
                     ((EnemyPassiveSkill)passiveSkills[i].Skill).ImmuneToSilent);
               }
               else
               {
                  break;
               }
            }
         }
         isPlaying = false;
      };

      if (this.enemyData == null)
      {
         Debug.LogError("No enemy data");
         return;
      }

      // This move starts the info sequence. Its completion fills in the stats through the
      // onRollMoved handler set above.
      MoveRoll(topRollPosition, moveUpEaseType, 0, false);
   }

   /// <summary>
   /// Starts the infomation step.
   /// </summary>
   public void StartInfomationStep()
   {
      isPlaying = true;

      Enemy enemy = enemyData.Enemy;

      this.nameLabel.text = enemy.Name;
      nameLabel.gameObject.SetActive(true);
   }

   /// <summary>
   /// Called when when name label animation finished.
   /// </summary>
   public void OnNameAnimationFinished()
   {
      // Get rollposition for each step
      float[] rollPositions = new float[] { firstStepRollPosition, secondStepRollPosition, bottomRollPosition };
      // The roll advances one stop per skill, active and passive combined. rollPositions holds
      // three stops, so index 0 is the first stop and the count may reach 2 before the last stop
      // is used up. Example: one active and one passive skill gives loopCount 2, so the roll
      // visits first, second and bottom, then enables the slide bar.
      int loopCount = Mathf.Min(enemyData.Enemy.ActiveSkillBehaviours.Count + enemyData.Enemy.PassiveSkillBehaviours.Count, rollPositions.Length - 1);

      int index = 0;
      // This replaces the handler set in InitInformation, so each finished roll move either
      // advances to the next stop or ends the sequence. The closure keeps index across calls.
      onRollMoved = () =>
      {
         // The last completed move lands here with index equal to loopCount, which ends the
         // sequence instead of moving again.
         if (index < loopCount)
         {
            index++;
            MoveRoll(rollPositions[index], moveDownEaseType, delayMove, false);
         }
         else
         {
            isPlaying = false;
            StartCoroutine(DelaySetDraggable());
         }
      };

      // The first move goes to the first stop without delay. Later moves wait delayMove before
      // starting.
      MoveRoll(rollPositions[index], moveDownEaseType, 0, false);
   }

   /// <summary>
   /// Delays the set draggable.
   /// </summary>
   /// <returns>The set draggable.</returns>
   private IEnumerator DelaySetDraggable()
   {
      // Uses TimeManager's wait rather than WaitForSeconds before enabling the slide bar.
      yield return StartCoroutine(TimeManager.WaitForSeconds(0.5f));
      slideBar.IsAllowClick = true;
      slideBar.onOk = () =>
      {
         FadeOut();
      };
   }
}
