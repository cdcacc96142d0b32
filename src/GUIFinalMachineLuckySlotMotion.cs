/*
 * Drives a three-phase slot-machine spin animation while a spin request to DataManager is in
 * flight, then shows the won item in a trade popup. Play resets state, sends the request and
 * starts the ping-pong tweens, and the request callback fills the result fields and sets
 * isCallBack. Update moves stepOn from One to Two to Three, sampling fadeCurve over firstDuration,
 * secondDuration and thirdDuration. Meanwhile the WaitForRandomCollection and WaitForHeadFlashing
 * coroutines re-arm themselves to cycle item sprites and flash the head label. A server error
 * instead stops everything and shows a retry popup whose choice goes to onErrorSelected.
 */
using System;

using UnityEngine;

public class GUIFinalMachineLuckySlotMotion : MonoBehaviour {
  enum StepOn {
    One, Two, Three,
  }

  /// <summary>
  /// Raised with 1 when Play starts, then with 2 and 3 as Update enters each later phase.
  /// </summary>
  public System.Action<int> onStepNumber;
  public System.Action onFinished;
  /// <summary>
  /// Receives the OK/cancel choice from the error popup, fired once that popup has closed.
  /// </summary>
  public System.Action<bool> onErrorSelected;

  public UILabel headLabel;
  public UISprite itemSprite;

  public GUILuckyMachineFinalPingpong machinePingPong;
  public GUILuckyMachineFinalPingpong pipePingPong;

  public float minDelay = 0.002f;
  public float maxDelay = 0.8f;
  public float firstDuration;
  public float secondDuration;
  public float thirdDuration;

  public InnerHeadLabelValue headLabelValue;

  /// <summary>
  /// Bounds for the head label's flashing interval: step one uses minDelay, step three uses
  /// maxDelay, and step two lerps between them along fadeCurve.
  /// </summary>
  [Serializable]
  public class InnerHeadLabelValue {
    public float minDelay = 0.25f;
    public float maxDelay = 0.8f;
  }

  public AnimationCurve fadeCurve;

  public AudioSource myAudio;

  public System.Collections.Generic.List<
    InnerRandomImageValue> randomImages;

  /// <summary>
  /// Maps one result type to its sprite names, and FindResultImage treats level 1 as index 0. Every
  /// name from every entry also goes into the cycling list built by InitAddImageCollection.
  /// </summary>
  [Serializable]
  public class InnerRandomImageValue {
    public SpinResult.ItemType type;
    public string[] level;
  }

  // Inner Info
  System.Collections.Generic.List<string> randomCollections;

  // Step One
  StepOn stepOn;

  // Spin Result
  SpinResult resultItem;
  string resultImage;
  Sprite resultSendingImage;

  /// <summary>
  /// countTime and duration are shared by all three phases and reset to zero at each phase change,
  /// so every phase samples fadeCurve from its start.
  /// </summary>
  float countTime;
  float duration;
  bool isPlay;
  /// <summary>
  /// isLooped is true only while no WaitForRandomCollection started by Update is pending. Update
  /// starts one and clears the flag, and the coroutine sets it back, so at most one such wait runs
  /// at a time.
  /// </summary>
  bool isLooped;
  /// <summary>
  /// Set once both the result and its sprite are ready; step one cannot hand over to step two
  /// before that.
  /// </summary>
  bool isCallBack;
  bool isHasError = false;
  string errorMessage = string.Empty;

  /// <summary>
  /// Seconds between Play and the moment the result became ready. Update uses it to skip the rest
  /// of step one when the response was slower than firstDuration.
  /// </summary>
  float countOfCallbackTime;
  int countOfRandom;

