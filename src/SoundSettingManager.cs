/*
 * A pop-up settings panel for music volume, effects volume and a shader on/off toggle. The values
 * are stored in PlayerPrefs through static properties that other code can read without an
 * instance. CreateSoundSettingManager instantiates the prefab under a parent and sets the backdrop
 * and in-game flags that Start reads later. Start scales the panel in, and when that tween
 * finishes it loads the stored values into the sliders and arms the OK button. OK or FadeOut
 * scales the panel out and then destroys it. Guard flags swallow the first change callback of each
 * control, so setting initial values neither saves nor raises events.
 */
using UnityEngine;
using System;
using Ixrovel.SymphonicPuzzle;

/// <summary>
/// Serializable inspector pair of a name and a config resource path.
/// </summary>
[Serializable]
public class SceneConfigMapping {
    public string name;
    public string configResource;
}

public class SoundSettingManager : MonoBehaviour {

    //audio clip
    public AudioClip buttonSound;

    //UI
    public UIToggle toggleButton;
    public UISlider musicSlider, sfxSlider;
    public GameObject purpleLightMusic, purpleLightSFX;
    public GameObject thumbMusic, thumbSFX;
    public GUIScaleValue scaleVal;
    public TweenScale tweenScale;
    public GUIOnMouse2dArea btnOk;
    public ScreenBackdrop backdrop;

    //value key
    public const string SETTINGMANAGER_PATH = "SoundSetting/SoundSettingManager";
    /// <summary>
    /// PlayerPrefs keys: renaming one loses any value saved under the old key.
    /// </summary>
    public const string MUSIC_VOLUME_KEY = "MUSIC_VOLUME_KEY";
    public const string SFX_VOLUME_KEY = "SFX_VOLUME_KEY";
    public const string SHADER_STATUS = "SHADER_STATUS";

    //option
    private GUIPingpongScale okPingpong;
    /// <summary>
    /// Optional external hooks. OnStartFinished runs after the scale-in tween, and OnCloseFinished
    /// runs at the end of scale-out, just before the panel destroys itself.
    /// </summary>
    public Action OnCloseFinished;
    public Action OnStartFinished;

