/*
 * Builds, fills and animates a scrolling grid of musician slots for the hall view. SetValueOnStart
 * loads every character detail and wraps each as a Character. It sorts them by the saved sort key
 * and shows a loading box while sprites load asynchronously. In the sprite callback it creates one
 * slot per character, and after an end-of-frame grid layout and a short delay FadeIn(string)
 * reveals the grid and plays the move tween. When that tween ends, FFPS_Finished wires the header
 * buttons and sorting and enables input. FadeOut disables input and plays the reverse tween, whose
 * end runs OnCloseFinished, and sorting tweens out, refills the existing slots and tweens back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GUIMoreShowViewHallMusicianPanel : GUIBaseFadePanel
{
    #region Variables

    private const int BUFFER = 25;
    private const int Fit_Move = 5;

    //Total item(count)
    public static int TotalCharacter;
    public static int NumberOfCharacter;

    /// <summary>
    /// The start/close move and the sort move both drive this one tween, and each clears its
    /// onFinished list first, so starting either replaces the other's pending callback.
    /// </summary>
    public TweenPosition widgetMoved;
    public TweenScale noitemScaler;
    public GUIMoveValue mainMoveVal;
    /// <summary>
    /// The start scale doubles as the hidden size: a localScale.x above start.x is taken to mean
    /// the no-item label is showing.
    /// </summary>
    public GUIScaleValue noitemScaleVal;

    public GUIMoveValue widgetVal;
    public GUISlotScrollMoveValue slotVal;

    public UIGrid mGrid;
    private UIScrollView mScrollView;
    public UIPanel mScrollPanel;

    private UILabel mNoitemLabel;
    /// <summary>
    /// Allocated with countItems entries in SetValueOnStart and reused on every sort; surplus slots
    /// are deactivated, not destroyed.
    /// </summary>
    private GUIMoreShowViewHallMusicianSlot[] itemSlots;
    public GameObject slotPrefab;

    private List<Character> itemList;
    /// <summary>
    /// Kept from the sprite-loading callback so a sort can look up sprites without loading again;
    /// it stays null until that callback runs.
    /// </summary>
    private SpriteProvider<Character> cacheImages;

    /// <summary>
    /// Gates every use of mScrollView and itemSlots, which are only set up when this is above zero.
    /// </summary>
    private int countItems;
    #endregion

    #region Method
    private GUIEvolutionLoading loadingPanel;
    /// <summary>
    /// The instrument flags as an int, written by GetInitialSort and after each sort, and turned
    /// back into flags when the sort panel opens.
    /// </summary>
    private int lastMusicianType;

    #region FadeOut-In

    /// <summary>
    /// All setup and the reveal happen asynchronously, starting from SetValueOnStart.
    /// </summary>
    public void FadeIn()
    {
        SetValueOnStart();
    }

    /// <summary>
    /// Returning to the panel reruns the whole setup, reloading the characters and creating slots
    /// again.
    /// </summary>
    public void FadeBack()
    {
        SetValueOnStart();
    }

    /// <summary>
    /// Input is blocked first so nothing can be clicked during the closing tween; the reverse
    /// tween's end calls OnCloseFinished, which destroys the panel.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
        if (headTitle != null)
        {
            headTitle.FadeOut();
        }

        if (btnHeadDisc != null)
        {
            btnHeadDisc.onClick = null;
        }
        if (btnMainmap != null)
        {
            btnMainmap.onClick = null;
        }

        if (mScrollView != null && mScrollView.verticalScrollBar != null)
        {
            mScrollView.verticalScrollBar.gameObject.SetActive(false);
        }

        // Runs on every close, whether or not any slots were built.
        InventoryFactory.Instance.Get().UnmarkNewCharacters();
    }
    #endregion

    /// <summary>
    /// Called from WaitForDataStreaming after the delay; the grid was hidden while slots were
    /// created and is shown here only when there are items, with ResetPosition snapping the scroll
    /// view back to its start. The message is returned unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {

        #region FadeIn HeadPanel

        if (countItems > 0)
        {
            mGrid.gameObject.SetActive(true);
            mScrollView.ResetPosition();
        }

        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Musician, false);
        PlayOnTween(true);

        #endregion

        return _msg;
    }

    /// <summary>
    /// Clearing onClick first keeps a second click from scheduling another close. The hall menu
    /// panel is created now but faded back only after this panel has closed, through
    /// onInsideCloseFinished; with no MoreMainPanel the panel just closes.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            GUIMoreHallOfOrchMenuPanel mainMenu = myManager.MoreMainPanel.CreateHallOfOrcPanel();

            onInsideCloseFinished = () => { mainMenu.FadeBack(); };
        }
        FadeOut();
    }

    /// <summary>
    /// The main panel's OnCloseFinished(true) is deferred in the same way until this panel has
    /// finished closing.
    /// </summary>
    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            onInsideCloseFinished = () =>
            {
                myManager.MoreMainPanel.OnCloseFinished(true);
            };
        }
        FadeOut();
    }

    /// <summary>
    /// The this == null test uses Unity's overloaded equality, so it returns early once this object
    /// is destroyed. Locked slots are skipped, so a slot locked when created never accepts clicks.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if (this == null) { return; }
        if (countItems > 0)
        {
            foreach (GUIMoreShowViewHallMusicianSlot slot in itemSlots)
            {
                if (!slot.IsLocked)
                {
                    slot.AllowClick(_isAllow);
                }
            }
        }

        if (btnHeadDisc != null)
        {
            btnHeadDisc.AllowClick(_isAllow);
        }

        if (btnMainmap != null)
        {
            btnMainmap.AllowClick(_isAllow);
        }

        if (headTitle != null)
        {
            headTitle.AllowClick(_isAllow);
        }
    }

    #region Utility

    /// <summary>
    /// Each detail becomes a Character at its max level, with fixed values for the other arguments;
    /// order and count follow the input, and empty input gives an empty list.
    /// </summary>
    private List<Character> ChangeCharacterDetailToCharacter(List<CharacterDetails> characterDetails)
    {
        List<Character> newlist = new List<Character>();
        foreach (CharacterDetails detail in characterDetails)
        {
            Character newCharacter = new Character(detail.id, detail, (int)detail.maxLevel, 0, 0, null, 0, Genre.None, false, true);
            newlist.Add(newCharacter);
        }

        return newlist;
    }
    #endregion
    #region Method Additional
    /// <summary>
    /// The no-item label starts hidden at its start scale; it is shown later only if mNoitemLabel
    /// has been fetched.
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();
        noitemScaler.transform.localScale = noitemScaleVal.start;
        noitemScaler.gameObject.SetActive(false);

        TotalCharacter = 0;
        NumberOfCharacter = 0;

        #region GridItem

        List<CharacterDetails> characterDetails = CharacterDetailsRepositoryFactory.Get().FindAll(false);
        itemList = ChangeCharacterDetailToCharacter(characterDetails);
        countItems = itemList.Count;
        TotalCharacter = countItems;

        if (countItems > 0)
        {
            mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
            itemSlots = new GUIMoreShowViewHallMusicianSlot[countItems];

            // This filter only picks the no-item text; GetInitialSort reads the same key again for
            // the sort itself.
            GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_HallOfOrc_Sort_Key, GUISortFilterTypes.First);
            List<Character> itemsInitSort = GetInitialSort(itemList);
            // The label is fetched only when the initial sort returns nothing; a non-null
            // mNoitemLabel is what makes PlayOnTween grow it.
            if (itemsInitSort.Count <= 0 && mNoitemLabel == null)
            {
                mNoitemLabel = noitemScaler.GetComponent<UILabel>();
                mNoitemLabel.text = GetNoItemNameByFilter(filter);
            }
            // float.MaxValue keeps the loading box open until the sprite callback fades it out.
            loadingPanel = myManager.CreateLoadingBox();
            loadingPanel.FadeIn(float.MaxValue, false, null);

            // Sprite loading is asynchronous, so this callback runs after SetValueOnStart has
            // returned.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, (img) =>
            {
                loadingPanel.FadeOut();
                for (int i = 0; i < itemSlots.Length; i++)
                {
                    // A slot is made for every character but filled from the sorted list: with 10
                    // characters and 7 sorted results, slots 8 to 10 exist but stay inactive,
                    // ready for a later sort that returns more.
                    itemSlots[i] = FunctionBeta.CreatePrefab<GUIMoreShowViewHallMusicianSlot>(slotPrefab, mGrid.transform);
                    itemSlots[i].name = (i + 1) + "_Musician Item Slot";

                    if (i < itemsInitSort.Count)
                    {
                        Character character = itemsInitSort[i];
                        itemSlots[i].SetValueOnMusicianSlot(character, img.GetSprite(character), mScrollPanel);
                        itemSlots[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        itemSlots[i].gameObject.SetActive(false);
                    }
                    itemSlots[i].onClicked = OnMusicianItemClick;
                    itemSlots[i].onPressed = OpenProfile;

                    // Because itemSlots has one entry per detail, every detail is checked once, so
                    // NumberOfCharacter ends as the number of details with a gallery entry
                    // whatever the sort order.
                    if (InventoryFactory.Instance.Get().GalleryExists(characterDetails[i]))
                    {
                        NumberOfCharacter++;
                    }
                }
                // The grid stays hidden until FadeIn(string) shows it.
                mGrid.gameObject.SetActive(false);
                cacheImages = img;

                transform.gameObject.SetActive(true);
                StartCoroutine(AdjustAnchor());
            });
        }
        else
        {
            // With no characters the label is shown at once and the reveal is scheduled without
            // building slots; mScrollView stays unset.
            noitemScaler.gameObject.SetActive(true);
            if (mNoitemLabel == null)
            {
                mNoitemLabel = noitemScaler.GetComponent<UILabel>();
                mNoitemLabel.text = "NO ITEM !";
            }
            transform.gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
            
        }
        #endregion
    }

    /// <summary>
    /// Waiting for the end of the frame lets the new slots exist before the grid lays them out and
    /// the scrollbars resize; the reveal then uses the same 0.135 s delay as the empty case.
    /// </summary>
    private IEnumerator AdjustAnchor()
    {
        yield return new WaitForEndOfFrame();
        mGrid.Reposition();
        mScrollView.UpdateScrollbars(true);

        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    /// <summary>
    /// Waits the given seconds, then reveals the panel; FadeIn(string) only returns the message.
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit..26/08/58");
    }

    /// <summary>
    /// Uses the saved filter, passing First as the fallback, with all five instrument flags
    /// combined; those flags are stored in lastMusicianType so the sort panel opens with the same
    /// set.
    /// </summary>
    private List<Character> GetInitialSort(List<Character> _input)
    {
        GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_HallOfOrc_Sort_Key, GUISortFilterTypes.First);
        MusicalInstrument types = MusicalInstrument.String | MusicalInstrument.Keyboard | MusicalInstrument.Wind | MusicalInstrument.Percussion | MusicalInstrument.Mystery;
        this.lastMusicianType = FunctionBeta.getEnumValue(types);

        return GUISortFunction.GetInitSort(_input, filter, types);
    }

    /// <summary>
    /// The sort-type filters share one message, Evolution has its own, and any other filter gets
    /// the generic one; each is wrapped in double-quote characters.
    /// </summary>
    private string GetNoItemNameByFilter(GUISortFilterTypes _filter)
    {
        switch (_filter)
        {
            case GUISortFilterTypes.Name: case GUISortFilterTypes.Times:
            case GUISortFilterTypes.Bookmark: case GUISortFilterTypes.Type:
            case GUISortFilterTypes.Genre: case GUISortFilterTypes.Reputation:
            case GUISortFilterTypes.Hp: case GUISortFilterTypes.Rec: case GUISortFilterTypes.Atk:
            case GUISortFilterTypes.Cri: case GUISortFilterTypes.Level:
                return '"' + " NO ITEM BY SORT !" + '"';
            case GUISortFilterTypes.Evolution:
                return '"' + " NO ITEM BY EVOLUTION ! " + '"';
            default:
                return '"' + " NO ITEM ! " + '"';
        }
    }
    #endregion

    #region Manage Animation On-Off
    /// <summary>
    /// Opening grows the no-item label only if it was fetched, and the move tween ends in
    /// OnStartFinished; closing shrinks the label only if it is above its start scale, and the move
    /// ends in OnCloseFinished.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            if (mNoitemLabel != null)
            {
                this.PlayNoitemScaleOnTween(true);
            }

            PlayMainMoveOnTween(true, OnStartFinished);
        }
        else
        {
            PlayMainMoveOnTween(false, OnCloseFinished);

            if (mNoitemLabel != null && noitemScaler.transform.localScale.x > noitemScaleVal.start.x)
            {
                this.PlayNoitemScaleOnTween(false);
            }
        }
    }

    /// <summary>
    /// Clears earlier finish callbacks so they cannot fire again, sets direction by swapping start
    /// and end, and restarts from the beginning; a null callback is allowed.
    /// </summary>
    private void PlayMainMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (widgetMoved.onFinished.Count > 0)
        {
            widgetMoved.onFinished.Clear();
        }

        EventDelegate.Callback onFinishedCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        if (_isFadeIn)
        {
            widgetMoved.enabled = true;
            widgetMoved.duration = mainMoveVal.durationIn;
            widgetMoved.delay = mainMoveVal.delayIn;
            widgetMoved.animationCurve = mainMoveVal.curveIn;
            widgetMoved.from = mainMoveVal.start;
            widgetMoved.to = mainMoveVal.end;
            widgetMoved.ResetToBeginning();
        }
        else
        {
            widgetMoved.enabled = true;
            widgetMoved.duration = mainMoveVal.durationOut;
            widgetMoved.delay = mainMoveVal.delayOut;
            widgetMoved.animationCurve = mainMoveVal.curveOut;
            widgetMoved.from = mainMoveVal.end;
            widgetMoved.to = mainMoveVal.start;
            widgetMoved.ResetToBeginning();
        }

        widgetMoved.AddOnFinished(onFinishedCallback);
    }

    /// <summary>
    /// Same tween object as the main move but with the widgetVal positions; it is used for the
    /// out-and-in motion around a sort.
    /// </summary>
    private void PlayWidgetMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (widgetMoved.onFinished.Count > 0)
        {
            widgetMoved.onFinished.Clear();
        }

        EventDelegate.Callback onFinishedCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        if (_isFadeIn)
        {
            widgetMoved.enabled = true;
            widgetMoved.duration = widgetVal.durationIn;
            widgetMoved.delay = widgetVal.delayIn;
            widgetMoved.animationCurve = widgetVal.curveIn;
            widgetMoved.from = widgetVal.start;
            widgetMoved.to = widgetVal.end;
            widgetMoved.ResetToBeginning();
        }
        else
        {
            widgetMoved.enabled = true;
            widgetMoved.duration = widgetVal.durationOut;
            widgetMoved.delay = widgetVal.delayOut;
            widgetMoved.animationCurve = widgetVal.curveOut;
            widgetMoved.from = widgetVal.end;
            widgetMoved.to = widgetVal.start;
            widgetMoved.ResetToBeginning();
        }

        widgetMoved.AddOnFinished(onFinishedCallback);
    }

    /// <summary>
    /// Grows or shrinks the no-item label; a new call reconfigures and restarts the tween,
    /// replacing any run in progress.
    /// </summary>
    private void PlayNoitemScaleOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (noitemScaler.onFinished.Count > 0)
        {
            noitemScaler.onFinished.Clear();
        }

        EventDelegate.Callback onFinishedCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        if (_isFadeIn)
        {
            noitemScaler.enabled = true;
            noitemScaler.duration = noitemScaleVal.durationIn;
            noitemScaler.delay = noitemScaleVal.delayIn;
            noitemScaler.animationCurve = noitemScaleVal.curveIn;
            noitemScaler.from = noitemScaleVal.start;
            noitemScaler.to = noitemScaleVal.end;
            noitemScaler.ResetToBeginning();
        }
        else
        {
            noitemScaler.enabled = true;
            noitemScaler.duration = noitemScaleVal.durationOut;
            noitemScaler.delay = noitemScaleVal.delayOut;
            noitemScaler.animationCurve = noitemScaleVal.curveOut;
            noitemScaler.from = noitemScaleVal.end;
            noitemScaler.to = noitemScaleVal.start;
            noitemScaler.ResetToBeginning();
        }

        noitemScaler.AddOnFinished(onFinishedCallback);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits a frame, then restores the header handlers that FadeOut and the button clicks cleared.
    /// The scroll view and sort button are wired only when there are items, since mScrollView is
    /// set only then, and input is enabled before onStartFinished is raised.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;
        if (countItems > 0)
        {
            mScrollView.UpdateScrollbars(true);
            myManager.AddDragScrollView(mScrollView);
            headTitle.onSortButtonClicked = OnSortButtonClicked;
        }
        AllowClick(true);

        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    /// <summary>
    /// The inner callback runs first, then the panel is destroyed, then onCloseFinished is raised;
    /// Unity defers Destroy to the end of the frame, so the last step still runs.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
        {
            onInsideCloseFinished();
        }

        Destroy(gameObject);

        if (onCloseFinished != null)
        {
            onCloseFinished();
        }
    }
    #endregion

    #endregion
    #region Event Function
    /// <summary>
    /// Input stays blocked while the slot's scale tween plays, and the info box opens only when it
    /// finishes.
    /// </summary>
    private void OnMusicianItemClick(GUIMoreShowViewHallMusicianSlot _slot)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        _slot.PlayButtonScaleOnTween(() =>
        {
            OpenInfoItemTextbox(_slot);
        });
    }

    /// <summary>
    /// Input comes back only when the full card closes.
    /// </summary>
    public void OpenProfile(Character _character)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        GUIFullCardMainPanel fullCard = myManager.CreateFullcard();
        fullCard.onCloseFinished = () =>
        {
            AllowClick(true);
        };

        fullCard.FadeIn(_character, (FriendData)null);
    }

    #region Event Manage InfoItem TextBox

    /// <summary>
    /// Every branch installs the same close handler, which copies the box's bookmark state to the
    /// slot, flushes the inventory and re-enables input.
    /// </summary>
    private void OpenInfoItemTextbox(GUIMoreShowViewHallMusicianSlot _slot)
    {
        this.AllowClick(false);

        GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
        msg.FadeIn(_slot.Value, _slot.Image);
        msg.onSelect = (_confirm, _types) =>
        {
            if (_confirm)
            {
                // Cancel and any other confirm fade the box out and apply the bookmark once it has
                // closed.
                if (_types == GUIDialogButtonType.Cancel)
                {

                    msg.FadeOut();
                    msg.onCloseFinished = () =>
                    {
                        _slot.IsBookmark = msg.IsBookmark;
                        DynamicSingleton<DataManager>.Instance.Inventory.Flush();
                        this.AllowClick(true);
                    };
                }
                else
                {
                    msg.FadeOut();
                    msg.onCloseFinished = () =>
                    {
                        _slot.IsBookmark = msg.IsBookmark;
                        DynamicSingleton<DataManager>.Instance.Inventory.Flush();
                        this.AllowClick(true);
                    };
                }
            }
            else
            {
                // This path does not fade the box out; the handler runs whenever the box's own
                // close finishes.
                msg.onCloseFinished = () =>
                {
                    _slot.IsBookmark = msg.IsBookmark;
                    DynamicSingleton<DataManager>.Instance.Inventory.Flush();
                    this.AllowClick(true);
                };
            }
        };
    }
    #endregion

    #region Sort Btn
    /// <summary>
    /// Reads the saved filter and rebuilds the instrument flags from lastMusicianType, then hands
    /// the full itemList to the sort panel.
    /// </summary>
    private void OnSortButtonClicked()
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_HallOfOrc_Sort_Key);
        MusicalInstrument types = FunctionBeta.getEnum<MusicalInstrument>(lastMusicianType);

        headTitle.OpenSortPanel(this.itemList, filter, types, OnSortedCallback);
    }

    /// <summary>
    /// An unselected result only restores input. Otherwise the filter name is saved first, because
    /// each slot reads that key when refilled to choose its under-data; then the order is tween
    /// out, refill, tween in, enable input.
    /// </summary>
    private void OnSortedCallback(GUISortResultData _result)
    {
        Debug.Log("Sort Callback Selected :" + _result.IsSelectedSort);
        if (!_result.IsSelectedSort) { AllowClick(true); return; }

        PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Musician_HallOfOrc_Sort_Key, _result.SortFilter.ToString());
        this.lastMusicianType = FunctionBeta.getEnumValue(_result.MusicianTypes);

        PlayWidgetMoveOnTween(false, () =>
        {
            SetItemsAfterSorted(_result, () =>
            {
                this.PlayWidgetMoveOnTween(true, () =>
                {
                    Debug.Log("Sort Finished");
                    this.AllowClick(true);
                });
            });
        });
    }

    /// <summary>
    /// A visible label starts shrinking, then the label text is set for the chosen filter and the
    /// grow tween restarts, superseding the shrink. The slots are refilled, the scroll view returns
    /// to its start, and the callback is called at once.
    /// </summary>
    private void SetItemsAfterSorted(GUISortResultData _result, System.Action _callback)
    {
        if (mNoitemLabel != null)
        {
            if (noitemScaler.transform.localScale.x > noitemScaleVal.start.x)
            {
                this.PlayNoitemScaleOnTween(false);
            }
        }

        if (mNoitemLabel == null)
        {
            mNoitemLabel = noitemScaler.GetComponent<UILabel>();
        }

        this.mNoitemLabel.text = GetNoItemNameByFilter(_result.SortFilter);
        this.PlayNoitemScaleOnTween(true);

        SetItemsNewAlinement(_result.Characters);

        mScrollView.ResetPosition();

        _callback();
    }

    /// <summary>
    /// Reuses the existing slots: with 10 slots and 4 results, slots 0 to 3 are refilled and 4 to 9
    /// hidden, and Reposition then lays out the active ones.
    /// </summary>
    private void SetItemsNewAlinement(List<Character> _input)
    {
        for (int i = 0; i < itemSlots.Length; i++)
        {
            if (i < _input.Count)
            {
                itemSlots[i].SetValueOnMusicianSlot(_input[i], cacheImages.GetSprite(_input[i]), this.mScrollPanel);
                itemSlots[i].gameObject.SetActive(true);
            }
            else
            {
                itemSlots[i].gameObject.SetActive(false);
            }
        }

        mGrid.Reposition();
    }

    /// <summary>
    /// An empty list also detaches the sort button handler.
    /// </summary>
    private void ItemsChanged(List<Character> _newItem)
    {
        countItems = _newItem.Count;
        if (countItems <= 0)
        {
            headTitle.onSortButtonClicked = null;
        }

        itemList = null;
        itemList = _newItem;
    }
    #endregion
    #endregion
}