  /// <summary>
  /// Every per-spin field is reset before the request goes out, because the callback may fill them
  /// in any later frame and Update reads them every frame.
  /// </summary>
  public void Play() {
    InitAddImageCollection();

    stepOn = StepOn.One;
    countOfRandom = 0;

    isHasError = false;

    isCallBack = false;
    resultItem = null;
    resultImage = string.Empty;
    errorMessage = string.Empty;
    resultSendingImage = null;
    countOfCallbackTime = 0f;
    // Captured before the request so each branch of the callback can measure its latency as
    // Time.time minus this value.
    float startTimes = Time.time;

    audio.Play();
    // Seding Spin Data and Waiting for return result
    DynamicSingleton<DataManager>.Instance.Spin(delegate(string error, SpinResult daily) {
      // On error none of the result fields are set; Update sees isHasError in step one and aborts
      // the spin.
      isHasError = error != null;
      errorMessage = error;
      if(!isHasError) {
        switch(daily.Type) {
        case SpinResult.ItemType.CHIP:
          resultItem = daily;
          resultImage = FindResultImage(daily.Type, 1);
          resultSendingImage = Resources.Load<Sprite>(Keys.ChipTextureResource);
          countOfCallbackTime = Time.time - startTimes;
          isCallBack = true;
          break;
        case SpinResult.ItemType.ITEM:
          // For ITEM, PHANTOM_KEY, BATON, CHARACTER and GiftBox results the fields are set inside
          // the sprite provider's callback, so isCallBack waits for the sprite as well as the
          // server reply.
          System.Collections.Generic.List<ItemGroup> _itemQuery = new System.Collections.Generic.List<ItemGroup> { daily.item };
          SpriteProviderFactory.Instance.GetSpriteProvider(_itemQuery, delegate(SpriteProvider<ItemGroup> sp) {
            resultItem = daily;
            resultImage = FindResultImage(daily.Type, 1);
            resultSendingImage = sp.GetSprite(daily.item);
            countOfCallbackTime = Time.time - startTimes;
            isCallBack = true;
          });
          break;
        case SpinResult.ItemType.DIAMOND:
          resultItem = daily;
          resultImage = FindResultImage(daily.Type, 1);
          resultSendingImage = Resources.Load<Sprite>(Keys.DiamondTextureResource);
          countOfCallbackTime = Time.time - startTimes;
          isCallBack = true;
          break;
        case SpinResult.ItemType.PHANTOM_KEY:
          System.Collections.Generic.List<PhantomKey> _phantomQuery = new System.Collections.Generic.List<PhantomKey> { daily.phantomKey };
          SpriteProviderFactory.Instance.GetSpriteProvider(_phantomQuery, delegate(SpriteProvider<PhantomKey> sp) {
            resultItem = daily;
            resultImage = FindResultImage(daily.Type, 1);
            resultSendingImage = sp.GetSprite(daily.phantomKey);
            countOfCallbackTime = Time.time - startTimes;
            isCallBack = true;
          });
          break;
        case SpinResult.ItemType.COIN:
          resultItem = daily;
          resultImage = FindResultImage(daily.Type, 1);
          resultSendingImage = Resources.Load<Sprite>(Keys.CoinTextureResource);
          countOfCallbackTime = Time.time - startTimes;
          isCallBack = true;
          break;
        case SpinResult.ItemType.BATON:
          System.Collections.Generic.List<Baton> _batonQuery = new System.Collections.Generic.List<Baton> { daily.baton };
          SpriteProviderFactory.Instance.GetSpriteProvider(_batonQuery, delegate(SpriteProvider<Baton> _sp) {
            resultItem = daily;
            resultImage = FindResultImage(daily.Type, 1);
            resultSendingImage = _sp.GetSprite(daily.baton);
            countOfCallbackTime = Time.time - startTimes;
            isCallBack = true;
          });
          break;
        case SpinResult.ItemType.CHARACTER:
          System.Collections.Generic.List<Character> _charQuery = new System.Collections.Generic.List<Character> { daily.character };
          SpriteProviderFactory.Instance.GetSpriteProvider(_charQuery, delegate(SpriteProvider<Character> _sp) {
            resultItem = daily;
            resultImage = FindResultImage(daily.Type, 1);
            resultSendingImage = _sp.GetSprite(daily.character);
            countOfCallbackTime = Time.time - startTimes;
            isCallBack = true;
          });
          break;
        case SpinResult.ItemType.GiftBox:
          System.Collections.Generic.List<GiftBox> _giftbox = new System.Collections.Generic.List<GiftBox> { daily.giftBox };
          SpriteProviderFactory.Instance.GetSpriteProvider(_giftbox, delegate(GiftBoxSpriteProvider _sp) {
            resultItem = daily;
            // STAMINA uses level 1 and LEADERBOARD_STAMINA uses level 2; any other gift box type
            // leaves resultImage at the empty string Play set.
            if(daily.giftBox.Type == GiftBoxType.STAMINA)
              resultImage = FindResultImage(daily.Type, 1);
            if(daily.giftBox.Type == GiftBoxType.LEADERBOARD_STAMINA)
              resultImage = FindResultImage(daily.Type, 2);
            resultSendingImage = _sp.GetSprite(daily.giftBox);
            countOfCallbackTime = Time.time - startTimes;
            isCallBack = true;
          });
          break;
        default:
          throw new ArgumentOutOfRangeException();
        }
      }
    });

    countTime = 0f;
    duration = 0f;
    isPlay = true;
    isLooped = true;

    // Notify state on step one
    if (null != onStepNumber) {
      onStepNumber(1);
    }

    // Starts the head-label flashing chain with the step-one interval.
    ToggleHeadLabel();

    machinePingPong.Play();
    pipePingPong.Play();
  }