    /// <summary>
    /// Internal follow-ups run by the tween finish handlers: the start one fills in the controls,
    /// and the close one destroys the panel.
    /// </summary>
    private Action InClassDelegateOnCloseFinished;
    private Action InClassDelegateOnStartFinshed;
    /// <summary>
    /// Each flag is cleared by its control's next change callback, and a callback that finds the
    /// flag set is treated as initialization and ignored.
    /// </summary>
    private bool isInitMusic=false, isInitSFX=false;
    private bool isInit = false;
    /// <summary>
    /// Both flags are set by CreateSoundSettingManager before Start runs. Only in game does the
    /// toggle also queue a shader event.
    /// </summary>
    private bool isInGame=false;
    private bool useBackdrop=false;
    #region valueForKey
    public static float MusicVolume
    {
        get
        {
            // Defaults to full volume, 1.0, when nothing has been saved.
            return PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 1.0f);
        }
        set
        {
            PlayerPrefs.SetFloat(MUSIC_VOLUME_KEY, value);
        }
    }

    public static float SFXVolume
    {
        get
        {
            return PlayerPrefs.GetFloat(SFX_VOLUME_KEY, 1.0f);
        }
        set
        {
            PlayerPrefs.SetFloat(SFX_VOLUME_KEY, value);
        }
    }

    public static int ShaderStatus
    {
        get
        {
            // 1 means on and 0 means off; the default is 1.
            return PlayerPrefs.GetInt(SHADER_STATUS, 1);
        }

        set
        {
            PlayerPrefs.SetInt(SHADER_STATUS, value);
        }
    }
    #endregion
    
    public static GameObject CreateSoundSettingManager(GameObject root,string layer,bool useBackdrop,bool isIngame) {
        // The prefab is loaded from the Resources path in SETTINGMANAGER_PATH. Start runs only
        // after this method returns, so the flags set below are already in place when Start reads
        // them.
        GameObject settingInstance = Instantiate(Resources.Load<GameObject>(SETTINGMANAGER_PATH)) as GameObject;
        SoundSettingManager settings = settingInstance.GetComponent<SoundSettingManager>();
        settings.useBackdrop = useBackdrop;
        settings.isInGame = isIngame;

        // NGUITools.SetLayer applies the layer to the whole instance hierarchy, not just the root.
        NGUITools.SetLayer(settingInstance, LayerMask.NameToLayer(layer));

        Transform trans = settingInstance.transform;
        trans.parent = root.transform;
        trans.localScale = Vector3.one;
        // In game the panel sits lower, at y -150, than at the menu position of y 9.
        if (isIngame) {
            trans.localPosition = new Vector3(1, -150, 0);
        }
        else {
            trans.localPosition = new Vector3(1, 9, 0);
        }

        return settingInstance;
    }

    public void FadeOut() {
        // Clicks are blocked first, so OK cannot start a second close while this scale-out runs.
        btnOk.AllowClick(false);
        // The scale-out finish handler runs this after OnCloseFinished, which destroys the panel.
        InClassDelegateOnCloseFinished = delegate() {
            Destroy(this.gameObject);
            return;
        };
        PlayScaleOnTween(false);
    }

    // Use this for initialization
    void Start() {
        // The guards are armed before any control value is assigned, so the callbacks caused by
        // those assignments are ignored.
        isInitMusic = true;
        isInitSFX = true;
        if (useBackdrop){
            backdrop.FadeIn(0.3f);
        }
        // Lights and thumbs stay hidden until scale-in finishes and the stored values have been
        // applied.
        purpleLightMusic.SetActive(false);
        purpleLightSFX.SetActive(false);
        thumbMusic.SetActive(false);
        thumbSFX.SetActive(false);
        isInit = true;
        // Shows the stored shader state: 1 turns the toggle on and any other value turns it off.
        if (ShaderStatus == 1){
            toggleButton.value = true;
        }
        else {
            toggleButton.value = false;
        }
               
        InClassDelegateOnStartFinshed = delegate()
        {
            SetValueOnOkButton();
            musicSlider.value = MusicVolume;
            // When the stored volume is exactly 1, the thumb is placed directly at local position
            // (213, 10, 0).
            if (musicSlider.value == 1) {
                musicSlider.thumb.transform.localPosition = new Vector3(213, 10, 0);
            }
            purpleLightMusic.SetActive(true);
            thumbMusic.SetActive(true);
            sfxSlider.value = SFXVolume;
            if (sfxSlider.value == 1) {
                sfxSlider.thumb.transform.localPosition = new Vector3(213,10,0);
            }
            purpleLightSFX.SetActive(true);
            thumbSFX.SetActive(true);
            // The panel's own AudioSource plays button sounds at the effects volume.
            audio.volume = SFXVolume;
            return;
        };
        // Scale-in starts here, and the delegate above runs only when it finishes.
        PlayScaleOnTween(true);
    }

    #region  keyAnimation
    /// <summary>
    /// Forces the toggle off, saves 0 and disables the toggle component. UnLock below reverses all
    /// three, saving 1.
    /// </summary>
    public void LockTogglePhantomKeyAnimation() {
        toggleButton.value = false;
        SoundSettingManager.ShaderStatus = 0;
        toggleButton.enabled = false;
    }
    public void UnLockTogglePhantomKeyAnimation() {
        toggleButton.value = true;
        ShaderStatus = 1;
        toggleButton.enabled = true;
    }
    #endregion

    #region ToggleSoundMethod
    public void OnToggleValueChange() {
        // While isInit is set, the call is taken as Start's initial assignment and only clears the
        // flag. A real change saves 1 for on and 0 for off.
        if (!isInit) {
            audio.PlayOneShot(buttonSound);
            if (toggleButton.value) {
                SoundSettingManager.ShaderStatus = 1;
            }
            else {
                SoundSettingManager.ShaderStatus = 0;
            }

            // The change is broadcast only in game, with the new 0 or 1 as event data.
            if (isInGame) {
                EventManager.instance.QueueEvent(new BaseEvent(Events.Shader_Status_Change, SoundSettingManager.ShaderStatus));
            }

        } isInit = false;
    }
    #endregion
    #region ButtonMethod
    public void OnMusicThumbPressed() {
        audio.PlayOneShot(buttonSound);
    }
    public void OnSFXThumbPressed() {
        audio.PlayOneShot(buttonSound);
    }
    public void OnMusicThumbRelease() {
        audio.PlayOneShot(buttonSound);
    }
    public void onSFXThumbRelease() {
        audio.PlayOneShot(buttonSound);
    }
    #endregion

    #region changeMethod
    public void OnMusicValueChange() {
        // The first call after Start only clears the guard. Later calls save the slider value and
        // queue an event carrying it.
        if (!isInitMusic) {
            SoundSettingManager.MusicVolume = musicSlider.value;
            EventManager.instance.QueueEvent(new BaseEvent(Events.Music_Volume_Change, SoundSettingManager.MusicVolume));
        }
        isInitMusic = false;
    }
    public void OnSFXValueChange() {
        if (!isInitSFX) {
            SoundSettingManager.SFXVolume = sfxSlider.value;
            // The effects volume also applies immediately to this panel's own button sounds.
            audio.volume = SoundSettingManager.SFXVolume;
            EventManager.instance.QueueEvent(new BaseEvent(Events.SFX_Volume_Change, SoundSettingManager.SFXVolume));
        }
        isInitSFX = false;
    }
    #endregion

    //Scale animation
    #region privateMethod
    private void PlayScaleOnTween(bool _isFadeIn) {
        // Fade-in runs from start to end with the in timings, and fade-out swaps from and to with
        // the out timings. ResetToBeginning restarts the tween. SetOnFinished replaces any earlier
        // finish handler, so each run calls only its own follow-ups.
        if (_isFadeIn) {
            tweenScale.duration = scaleVal.durationIn;
            tweenScale.delay = scaleVal.delayIn;
            tweenScale.animationCurve = scaleVal.curveIn;
            tweenScale.from = scaleVal.start;
            tweenScale.to = scaleVal.end;
            tweenScale.enabled = true;
            tweenScale.ResetToBeginning();
            tweenScale.SetOnFinished(new EventDelegate.Callback(delegate()
            {
                // The internal fill-in runs before the external hook, so listeners see the stored
                // values already applied.
                if (InClassDelegateOnStartFinshed != null) {
                    InClassDelegateOnStartFinshed();
                }
                if (OnStartFinished != null)
                {
                    OnStartFinished();
                }
            }));

        }
        else {
            tweenScale.duration = scaleVal.durationOut;
            tweenScale.delay = scaleVal.delayOut;
            tweenScale.animationCurve = scaleVal.curveOut;
            tweenScale.from = scaleVal.end;
            tweenScale.to = scaleVal.start;
            tweenScale.enabled = true;
            tweenScale.ResetToBeginning();
            tweenScale.SetOnFinished(new EventDelegate.Callback(delegate() {
                // External listeners run first, before the internal delegate destroys the panel.
                if (OnCloseFinished != null) {
                    OnCloseFinished();
                }
                if (InClassDelegateOnCloseFinished != null) {
                    InClassDelegateOnCloseFinished();
                }
            }));
        }
    }

    /// <summary>
    /// Wires the OK button's feedback: gray while held inside, white when released or pressed
    /// outside. Releasing inside closes the panel.
    /// </summary>
    private void SetValueOnOkButton() {
        btnOk.AllowClick(true);
        UISprite btnSprite = btnOk.GetComponent<UISprite>();
        // The ping-pong component is looked up once and cached for OnOKButtonClick.
        if (okPingpong == null) { okPingpong = btnOk.GetComponent<GUIPingpongScale>(); }
        btnOk.onMouseDownInArea = delegate()
        {
            btnSprite.color = Color.gray;
        };
        btnOk.onMouseDownOutSideArea = delegate()
        {
            btnSprite.color = Color.white;
        };
        btnOk.onMouseUp = delegate()
        {
            btnSprite.color = Color.white;
        };
        btnOk.onMouseUpInArea = delegate()
        {
            OnOKButtonClick();
        };
    }
    private void OnOKButtonClick() {

        // Clicks are disabled first, so repeated taps during the ping-pong and scale-out cannot
        // start another close.
        btnOk.AllowClick(false);
        audio.PlayOneShot(buttonSound);

        if (useBackdrop) {
            backdrop.FadeOut(0.3f);
        }

        // The button's ping-pong plays first. Only when it finishes does scale-out start, which
        // ends in Destroy.
        okPingpong.Begin();

        okPingpong.onFinished = delegate()
        {
            InClassDelegateOnCloseFinished = delegate() {
                Destroy(this.gameObject);
            };         
            PlayScaleOnTween(false);
           
        };
    }
    #endregion
}
