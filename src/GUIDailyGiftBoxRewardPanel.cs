/*
 * Shows a single gift box reward (title, name, a localized quantity and an image) in a panel that
 * scales and fades in and closes when the OK button is clicked. FadeIn stores the gift box and
 * optional image, can attach a ScaleTransform and toggles a backdrop, then SetValueOnStart fills
 * the labels. When no image is passed in, the sprite is fetched asynchronously from a provider and
 * the fade starts only in its callback; otherwise it starts at once. Both paths raise
 * onInitialized and then, after 0.135 seconds, play the in-tweens. Closing runs the OK button
 * tween, the out-tweens, and then destruction with the close callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIDailyGiftBoxRewardPanel : GUIBaseFadePanel
{
  public TweenScale mainScaler;
  public TweenAlpha mainAlpher;
  public GUIScaleValue mainScaleVal;
  public GUIAlphaValue mainAlphaVal;

  public GUIOnMouse2dArea btnOk;
  TweenScale btnOkScaler;

  public UILabel titleNameLabel;
  public UILabel nameLabel;
  public UILabel quantityLabel;
  public UI2DSprite profileImage2dSprite;
  public UITexture backdrop;
  /// <summary>
  /// Set when FadeIn receives an image, and it decides whether SetValueOnStart asks a sprite
  /// provider. It is never reset, so a later FadeIn without an image still skips the lookup.
  /// </summary>
  bool haveProfileImage = false;
  GiftBox giftbox;
  
  /// <summary>
  /// Raised once the content is filled, before the 0.135-second wait. On the provider path it fires
  /// only after the sprite arrives.
  /// </summary>
  public System.Action onInitialized;
  
  /// <summary>
  /// SetValueOnStart reads giftbox, so the gift box must be stored here before it runs. A null
  /// image leaves the current sprite in place and triggers a provider lookup.
  /// </summary>
  public void FadeIn(GiftBox _giftbox, Sprite _image, bool _scaleTransform = false, bool _backDrop = false)
  {
    giftbox = _giftbox;
    if (_image != null)
    {
      profileImage2dSprite.sprite2D = _image;
      haveProfileImage = true;
    }
    
    if (_scaleTransform)
      gameObject.AddComponent<ScaleTransform>();
    
    backdrop.gameObject.SetActive(_backDrop);
    SetValueOnStart();
  }
  
  public void FadeOut()
  {
    AllowClick(false);
    PlayOnTween(false);
  }
  
  protected override string FadeIn(string _msg)
  {
    PlayOnTween(true);
    return _msg;
  }
  
  protected override void OnHeadDiscButtonClick()
  {
    return;
  }
  
  protected override void OnMainmapButtonClick()
  {
    return;
  }
  
  public override void AllowClick(bool _isAllow)
  {
    if (this == null)
      return;
    
    // Unlike the event panel, a missing OK button is tolerated here.
    if (btnOk != null)
      btnOk.AllowClick(_isAllow);
  }
  
  protected override void SetValueOnStart()
  {
    // The base header fields are cleared and no background manager is used. Only the sound
    // singleton is taken, which OnOKButtonClick needs.
    myManager = null;
    headTitle = null;
    btnHeadDisc = null;
    btnMainmap = null;
    mySound = GUIMainSound.Instance;
    
    mainAlpher.gameObject.GetComponent<UIRect>().alpha = 0f;
    transform.gameObject.SetActive(true);
    
    SetOkButton();

    titleNameLabel.text = giftbox.Title;
    nameLabel.text = giftbox.Name;
    quantityLabel.text = getQuantityText(giftbox);
    // A provider is requested for a one-element list. Its callback sets the sprite, raises
    // onInitialized and starts the delayed fade, so the panel stays transparent until the sprite
    // is ready.
    if (!haveProfileImage)
    {
      List<GiftBox> giftboxes;
      giftboxes = new List<GiftBox>() { giftbox };
      SpriteProviderFactory.Instance.GetSpriteProvider(giftboxes, (GiftBoxSpriteProvider _prov) => {
        profileImage2dSprite.sprite2D = _prov.GetSprite(giftbox);
        if (onInitialized != null)
          onInitialized();
        
        StartCoroutine(WaitForDataStreaming(0.135f));
      });
    }
    else
    {
      if (onInitialized != null)
        onInitialized();
      StartCoroutine(WaitForDataStreaming(0.135f));
    }
  }
  
  protected override System.Collections.IEnumerator WaitForDataStreaming(float _time)
  {
    yield return new WaitForSeconds(_time);
    FadeIn("edit...17/08/58");
  }
  
  /// <summary>
  /// Same press tinting as the event panel, but with no scroll guard.
  /// </summary>
  void SetOkButton()
  {
    UIWidget btnOkWidget = btnOk.GetComponent<UIWidget>();
    
    btnOk.onMouseDownInArea = () => {
      btnOkWidget.color = Color.gray;
    };
    
    btnOk.onMouseDownOutSideArea = () => {
      btnOkWidget.color = Color.white;
    };
    
    btnOk.onMouseUp = () => {
      btnOkWidget.color = Color.white;
    };
    
    btnOk.onMouseUpInArea = () => {
      OnOKButtonClick();
    };
  }

  /// <summary>
  /// Picks a localized template by gift type and puts the amount, formatted with thousands
  /// separators, into {unit}. For example, 12500 coins becomes "12,500" in the coin template. Any
  /// other type shows 1 in the piece template.
  /// </summary>
  string getQuantityText(GiftBox _giftbox)
  {
    
    switch (_giftbox.Type)
    {
    case GiftBoxType.ITEM:
      ItemGiftBox item_giftbox = _giftbox as ItemGiftBox;
      return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", item_giftbox.Number.ToString("#,0"));
    case GiftBoxType.COINS:
      CoinGiftBox coin_giftbox = _giftbox as CoinGiftBox;
      return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_oz).Replace("{unit}", coin_giftbox.Number.ToString("#,0"));
    case GiftBoxType.CHIPS:
      ChipGiftBox chip_giftbox = _giftbox as ChipGiftBox;
      return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_chip).Replace("{unit}", chip_giftbox.Number.ToString("#,0"));
    case GiftBoxType.DIAMONDS:
      DiamondGiftBox diamond_giftbox = _giftbox as DiamondGiftBox;
      return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms).Replace("{unit}", diamond_giftbox.Number.ToString("#,0"));
    default:
      return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", "1");
    }
  }
  
  protected override void PlayOnTween(bool _isFadeIn)
  {
    if (_isFadeIn)
    {
      PlayMainScaleOnTween(true, OnStartFinished);
      PlayMainAlphaOnTween(true);
    }
    else
    {
      PlayMainScaleOnTween(false, OnCloseFinished);
      PlayMainAlphaOnTween(false);
    }
  }
  
  /// <summary>
  /// Clears old finish handlers, then plays start to one for fade-in or one to end for fade-out
  /// using the GUIScaleValue timings.
  /// </summary>
  void PlayMainScaleOnTween(bool _isFadeIn, System.Action _callback = null)
  {
    if (mainScaler.onFinished.Count > 0)
      mainScaler.onFinished.Clear();
    
    EventDelegate.Callback onFinished = () => {
      if (_callback != null)
        _callback();
    };
    
    if (_isFadeIn)
    {
      mainScaler.enabled = true;
      mainScaler.duration = mainScaleVal.durationIn;
      mainScaler.delay = mainScaleVal.delayIn;
      mainScaler.animationCurve = mainScaleVal.curveIn;
      mainScaler.from = mainScaleVal.start;
      mainScaler.to = Vector3.one;
      mainScaler.ResetToBeginning();
    }
    else
    {
      mainScaler.enabled = true;
      mainScaler.duration = mainScaleVal.durationOut;
      mainScaler.delay = mainScaleVal.delayOut;
      mainScaler.animationCurve = mainScaleVal.curveOut;
      mainScaler.from = Vector3.one;
      mainScaler.to = mainScaleVal.end;
      mainScaler.ResetToBeginning();
    }
    mainScaler.AddOnFinished(onFinished);
  }
  
  /// <summary>
  /// Configures mainAlpher from start to 1 or from 1 to end with the GUIAlphaValue timings, then
  /// restarts it.
  /// </summary>
  void PlayMainAlphaOnTween(bool _isFadeIn, System.Action _callback = null)
  {
    if (mainAlpher.onFinished.Count > 0)
      mainAlpher.onFinished.Clear();
    
    EventDelegate.Callback onFinished = () => {
      if (_callback != null)
        _callback();
    };
    
    if (_isFadeIn)
    {
      mainAlpher.enabled = true;
      mainAlpher.duration = mainAlphaVal.durationIn;
      mainAlpher.delay = mainAlphaVal.delayIn;
      mainAlpher.animationCurve = mainAlphaVal.curveIn;
      mainAlpher.from = mainAlphaVal.start;
      mainAlpher.to = 1f;
      mainAlpher.ResetToBeginning();
    }
    else
    {
      mainAlpher.enabled = true;
      mainAlpher.duration = mainAlphaVal.durationOut;
      mainAlpher.delay = mainAlphaVal.delayOut;
      mainAlpher.animationCurve = mainAlphaVal.curveOut;
      mainAlpher.from = 1f;
      mainAlpher.to = mainAlphaVal.end;
      mainAlpher.ResetToBeginning();
    }
    mainScaler.AddOnFinished(onFinished);
  }
  
  protected override void OnStartFinished()
  {    
    StartCoroutine(FFPS_Finished());
  }
  
  /// <summary>
  /// There is no scroll bar here. After the end of the frame, clicks are enabled and
  /// onStartFinished is raised.
  /// </summary>
  protected override System.Collections.IEnumerator FFPS_Finished()
  {
    yield return new WaitForEndOfFrame();
    
    AllowClick(true);
    
    if (onStartFinished != null)
      onStartFinished();
  }
  
  /// <summary>
  /// Inside-close listeners run before Destroy and onCloseFinished after. Destroy takes effect at
  /// the end of the frame, so both run in this call.
  /// </summary>
  protected override void OnCloseFinished()
  {
    if (onInsideCloseFinished != null)
      onInsideCloseFinished();
    
    Destroy(gameObject);
    
    if (onCloseFinished != null)
      onCloseFinished();
  }
  
  void OnOKButtonClick()
  {
    // Clicks are blocked before the sound and button tween, and the fade-out starts when the
    // button tween ends.
    AllowClick(false);
    mySound.OkPlaySound(true);
    PlayOKButtonScaleOnTween(() => FadeOut());
  }
  
  void PlayOKButtonScaleOnTween(System.Action _callback = null)
  {
    // The button's TweenScale is cached after the first lookup and restarted with its own
    // settings.
    if (btnOkScaler == null)
      btnOkScaler = btnOk.GetComponent<TweenScale>();
    
    if (btnOkScaler.onFinished.Count > 0)
      btnOkScaler.onFinished.Clear();
    
    EventDelegate.Callback onFinished = () => {
      if (_callback != null)
        _callback();
    };
    
    btnOkScaler.enabled = true;
    btnOkScaler.ResetToBeginning();
    btnOkScaler.AddOnFinished(onFinished);
  }
}