  public string ChipSpriteName {
    get {
      // Falls back to the literal CHIP when the CHIP entry has no level-1 name.
      string _chipName = FindResultImage(SpinResult.ItemType.CHIP, 1);
      if(string.IsNullOrEmpty(_chipName))
        _chipName = "CHIP";
      return _chipName;
    }
  }

  string FindResultImage(SpinResult.ItemType _type, int _level) {
    InnerRandomImageValue _reseult = randomImages.Find(x => x.type == _type);
    // Returns empty when the level exceeds the entry's array: with two names, level 2 gives
    // level[1] and level 3 gives an empty string.
    string _levelResult = _level > _reseult.level.Length ? string.Empty : _reseult.level[_level - 1];

    return _levelResult;
  }

  void InitAddImageCollection() {
    // Built once per component, so later Play calls reuse the first list even if randomImages
    // changes. For entries with names {a,b} and {c}, the list is a, b, c, cycled in that order.
    if (null != randomCollections) {
      return;
    }

    randomCollections = new System.Collections.Generic.List<string>();
    foreach (InnerRandomImageValue _r in randomImages) {
      foreach (string _l in _r.level) {
        randomCollections.Add(_l);
      }
    }
  }

  // Update is called once per frame
  void Update() {
    // Check Step One
    if (StepOn.One == stepOn && isPlay) {
      // Stops sprite cycling, the pipe tween and the sound, then shows the retry popup only after
      // the machine tween's stop callback runs. Setting isPlay to false halts all three phase
      // blocks.
      if(isHasError) {
        StopCoroutine("WaitForRandomCollection");
        pipePingPong.Stop(null);
        audio.Stop();
        machinePingPong.Stop(delegate {
          PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
          msg.HeaderLabel = errorMessage;
          msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
          // The choice is stored in onClosed, so onErrorSelected fires after the popup has closed
          // rather than at the moment of selection.
          msg.onSelected = delegate(bool ok) {
            if(ok) {
              msg.onClosed = delegate {
                if(onErrorSelected != null)
                  onErrorSelected(true);
              };
            } else {
              msg.onClosed = delegate {
                if(onErrorSelected != null)
                  onErrorSelected(false);
              };
            }
          };
        });
        isPlay = false;
      } else if(isCallBack && countOfCallbackTime >= firstDuration) {
        countTime = 0f;
        duration = 0f;

        // Copy ease color 
        machinePingPong.PlayOnStepTwo(secondDuration);
        pipePingPong.PlayOnStepTwo(secondDuration);

        stepOn = StepOn.Two;

        // Notify state on step two
        if(onStepNumber != null) {
          onStepNumber(2);
        }
      }

      // The rest of this block still runs in the frame that switched to step two, and the step-two
      // block below then runs in that same frame.
      countTime += Time.deltaTime;
      // With firstDuration 2 and countTime 1, the curve is read at 0.5.
      duration = fadeCurve.Evaluate(countTime / firstDuration);

      float _delay = Mathf.Lerp(minDelay, minDelay, duration);
      if(isLooped) {
        StartCoroutine(WaitForRandomCollection(_delay));
        isLooped = false;
      }

      // When the curve completes without a reply, the counters reset and step one repeats its
      // curve, so the machine keeps spinning until isCallBack is set.
      if(duration >= 1f) {
        countTime = 0f;
        duration = 0f;

        if(isCallBack) {
          // Copy ease color 
          machinePingPong.PlayOnStepTwo(secondDuration);
          pipePingPong.PlayOnStepTwo(secondDuration);

          stepOn = StepOn.Two;

          // Notify state on step two
          if(onStepNumber != null) {
            onStepNumber(2);
          }
        }
      }
    }

    // Check Step Two
    if (StepOn.Two == stepOn && isPlay) {
      countTime += Time.deltaTime;
      duration = fadeCurve.Evaluate(countTime / secondDuration);

      // The sprite-change interval grows from minDelay toward maxDelay as the curve rises. With a
      // linear curve at 0.5 it is 0.002 + 0.5 × 0.798 = 0.401 seconds, so the reel visibly slows.
      float _delay = Mathf.Lerp(minDelay, maxDelay, duration);
      // ToggleHeadLabel reads this on its next cycle, so the label flashing slows along with the
      // reel.
      headFadeDelay = Mathf.Lerp(headLabelValue.minDelay,
                                 headLabelValue.maxDelay, duration);
      if (isLooped) {
        StartCoroutine(WaitForRandomCollection(_delay));
        isLooped = false;
      }
      if (duration >= 1f) {
        countTime = 0f;
        duration = 0f;

        // Copy ease color
        machinePingPong.PlayOnStepThree();
        pipePingPong.PlayOnStepThree();

        stepOn = StepOn.Three;

        // Notify state on step three
        if (null != onStepNumber) {
          onStepNumber(3);
        }
      }
    }

    // Check Step Three
    if (StepOn.Three == stepOn && isPlay) {
      countTime += Time.deltaTime;
      duration = fadeCurve.Evaluate(countTime / thirdDuration);

      float _delay = Mathf.Lerp(maxDelay, maxDelay, duration);
      if (isLooped) {
        StartCoroutine(WaitForRandomCollection(_delay));
        isLooped = false;
      }

      // At the end of step three, isPlay false stops Update, and isLooped is restored so a later
      // Play can start cycling again.
      if (duration >= 1f) {
        countTime = 0f;
        duration = 0f;

        isPlay = false;
        isLooped = true;

        // Show Sprite Reuslt
        OnFinished();
      }
    }
  }

