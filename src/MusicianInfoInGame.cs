/*
 * Fills an in-game band info panel with totals from PlayerData, then fills the featuring slot, the
 * four instrument slots, the phantom key slot and the baton slot. Start writes the totals at once
 * and asks SpriteProviderFactory for sprites; each slot is filled inside that request's callback.
 * Only the character callback fades the panel in, and clicks are enabled when that fade finishes.
 * While clicks are allowed, tapping the slot background slides the baton panel in or out, and
 * tapping anything else fades the panel out and calls onCloseFinished. The three serializable
 * classes group the widget references each slot kind needs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Widgets of one musician slot. When a character is assigned, nonProfileObj is hidden and
/// statInfoObj is shown. lvTweenAlpha drives the level-max blinking.
/// </summary>
[Serializable]
public class MusicianInfoBandInGame {
    public GameObject statInfoObj;
    public GameObject nonProfileObj;
    public TweenAlpha lvTweenAlpha;
    public UI2DSprite profileSprite;
    public UISprite circleGenreSprite;
    public UISprite genreSprite;
    public UISprite slotSprite;
    public UISprite topSlotSprite;
    public UILabel nameLabel;
    public UILabel hpLabel;
    public UILabel atkLabel;
    public UILabel recLabel;
    public UILabel criLabel;
    public UILabel skillLabel;
    public UILabel reputationLabel;
    public UILabel lvLabel;
}

/// <summary>
/// Widgets of the phantom key slot. statusLabel reads ACTIVE or NO SOUL depending on
/// PlayerData.IsPhantomKeyBuffActive.
/// </summary>
[Serializable]
public class PhantomKeyInfoBandInGame {
    public GameObject tagStatusObj;
    public GameObject statInfoObj;
    public GameObject nonProfileObj;
    public UI2DSprite profileSprite;
    public UISprite topSlotSprite;
    public UILabel nameLabel;
    public UILabel positiveLabel;
    public UILabel negativeLabel;
    public UILabel lvLabel;
    public UILabel statusLabel;
}

/// <summary>
/// Widgets of the sliding baton slot. It has no empty-state object; tagStatusObj is turned on once
/// a baton is shown.
/// </summary>
[Serializable]
public class BatonInfoBandInGame {
    public GameObject tagStatusObj;
    public TweenAlpha lvTweenAlpha;
    public UI2DSprite profileSprite;
    public UISprite topSlotSprite;
    public UILabel hpLabel;
    public UILabel atkLabel;
    public UILabel recLabel;
    public UILabel criLabel;
    public UILabel lvLabel;
    public UILabel reputationLabel;
    public UILabel optionLabel;
}

public class MusicianInfoInGame : BaseMonoBehaviour {
    /// <summary>
    /// Resources path of the prefab that CreateMusicianInfoInGame instantiates.
    /// </summary>
    public const string MUSICIANINFOGAME_PATH = "Game/MusicianInfoInGame";

    public TweenAlpha mainAlpha;
    public GUIAlphaValue mainAlphaVal;
    public ScreenBackdrop screenBackDrop;

    /// <summary>
    /// Moves the baton panel between slotMoveVal.right, where Start places it out of view, and
    /// slotMoveVal.left, where it is shown.
    /// </summary>
    public TweenPosition batonTweenPos;     
    public UISprite topArrowLight;
    
    public GUIMultiDirectionMoveValue slotMoveVal;

    /// <summary>
    /// Needs at least five entries. Index 0 is the featuring slot, and indices 1 to 4 are bound to
    /// String, Percussion, Wind and Keyboard in Start.
    /// </summary>
    public MusicianInfoBandInGame[] musicianSlots;
    public PhantomKeyInfoBandInGame phantomKeySlot;
    public BatonInfoBandInGame batonSlot;
    public UILabel totalHpLabel;
    public UILabel redAttackTotalLabel;
    public UILabel blueAttackTotalLabel;
    public UILabel recTotalLabel;
    public UILabel greenTotalLabel;
    public UILabel purpleTotalLabel;
    public GameObject purpleLockObj;
    public GameObject phantomKeyLockObj;

    /// <summary>
    /// Looks up the slot for each instrument key of BandExplorer.Characters; it only holds the four
    /// instruments added in Start.
    /// </summary>
    private Dictionary<MusicalInstrument, MusicianInfoBandInGame> musicianSlotDicts;
    /// <summary>
    /// Set to true only when a fade-in or baton tween finishes. Update polls touches only while it
    /// is true, so taps during animations are ignored.
    /// </summary>
    private bool isAllowClick = false;
    /// <summary>
    /// True while the baton panel is slid in. Touch flips it after starting each slide.
    /// </summary>
    private bool isBatonShow = false;
    /// <summary>
    /// 터치를 위한 카메라(Top_UIRoot에 있는 카메라)
    /// </summary>
    private Camera cachedCamera;

    /// <summary>
    /// Instantiates the prefab, puts it on root's layer and parents it under root. Assigning the
    /// parent keeps the world scale, so localScale is reset to one afterwards to match root's
    /// scale.
    /// </summary>
    public static MusicianInfoInGame CreateMusicianInfoInGame(GameObject root) {
        GameObject instance = Instantiate(Resources.Load<GameObject>(MUSICIANINFOGAME_PATH)) as GameObject;
        MusicianInfoInGame musicianInfo = instance.GetComponent<MusicianInfoInGame>();

        NGUITools.SetLayer(instance, root.layer);
        Transform t = instance.transform;
        t.parent = root.transform;
        t.localScale = Vector3.one;

        return musicianInfo;
    }

    /// <summary>
    /// Slides the baton panel from right to left with the in-timing of slotMoveVal. Clicks are
    /// blocked until the slide ends.
    /// </summary>
    private void BatonFadeIn() {
        isAllowClick = false;

        batonTweenPos.enabled = true;
        batonTweenPos.duration = slotMoveVal.durationIn;
        batonTweenPos.delay = slotMoveVal.delayIn;
        batonTweenPos.animationCurve = slotMoveVal.curveIn;
        batonTweenPos.from = slotMoveVal.right;
        batonTweenPos.to = slotMoveVal.left;
        batonTweenPos.SetOnFinished(() => {
            isAllowClick = true;
        });
        // Restarts the tween from its from value, so it plays again even after an earlier run has
        // finished.
        batonTweenPos.ResetToBeginning();
    }

    /// <summary>
    /// Reverse of BatonFadeIn, using the out-timing. When it finishes it also resets topArrowLight
    /// to full alpha.
    /// </summary>
    private void BatonFadeOut() {
        isAllowClick = false;

        batonTweenPos.enabled = true;
        batonTweenPos.duration = slotMoveVal.durationOut;
        batonTweenPos.delay = slotMoveVal.delayOut;
        batonTweenPos.animationCurve = slotMoveVal.curveOut;
        batonTweenPos.from = slotMoveVal.left;
        batonTweenPos.to = slotMoveVal.right;
        batonTweenPos.SetOnFinished(() => {
            isAllowClick = true;
            topArrowLight.alpha = 1f;
        });
        batonTweenPos.ResetToBeginning();
    }

    /// <summary>
    /// The parameter is the current state: true means the panel is shown, so it slides out.
    /// </summary>
    private void BatonFadeOutOrIn(bool isBatonShow) {
        if (isBatonShow) {
            BatonFadeOut();
        } else {
            BatonFadeIn();
        }
    }

    private void Start() {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
        BandExplorer bandExplorer = FindObjectOfInterface<BandExplorer>();
        SpriteProviderFactory spriteProviderFactory = SpriteProviderFactory.Instance;
        // The Top_UIRoot-tagged object and its Camera child must exist, or Start throws here
        // before the panel is set up.
        cachedCamera = GameObject.FindWithTag("Top_UIRoot").transform.FindChild("Camera").gameObject.GetComponent<Camera>();

        // Starts the baton out of view, so the first background tap slides it in.
        batonTweenPos.cachedTransform.localPosition = slotMoveVal.right;
        musicianSlotDicts = new Dictionary<MusicalInstrument, MusicianInfoBandInGame>(4);
        musicianSlotDicts.Add(MusicalInstrument.String, musicianSlots[1]);
        musicianSlotDicts.Add(MusicalInstrument.Percussion, musicianSlots[2]);
        musicianSlotDicts.Add(MusicalInstrument.Wind, musicianSlots[3]);
        musicianSlotDicts.Add(MusicalInstrument.Keyboard, musicianSlots[4]);
       
        PlayerData playerData = gameContext.PlayerData;
        // "#,0" adds group separators without decimals, so 12345 becomes "12,345" (the separator
        // follows the current culture).
        totalHpLabel.text = playerData.MaxHp.ToString("#,0");
        recTotalLabel.text = playerData.Recover.ToString("#,0");
        // The String, Wind, Percussion and Keyboard totals go to the red, blue, green and purple
        // labels, the same colours SetSlotSprite gives those instruments.
        redAttackTotalLabel.text = playerData.GetTotalAttackWithNoFilter(MusicalInstrument.String).ToString("#,0");
        blueAttackTotalLabel.text = playerData.GetTotalAttackWithNoFilter(MusicalInstrument.Wind).ToString("#,0");
        greenTotalLabel.text = playerData.GetTotalAttackWithNoFilter(MusicalInstrument.Percussion).ToString("#,0");
        purpleTotalLabel.text = playerData.GetTotalAttackWithNoFilter(MusicalInstrument.Keyboard).ToString("#,0");

        if(Player.Instance.IsUnlockPurpleCard) {
            purpleLockObj.SetActive(false);
        } else {
            purpleLockObj.SetActive(true);
        }

        if(Player.Instance.IsUnlockPhantomKeyCard) {
            phantomKeyLockObj.SetActive(false);
        } else {
            phantomKeyLockObj.SetActive(true);
        }

        // If there is no BandExplorer or it has no Characters, FadeIn is never called, so the
        // panel stays at its start alpha and clicks stay disabled.
        if (bandExplorer != null) {
            
            if (bandExplorer.Characters != null) {

                // The values are copied into a new list so the featuring character can be added to
                // the sprite request without changing the explorer's collection.
                List<Character> characterList = new List<Character>(bandExplorer.Characters.Values);

                //피처링 추가 여부 판단
                if(gameContext.PlayerData.Featuring != null) {
                    characterList.Add(gameContext.PlayerData.Featuring.shared);
                }

                // The slots are filled only when the sprites are ready. The callback fills slot 0
                // with the featuring character if there is one, then each band member, and then
                // starts the fade-in.
                spriteProviderFactory.GetSpriteProvider(characterList, spriteProvider => {

                    //피처링 추가일 때
                    if (gameContext.PlayerData.Featuring != null) {
                        Character featuringShared = gameContext.PlayerData.Featuring.shared;
                        // Slot 0 is used only for the featuring character; the instrument map
                        // never points to it.
                        MusicianInfoBandInGame slot = musicianSlots[0];
                        slot.nonProfileObj.SetActive(false);
                        slot.statInfoObj.SetActive(true);
                        slot.profileSprite.sprite2D = spriteProvider.GetSprite(featuringShared);
                        slot.nameLabel.text = featuringShared.Name;
                        slot.hpLabel.text = featuringShared.Hp.ToString();
                        slot.atkLabel.text = featuringShared.Atk.ToString();
                        slot.recLabel.text = featuringShared.Rec.ToString();
                        // "P1" shows a fraction as a percentage with one decimal, so 0.125 shows
                        // as 12.5 percent.
                        slot.criLabel.text = featuringShared.Critical.ToString("P1");
                        slot.skillLabel.text = "   " + featuringShared.Skill.Description;
                        slot.reputationLabel.text = featuringShared.Weight.ToString();
                        // A character at max level starts the endless LV.MAX blinking instead of
                        // showing a static level.
                        if (featuringShared.IsLevelMax) {
                            SetLvMaxTextColor(slot, featuringShared.MusicianType, featuringShared.MaxLevel, true);
                        } else {
                            slot.lvLabel.text = "LV." + featuringShared.Level.ToString() + "/" + featuringShared.MaxLevel.ToString();
                        }
                        if (featuringShared.Details.IsReleasedForm) {
                            slot.topSlotSprite.cachedGameObject.SetActive(true);
                        } else {
                            slot.topSlotSprite.cachedGameObject.SetActive(false);
                        }
                        SetSlotSprite(slot, featuringShared.MusicianType);
                        SetGenreSprite(slot, featuringShared.Genre);
                    }

                    // Keys and Values must enumerate in matching order, so the running index pairs
                    // each character with its own instrument key.
                    List<MusicalInstrument> musicalInstruments = new List<MusicalInstrument>(bandExplorer.Characters.Keys);
                    int index = 0;
                    foreach (Character character in bandExplorer.Characters.Values) {
                        // The indexer throws for any instrument other than the four in
                        // musicianSlotDicts.
                        MusicianInfoBandInGame slot = musicianSlotDicts[musicalInstruments[index]];                        
                        slot.nonProfileObj.SetActive(false);
                        slot.statInfoObj.SetActive(true);
                        index++;
                        slot.profileSprite.sprite2D = spriteProvider.GetSprite(character);
                        slot.nameLabel.text = character.Name;
                        slot.hpLabel.text = character.Hp.ToString();
                        slot.atkLabel.text = character.Atk.ToString();
                        slot.recLabel.text = character.Rec.ToString();
                        slot.criLabel.text = character.Critical.ToString("P1");
                        slot.skillLabel.text = "   " + character.Skill.Description;
                        slot.reputationLabel.text = character.Weight.ToString();                     
                        if (character.IsLevelMax) {
                            SetLvMaxTextColor(slot, character.MusicianType, character.MaxLevel, true);
                        } else {
                            slot.lvLabel.text = "LV." + character.Level.ToString() + "/" + character.MaxLevel.ToString();
                        }
                        if (character.Details.IsReleasedForm) {
                            slot.topSlotSprite.cachedGameObject.SetActive(true);
                        } else {
                            slot.topSlotSprite.cachedGameObject.SetActive(false);
                        }
                        SetSlotSprite(slot, character.MusicianType);
                        SetGenreSprite(slot, character.Genre);
                    }                    
                    // The panel and the backdrop fade in only after the character sprites are
                    // applied, so the slots are never seen half-filled.
                    FadeIn();
                    screenBackDrop.FadeIn(0.35f);
                });
            }

            // The phantom key and baton requests run on their own and fill separate slots, so it
            // does not matter which callback runs first.
            if (bandExplorer.PhantomKey != null) {
                List<PhantomKey> phantomKeyList = new List<PhantomKey>();
                PhantomKey phantomKey = bandExplorer.PhantomKey;
                phantomKeyList.Add(phantomKey);
                spriteProviderFactory.GetSpriteProvider(phantomKeyList, spriteProvider => {
                    phantomKeySlot.nonProfileObj.SetActive(false);
                    phantomKeySlot.statInfoObj.SetActive(true);
                    phantomKeySlot.tagStatusObj.SetActive(true);
                    phantomKeySlot.profileSprite.sprite2D = spriteProvider.GetSprite(phantomKey);
                    phantomKeySlot.nameLabel.text = phantomKey.Name;
                    phantomKeySlot.positiveLabel.text = "   " + phantomKey.PositiveBuff.Description;
                    phantomKeySlot.negativeLabel.text = "   " + phantomKey.NegativeBuff.Description;                    
                    phantomKeySlot.lvLabel.text = phantomKey.Level.ToString();
                    // The status only reflects PlayerData's buff flag at the time the callback
                    // runs; it is not refreshed later.
                    if (playerData.IsPhantomKeyBuffActive) {
                        phantomKeySlot.statusLabel.text = "ACTIVE";
                    } else {
                        phantomKeySlot.statusLabel.text = "NO SOUL";
                    }
                    
                    // For the phantom key, the top release sprite marks max level rather than a
                    // released form.
                    if (phantomKey.IsLevelMax) {
                        phantomKeySlot.topSlotSprite.cachedGameObject.SetActive(true);
                    } else {
                        phantomKeySlot.topSlotSprite.cachedGameObject.SetActive(false);
                    }
                });
            }

            if (bandExplorer.Baton != null) {
                List<Baton> batonList = new List<Baton>();
                Baton baton = bandExplorer.Baton;
                batonList.Add(baton);
                spriteProviderFactory.GetSpriteProvider(batonList, spriteProvider => {                    
                    batonSlot.tagStatusObj.SetActive(true);
                    batonSlot.profileSprite.sprite2D = spriteProvider.GetSprite(baton);
                    batonSlot.hpLabel.text = baton.Hp.ToString();
                    batonSlot.atkLabel.text = baton.Atk.ToString();
                    batonSlot.recLabel.text = baton.Rec.ToString();
                    batonSlot.criLabel.text = baton.Critical.ToString("P1");
                    if (baton.IsLevelMax) {
                        // A max-level baton blinks between "M" and a fixed 10.
                        SetLvMaxBaton(batonSlot, 10, true);
                    } else {
                        batonSlot.lvLabel.text = baton.Level.ToString();
                    }
                    batonSlot.reputationLabel.text = baton.Weight.ToString();
                    // A fixed option is counted on top of the random ones, so two options plus a
                    // fixed one show "3". A max-level baton then gets the violet release sprite;
                    // without a fixed option it gets the black one.
                    if (baton.HasFixedOption) {
                        batonSlot.optionLabel.text = (baton.Options.Length + 1).ToString();
                        if (baton.IsLevelMax) {
                            batonSlot.topSlotSprite.spriteName = "release_Violet";
                            batonSlot.topSlotSprite.cachedGameObject.SetActive(true);
                        } else {
                            batonSlot.topSlotSprite.cachedGameObject.SetActive(false);
                        }
                    } else {
                        batonSlot.optionLabel.text = baton.Options.Length.ToString();
                        if (baton.IsLevelMax) {
                            batonSlot.topSlotSprite.spriteName = "release_Black";
                            batonSlot.topSlotSprite.cachedGameObject.SetActive(true);
                        } else {
                            batonSlot.topSlotSprite.cachedGameObject.SetActive(false);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Polls for touches only while no animation is running.
    /// </summary>
    private void Update() {
        if (isAllowClick) {
            Touch();
        }
    }

    /// <summary>
    /// Reacts only on the frame the primary button goes down. It raycasts up to 1000 units from the
    /// top UI camera against physics colliders. Hitting the object named "Slot Bg Texture" toggles
    /// the baton panel; hitting anything else, or nothing, fades the whole panel out.
    /// </summary>
    private void Touch() {
        if (Input.GetMouseButtonDown(0)) {
            Ray ray = cachedCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(ray, out hit, 1000f)) {
                var pickObj = hit.collider.gameObject.name;
                if(pickObj.Equals("Slot Bg Texture")) {
                    BatonFadeOutOrIn(isBatonShow);
                    // Flipped after the call, because BatonFadeOutOrIn needs the state from before
                    // the tap.
                    isBatonShow = !isBatonShow;
                } else {
                    FadeOut();
                }
            } else {
                FadeOut();
            }
        }
    }

    /// <summary>
    /// Sets up the tween before enabling and resetting it, so the restart uses the in-values. When
    /// the fade ends, clicks are enabled and onStartFinished is called if set.
    /// </summary>
    private void FadeIn() {
        mainAlpha.duration = mainAlphaVal.durationIn;
        mainAlpha.delay = mainAlphaVal.delayIn;
        mainAlpha.animationCurve = mainAlphaVal.curveIn;
        mainAlpha.from = mainAlphaVal.start;
        mainAlpha.to = mainAlphaVal.end;
        mainAlpha.enabled = true;
        mainAlpha.ResetToBeginning();
        mainAlpha.SetOnFinished(() => {            
            isAllowClick = true;            
            if (onStartFinished != null) {
                onStartFinished();
            }
        });
    }

    /// <summary>
    /// Plays the alpha tween from end back to start with durationOut, keeping the in delay and
    /// curve. When it ends, clicks are disabled and onCloseFinished is called if set.
    /// </summary>
    private void FadeOut() {   
        mainAlpha.duration = mainAlphaVal.durationOut;
        mainAlpha.delay = mainAlphaVal.delayIn;
        mainAlpha.animationCurve = mainAlphaVal.curveIn;
        mainAlpha.from = mainAlphaVal.end;
        mainAlpha.to = mainAlphaVal.start;
        mainAlpha.enabled = true;
        mainAlpha.ResetToBeginning();
        mainAlpha.SetOnFinished(() => {
            isAllowClick = false;
            if (onCloseFinished != null) {
                onCloseFinished();
            }
        });
    }

    /// <summary>
    /// Alternates the level label each time lvTweenAlpha finishes. The true state shows "LV.MAX" in
    /// the instrument's colour; the false state shows black "LV.max/max". For example, a Wind
    /// character with max level 50 switches between blue LV.MAX and black LV.50/50.
    /// </summary>
    private void SetLvMaxTextColor(MusicianInfoBandInGame musicianSlot, MusicalInstrument type, int maxLevel, bool showLevelMax) {
        if(showLevelMax) {
            if (type == MusicalInstrument.String) {
                musicianSlot.lvLabel.color = new Color32(199, 37, 0, 255);
            } else if (type == MusicalInstrument.Percussion) {
                musicianSlot.lvLabel.color = new Color32(35, 131, 36, 255);
            } else if (type == MusicalInstrument.Wind) {
                musicianSlot.lvLabel.color = new Color32(15, 129, 180, 255);
            } else if (type == MusicalInstrument.Keyboard) {
                musicianSlot.lvLabel.color = new Color32(147, 4, 163, 255);
            } else if (type == MusicalInstrument.Mystery) {
                musicianSlot.lvLabel.color = new Color32(0, 0, 0, 255);
            }
            musicianSlot.lvLabel.text = "LV.MAX";
        } else {
            musicianSlot.lvLabel.color = new Color32(0, 0, 0, 255);
            musicianSlot.lvLabel.text = "LV." + maxLevel.ToString() + "/" + maxLevel.ToString();
        }

        // Restarting the tween and setting a finish callback that calls this method again keeps
        // the blinking going for as long as the tween runs.
        musicianSlot.lvTweenAlpha.enabled = true;
        musicianSlot.lvTweenAlpha.ResetToBeginning();
        musicianSlot.lvTweenAlpha.SetOnFinished(() => {
            // Flips the captured parameter, so the next call shows the other state.
            showLevelMax = !showLevelMax;
            SetLvMaxTextColor(musicianSlot, type, maxLevel, showLevelMax);                
        });
    }

    /// <summary>
    /// Works like SetLvMaxTextColor but for the baton, alternating between "M" and the level number
    /// with no colour change.
    /// </summary>
    private void SetLvMaxBaton(BatonInfoBandInGame batonSlot, int maxLevel, bool showLevelmax) {
        if (showLevelmax) {
            batonSlot.lvLabel.text = "M";
        } else {
            batonSlot.lvLabel.text = maxLevel.ToString();
        }

        batonSlot.lvTweenAlpha.enabled = true;
        batonSlot.lvTweenAlpha.ResetToBeginning();
        batonSlot.lvTweenAlpha.SetOnFinished(() => {
            showLevelmax = !showLevelmax;
            SetLvMaxBaton(batonSlot, maxLevel, showLevelmax);              
        });
    }

    /// <summary>
    /// Picks the circle, slot and release sprite names for the instrument. Any other instrument
    /// value leaves the existing sprites unchanged.
    /// </summary>
    private void SetSlotSprite(MusicianInfoBandInGame musicianSlot, MusicalInstrument type) {
        if (type == MusicalInstrument.String) {
            musicianSlot.circleGenreSprite.spriteName = "Red Circle";
            musicianSlot.slotSprite.spriteName = "Red Slot";
            musicianSlot.topSlotSprite.spriteName = "release_Red";
        } else if (type == MusicalInstrument.Percussion) {
            musicianSlot.circleGenreSprite.spriteName = "Green Circle";
            musicianSlot.slotSprite.spriteName = "Green Slot";
            musicianSlot.topSlotSprite.spriteName = "release_Green";
        } else if (type == MusicalInstrument.Wind) {
            musicianSlot.circleGenreSprite.spriteName = "Blue Circle";
            musicianSlot.slotSprite.spriteName = "Blue Slot";
            musicianSlot.topSlotSprite.spriteName = "release_Blue";
        } else if (type == MusicalInstrument.Keyboard) {
            musicianSlot.circleGenreSprite.spriteName = "Violet Circle";
            musicianSlot.slotSprite.spriteName = "Purple Slot";
            musicianSlot.topSlotSprite.spriteName = "release_Violet";
        } else if (type == MusicalInstrument.Mystery) {
            musicianSlot.circleGenreSprite.spriteName = "Black Circle";
            musicianSlot.slotSprite.spriteName = "Black Slot";
            musicianSlot.topSlotSprite.spriteName = "release_Black";
        }
    }

    /// <summary>
    /// A genre outside the five listed keeps whatever genre sprite was set before.
    /// </summary>
    private void SetGenreSprite(MusicianInfoBandInGame musicianSlot, Genre genre) {
        if (genre == Genre.Rock) {
            musicianSlot.genreSprite.spriteName = "Genre Rock slot";
        } else if (genre == Genre.Classic) {
            musicianSlot.genreSprite.spriteName = "Genre Classic slot";
        } else if(genre == Genre.Country) {
            musicianSlot.genreSprite.spriteName = "Genre Country slot";
        } else if (genre == Genre.Jazz) {
            musicianSlot.genreSprite.spriteName = "Genre Jazz slot";
        } else if (genre == Genre.None) {
            musicianSlot.genreSprite.spriteName = "Genre None Gold slot";
        }
    }

    /// <summary>
    /// Optional callbacks, called when the fade-in or fade-out finishes; they are checked for null
    /// before use.
    /// </summary>
    public Action onStartFinished;
    public Action onCloseFinished;
}
