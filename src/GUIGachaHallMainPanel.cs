/*
 * Runs a reveal sequence. A FadeIn overload records a character, baton or phantom key, or a list
 * of characters or batons. SetValueOnStart then picks the current item, spawns its hall (a walk
 * hall chosen by class for characters, a baton panel for batons and phantom keys), loads the large
 * image and builds the full card. About 0.135 s later the hall plays; its finish opens the full
 * card, whose fade-out calls FadeOut. FadeOut covers the screen, destroys the spawned panels, and
 * either rebuilds for the next list item or uncovers and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIGachaHallMainPanel : MonoBehaviour
{
    #region Static Variables

    /// <summary>
    /// Bounds for class numbers from the FadeIn overloads and list items; clamping turns 0 into 1
    /// and 7 into 4.
    /// </summary>
    public const int MIN_DOOR = 1;
    public const int MAX_DOOR = 4;

    private static GUIGachaHallMainPanel instance = null;

    #region System Parameters

    private BatonBoxModel mBox;

    private AudioSource mBgSound;
    private GUIGachaHallWalkPanel gachaHallWalkPanel;
    private GUIGachaBatonMainPanel gachaBatonHallPanel;
    private GUIFullcardFlashMainPanel fullcard;

    /// <summary>
    /// Class 1 to 4; for characters it picks the walk hall prefab and music, and for batons it is
    /// set from the box.
    /// </summary>
    private int mClass = 1;
    private Character mCharacter;
    private Baton mBaton;
    private PhantomKey mPhantomkey;

    /// <summary>
    /// Queued Characters or Batons for the list overloads; mDataListCount is the index of the next
    /// item to show, and VerifyDataList advances it after each read.
    /// </summary>
    private readonly List<object> mDataList = new List<object>();
    /// <summary>
    /// Box models matched to the baton queue by index, so it needs an entry for each baton position
    /// reached.
    /// </summary>
    private List<BatonBoxModel> mBoxList;
    private int mDataListCount = 0;

    #endregion

    #region Inherited Variables

    public TweenAlpha blackCloseAlpher;
    public TweenVolume volumer;

    public GUIAlphaValue blackCloseAlphaVal;
    public GUIAlphaValue volumeVal;

    #region Card Variable

    public Transform card2dUIRoot;

    #endregion

    #region Prefaps

    public List<GameObject> walkHallPrefabs;

    public List<AudioClip> hallBgSounds;
    public List<AudioClip> batonBgSounds;

    public GameObject gachaBatonPrefab;

    public GameObject fullcardFlashPrefab;

    #endregion

    #endregion

    #region Public Getter Setter

    public GUIGachaHallWalkPanel GachaHallWalkPanel
    {
        get { return gachaHallWalkPanel; }
    }

    /// <summary>
    /// Finds the panel in the scene on first use and caches it. A destroyed cached panel compares
    /// equal to null under Unity's overload, so the next access searches again; the result is null
    /// if no panel exists.
    /// </summary>
    public static GUIGachaHallMainPanel Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (GUIGachaHallMainPanel)FindObjectOfType(typeof(GUIGachaHallMainPanel));
            }
            return instance;
        }
    }

    #endregion

    #region Delegates

    public Action onInitialized;
    public Action onStartFinished;
    public Action onCloseFinished;
    public Action onOpenCardFinished;
    private static Action coi;

    #endregion

    #endregion

    #region Inherited Methods

    [Obsolete]
    public void FadeIn(Character _character, int _class)
    {
        mCharacter = _character;
        mClass = Mathf.Clamp(_class, MIN_DOOR, MAX_DOOR);
        SetValueOnStart();
    }

        /// <summary>
        /// Maps Street, Pro, WorldClass and Legendary to classes 1 to 4; any other value throws
        /// before anything is built.
        /// </summary>
        public void FadeIn(Character _character, CharacterClass _class)
        {
            mCharacter = _character;
            var mClassCharacter = 1;
            switch (_class)
            {
                case CharacterClass.Street:
                    mClassCharacter = 1;
                    break;
                case CharacterClass.Pro:
                    mClassCharacter = 2;
                    break;
                case CharacterClass.WorldClass:
                    mClassCharacter = 3;
                    break;
                case CharacterClass.Legendary:
                    mClassCharacter = 4;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            mClass = Mathf.Clamp(mClassCharacter, MIN_DOOR, MAX_DOOR);
            SetValueOnStart();
        }

    /// <summary>
    /// Leaves mClass unchanged here; CreateHallPanel derives it from the box.
    /// </summary>
    public void FadeIn(Baton _baton, BatonBoxModel _box)
    {
        mBaton = _baton;
        mBox = _box;
        SetValueOnStart();
    }

    public void FadeIn(PhantomKey _phantomkey, int _class)
    {
        mPhantomkey = _phantomkey;
        mClass = Mathf.Clamp(_class, MIN_DOOR, MAX_DOOR);
        SetValueOnStart();
    }

    /// <summary>
    /// Appends to the queue without clearing it and restarts at index 0, so the first
    /// SetValueOnStart shows the first character.
    /// </summary>
    public void FadeIn(List<Character> _characters)
    {
        foreach (var _character in _characters)
        {
            mDataList.Add(_character);
        }

        mDataListCount = 0;
        SetValueOnStart();
    }

    /// <summary>
    /// Batons go into the same queue, while the boxes are kept as a separate list indexed in step
    /// with it.
    /// </summary>
    public void FadeIn(List<Baton> _batons, List<BatonBoxModel> _boxs)
    {
        foreach (var mBaton in _batons)
        {
            mDataList.Add(mBaton);
        }

        mBoxList = _boxs;

        mDataListCount = 0;
        SetValueOnStart();
    }

    /// <summary>
    /// Fades the music out and, separately, fades the black cover in; only the cover's completion
    /// drives what happens next.
    /// </summary>
    public void FadeOut()
    {
        PlaySoundVolumeOnTween(false,
            () =>
           {
           });

       PlayBlackCloseAlphaOnTween(true, () =>
       {
           if (fullcard != null)
           {
               Destroy(fullcard.gameObject);
           }
           if (gachaHallWalkPanel != null)
           {
               Destroy(gachaHallWalkPanel.gameObject);
           }
           if (gachaBatonHallPanel != null)
           {
               Destroy(gachaBatonHallPanel.gameObject);
           }

           // Moves on while items remain. With two queued items the index is 1 after the first, so
           // the second is built; after the second the index is 2 and the cover fades out.
           // Single-item FadeIn calls leave the queue empty and go straight to closing.
           if (mDataList.Count > 0 && mDataListCount < mDataList.Count)
           {
               SetValueOnStart();
           }
           else
           {
               PlayBlackCloseAlphaOnTween(false, OnCloseFinished);
           }
       }
       );
    }

    #endregion

    #region Private Inherited Methods

    private void SetValueOnStart()
    {
        // Clears the black cover at once, including the full alpha that FadeOut leaves when moving
        // on to the next queued item.
        blackCloseAlpher.gameObject.GetComponent<UIRect>().alpha = 0f;

        // The current item must be resolved first, because CreateHallPanel and LoadLargeImage read
        // mCharacter, mBaton, mClass and mBox.
        VerifyDataList();
        CreateHallPanel();

        LoadLargeImage(img =>
        {
            FullCardInitailized(img);
            // The object is activated before StartCoroutine, since Unity cannot start a coroutine
            // on an inactive GameObject.
            transform.gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
            OnInitialzed();
        });
    }

    /// <summary>
    /// Does nothing without a queue. Otherwise it reads the item at the current index, sets either
    /// the character with its mapped class or the baton with the box at the same index, and
    /// advances the index.
    /// </summary>
    private void VerifyDataList()
    {
        if (mDataList.Count > 0)
        {
            var model = mDataList[mDataListCount];

            var mClass_ = 1;
            if (model is Character)
            {
                mCharacter = (Character)model;
                switch (mCharacter.Class)
                {
                    case CharacterClass.Street:
                        mClass_ = 1;
                        break;
                    case CharacterClass.Pro:
                        mClass_ = 2;
                        break;
                    case CharacterClass.WorldClass:
                        mClass_ = 3;
                        break;
                    case CharacterClass.Legendary:
                        mClass_ = 4;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                mClass = Mathf.Clamp(mClass_, MIN_DOOR, MAX_DOOR);
            }

            if (model is Baton)
            {
                mBaton = (Baton)model;

                mBox = mBoxList[mDataListCount];
            }

            mDataListCount++;
        }
    }

    private void FullCardInitailized(Texture2D _image)
    {
        fullcard = FunctionBeta.CreatePrefab<GUIFullcardFlashMainPanel>(fullcardFlashPrefab, card2dUIRoot.transform);
        // Puts the card on the root's layer so the camera rendering that root draws it.
        NGUITools.SetLayer(fullcard.gameObject, card2dUIRoot.gameObject.layer);
        if (mCharacter != null)
        {
            fullcard.InitSet(mCharacter, _image);
        }
        if (mBaton != null)
        {
            fullcard.InitSet(mBaton, _image);
        }
        if (mPhantomkey != null)
        {
            fullcard.InitSet(mPhantomkey, _image);
        }
    }

    /// <summary>
    /// Waits the given seconds, then calls the private string FadeIn, which opens the hall; its
    /// returned text is discarded.
    /// </summary>
    private IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit..10/08/58");
    }

    private void OnInitialzed()
    {
        if (onInitialized != null)
        {
            onInitialized();
        }
    }

    private void CreateHallPanel()
    {
        #region GUIWalkGacha

        if (mCharacter != null)
        {
            GameObject mHallObject = null;
            foreach (var walkHallPrefab in walkHallPrefabs)
            {
                var mHall = walkHallPrefab.GetComponent<GUIGachaHallWalkPanel>();
                // Walk halls are matched by having one more door than the class; for example,
                // class 3 needs doorCount 4. With no match, mHallObject stays null.
                if (mHall.doorCount == mClass + 1)
                {
                    mHallObject = walkHallPrefab;
                    break;
                }
            }

            if (mBgSound == null)
            {
                mBgSound = gameObject.GetComponent<AudioSource>();
            }
            // Plays clip mClass-1; for example, class 2 uses hallBgSounds[1]. If the list is
            // shorter, nothing on the source is changed.
            for (var i = 0; i < hallBgSounds.Count; i++)
            {
                if (i == mClass - 1)
                {
                    mBgSound.audio.clip = hallBgSounds[i];
                    mBgSound.volume = SoundSettingManager.MusicVolume;
                    mBgSound.enabled = true;
                    break;
                }
            }

            gachaHallWalkPanel = FunctionBeta.CreatePrefab<GUIGachaHallWalkPanel>(mHallObject, transform);
            NGUITools.SetLayer(gachaHallWalkPanel.gameObject, gameObject.layer);
        }

        #endregion

        #region GUIGachaBaton

        if (mBaton != null)
        {
            var go = NGUITools.AddChild(card2dUIRoot.gameObject, gachaBatonPrefab);
            gachaBatonHallPanel = go.GetComponent<GUIGachaBatonMainPanel>();

            if (mBgSound == null)
            {
                mBgSound = gameObject.GetComponent<AudioSource>();
            }

            // Box tiers Copper to Epic become classes 1 to 4, which choose the baton music; any
            // other value throws.
            switch (mBox)
            {
                case BatonBoxModel.COPPER_BOX:
                    mClass = 1;
                    break;
                case BatonBoxModel.SILVER_BOX:
                    mClass = 2;
                    break;
                case BatonBoxModel.GOLD_BOX:
                    mClass = 3;
                    break;
                case BatonBoxModel.EPIC_BOX:
                    mClass = 4;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            for (var i = 0; i < batonBgSounds.Count; i++)
            {
                if (i == mClass - 1)
                {
                    mBgSound.audio.clip = batonBgSounds[i];
                    break;
                }
            }
            mBgSound.volume = SoundSettingManager.MusicVolume;
            mBgSound.mute = true;
            mBgSound.enabled = true;
        }

        #endregion

        #region GUIPhantomKey

        if (mPhantomkey != null)
        {
            var go = NGUITools.AddChild(card2dUIRoot.gameObject, gachaBatonPrefab);
            gachaBatonHallPanel = go.GetComponent<GUIGachaBatonMainPanel>();

            if (mBgSound == null)
            {
                mBgSound = gameObject.GetComponent<AudioSource>();
            }

            // The phantom key branch takes its class from FadeIn(PhantomKey, int) and sets the box
            // model the baton panel reads from it.
            switch (mClass)
            {
                case 1:
                    mBox = BatonBoxModel.COPPER_BOX;
                    break;
                case 2:
                    mBox = BatonBoxModel.SILVER_BOX;
                    break;
                case 3:
                    mBox = BatonBoxModel.GOLD_BOX;
                    break;
                case 4:
                    mBox = BatonBoxModel.EPIC_BOX;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Indexed directly into hallBgSounds, so the list needs at least mClass entries.
            mBgSound.audio.clip = hallBgSounds[mClass - 1];
            mBgSound.volume = SoundSettingManager.MusicVolume;
            mBgSound.mute = true;
            mBgSound.enabled = true;
        }

        #endregion
    }

    /// <summary>
    /// Requests the large image for whichever item field is set, and the callback runs when the
    /// loader delivers. With none of the three fields set it never runs, so the sequence stops
    /// here.
    /// </summary>
    private void LoadLargeImage(Action<Texture2D> _callback)
    {
        if (mCharacter != null)
        {
            DefaultImageLoader.Instance.LoadCharacterLarge(mCharacter, img =>
            {
                if (_callback != null)
                {
                    _callback(img);
                }
            });
        }
        if (mBaton != null)
        {
            DefaultImageLoader.Instance.LoadBatonLarge(mBaton, img =>
            {
                if (_callback != null)
                {
                    _callback(img);
                }
            });
        }
        if (mPhantomkey != null)
        {
            DefaultImageLoader.Instance.LoadPhantomKeyLarge(mPhantomkey, img =>
            {
                if (_callback != null)
                {
                    _callback(img);
                }
            });
        }
    }

    #endregion

    #region Fake Methods

    /// <summary>
    /// Opens the hall and returns its argument unchanged.
    /// </summary>
    private string FadeIn(string _msg)
    {
        OpenReleaseHallPanel();
        return _msg;
    }

    private void OpenReleaseHallPanel()
    {
        if (gachaHallWalkPanel != null)
        {
            // The finish handler is attached before FadeIn so that the hall's completion opens the
            // full card.
            gachaHallWalkPanel.onStartFinished = OpenProfile;
            gachaHallWalkPanel.FadeIn();
        }

        if (gachaBatonHallPanel != null)
        {
            gachaBatonHallPanel.onStartFinished = OpenProfile;
            // The baton panel receives mBox, which the caller gives for batons and which is mapped
            // from mClass for phantom keys.
            gachaBatonHallPanel.FadeIn(mBox);
        }
    }   

    private void OpenProfile()
    {
        fullcard.onStartFinished = () =>
        {
            OnStartFinished();
        };
        fullcard.onInitailized = () =>
        {
            
        };
        // The card's fade-out hands control back to FadeOut, which either advances the queue or
        // closes.
        fullcard.onFadeOut = FadeOut;
        fullcard.FadeIn();
    }


    #endregion

    #region Delegate Methods

    private void OnStartFinished()
    {
        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    private void OnCloseFinished()
    {
        // Destroy takes effect at the end of the frame, so both callbacks below still run;
        // onOpenCardFinished fires before onCloseFinished.
        Destroy(gameObject);

        if (onOpenCardFinished != null)
        {
            onOpenCardFinished();
        }

        if (onCloseFinished != null)
        {
            onCloseFinished();
        }
    }

    #endregion

    #region Animation

    /// <summary>
    /// Fade-in raises the cover from blackCloseAlphaVal.start to 1, and fade-out lowers it from 1
    /// to end, each with its own duration, delay and curve.
    /// </summary>
    public void PlayBlackCloseAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (blackCloseAlpher.onFinished.Count > 0)
        {
            blackCloseAlpher.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        if (_isFadeIn)
        {
            blackCloseAlpher.duration = blackCloseAlphaVal.durationIn;
            blackCloseAlpher.delay = blackCloseAlphaVal.delayIn;
            blackCloseAlpher.animationCurve = blackCloseAlphaVal.curveIn;

            blackCloseAlpher.from = blackCloseAlphaVal.start;
            blackCloseAlpher.to = 1;
            blackCloseAlpher.enabled = true;
            blackCloseAlpher.ResetToBeginning();
        }
        else
        {
            blackCloseAlpher.duration = blackCloseAlphaVal.durationOut;
            blackCloseAlpher.delay = blackCloseAlphaVal.delayOut;
            blackCloseAlpher.animationCurve = blackCloseAlphaVal.curveOut;

            blackCloseAlpher.from = 1;
            blackCloseAlpher.to = blackCloseAlphaVal.end;
            blackCloseAlpher.enabled = true;
            blackCloseAlpher.ResetToBeginning();
        }
        // SetOnFinished replaces the tween's callbacks with this one, so each call reports only
        // its own completion.
        blackCloseAlpher.SetOnFinished(mCallback);
    }

    /// <summary>
    /// Same pattern for music: fade-in goes from volumeVal.start to the music setting, and fade-out
    /// goes from the music setting to volumeVal.end.
    /// </summary>
    public void PlaySoundVolumeOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (volumer.onFinished.Count > 0)
        {
            volumer.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        if (_isFadeIn)
        {
            volumer.duration = volumeVal.durationIn;
            volumer.delay = volumeVal.delayIn;
            volumer.animationCurve = volumeVal.curveIn;

            volumer.from = volumeVal.start;
            volumer.to = SoundSettingManager.MusicVolume;
            volumer.enabled = true;
            volumer.ResetToBeginning();
        }
        else
        {
            volumer.duration = volumeVal.durationOut;
            volumer.delay = volumeVal.delayOut;
            volumer.animationCurve = volumeVal.curveOut;

            volumer.from = SoundSettingManager.MusicVolume;
            volumer.to = volumeVal.end;
            volumer.enabled = true;
            volumer.ResetToBeginning();
        }
        volumer.SetOnFinished(mCallback);
    }

    #endregion
}