  System.Collections.IEnumerator WaitForRandomCollection(float _time) {
    yield return new WaitForSeconds(_time);

    // Wraps the index so the names repeat. Play resets countOfRandom to 0, so each spin starts
    // from the first name.
    if (countOfRandom >= randomCollections.Count) {
      countOfRandom = 0;
    }

    itemSprite.spriteName = randomCollections[countOfRandom];
    countOfRandom++;

    // Re-arms Update so it starts the next wait with the interval of the current phase.
    isLooped = true;
  }

  // Head title General
  bool isToggleLabel;
  float headFadeDelay;
  /// <summary>
  /// Schedules one flash toggle, and WaitForHeadFlashing calls back here. The loop ends when an
  /// error is seen (label left shown) or when OnFinished stops all coroutines.
  /// </summary>
  void ToggleHeadLabel() {
    // Check have errors from server
    if (isHasError) {
      headLabel.enabled = true;
      isToggleLabel = false;
      return;
    }
    else if (StepOn.One == stepOn) {
      headFadeDelay = headLabelValue.minDelay;
    }
    // In step two neither branch runs, so the interval last written by Update is used.
    if (StepOn.Three == stepOn) {
      headFadeDelay = headLabelValue.maxDelay;
    }

    StartCoroutine(WaitForHeadFlashing(headFadeDelay));
  }

  System.Collections.IEnumerator WaitForHeadFlashing(float _time) {
    yield return new WaitForSeconds(_time);
    // Alternates between shown and hidden. isToggleLabel defaults to false, so on a fresh
    // component the first toggle hides the label.
    headLabel.enabled = isToggleLabel;
    isToggleLabel = !isToggleLabel;
    ToggleHeadLabel();
  }

  public void ResetToBegin() {

  }

  void OnFinished() {
    // Stopping every coroutine ends both the sprite cycling and the head-label flashing before the
    // final sprite and label state are written.
    StopAllCoroutines();

    headLabel.enabled = true;
    itemSprite.spriteName = resultImage;
    audio.Stop();

    pipePingPong.Stop(null);
    // The chip counter update and the result popup both wait for the machine tween's stop
    // callback.
    machinePingPong.Stop(delegate {
      // Update Staus Bar values
      Debug.Log("Chips Remain :" + Player.Instance.Chips);
      Singleton<GUIServiceBackgroundManager>.Instance
                                            .HeadTitleBar.UpdateChipsRemaining();
      GUIMsgTradePopupPanel _msg = Singleton<GUIServiceBackgroundManager>.Instance.CreateMsgTradePopupPanel();
      // OK fades the popup out and runs OnDialogItemFinish once it has closed. The other choice
      // registers the same close handler without calling FadeOut here.
      _msg.onSelected = delegate(bool _ok, GUIDialogButtonType _type) {
        if(_ok) {
          _msg.onCloseFinished = delegate {
            OnDialogItemFinish(resultItem.Type);
          };
          _msg.FadeOut();
        } else {
          _msg.onCloseFinished = delegate { OnDialogItemFinish(resultItem.Type); };
        }
      };
      _msg.FadeIn(resultItem, resultSendingImage);
      Debug.Log("Spin Result Type : " + resultItem.Type.ToString());
    });
  }

  /// <summary>
  /// Final step of a successful spin: refreshes the status bar, plays the coin or diamond sound for
  /// those result types, then raises onFinished.
  /// </summary>
  void OnDialogItemFinish(SpinResult.ItemType _type) {
    Singleton<GUIServiceBackgroundManager>.Instance.PlayerStatusBar.UpdateValue();
    if(_type == SpinResult.ItemType.COIN)
      Singleton<GUIMainSound>.Instance.OzCoinPlaySound(true);
    if(_type == SpinResult.ItemType.DIAMOND)
      Singleton<GUIMainSound>.Instance.MelodianStonePlaySound(true);
    // Notify finished step one
    if(onFinished != null)
      onFinished();
  }
}
