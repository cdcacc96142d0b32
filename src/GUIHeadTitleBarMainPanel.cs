/*
 * Drives an NGUI title bar that slides a left and a right header group in from off-screen marks
 * and shows the counters and buttons that fit the current PanelType. A FadeIn overload stores the
 * type, one-sided flag and timing. SetValueOnStart then snaps both groups to their out marks and
 * picks the inventory or general widget setup, depending on whether the background manager has an
 * inventory panel. After the start delay it plays the in tween. When the left tween finishes, the
 * item-weight hint is shown and onStartFinished fires; FadeOut plays the reverse tween, which
 * raises onCloseFinished and destroys the object. The OpenSortPanel overloads spawn a sort menu as
 * a child, relabel the sort button when a sort is chosen, and pass the result to the caller.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class GUIHeadTitleBarMainPanel : MonoBehaviour
{
    /// <summary>
    /// Set by every FadeIn overload before SetValueOnStart runs. Unity serializes an enum field by
    /// its integer value, so reordering PanelType members changes what saved scenes and prefabs
    /// load.
    /// </summary>
    [SerializeField] private GUIHeadTitleBarMainPanel.PanelType panelType;
    /// <summary>
    /// Left header group. Its tween also carries the open and close callbacks, so its end marks
    /// when the whole bar has finished moving.
    /// </summary>
    [SerializeField] public TweenTransform leftHeadMoved = null;
    /// <summary>
    /// Right header group. It is only tweened when the bar is not one-sided, but SetValueOnStart
    /// still moves it to its out mark every time.
    /// </summary>
    [SerializeField] public TweenTransform rightHeadMoved = null;
    /// <summary>
    /// Tween for the sort button, driven only by SortButtonFadeToHide and SortButtonFadeToShow
    /// using sortValue.
    /// </summary>
    [SerializeField] public TweenTransform sortButtonMove = null;
    /// <summary>
    /// Shared timing and end-mark record. FadeIn writes durationIn and FadeOut writes durationOut
    /// and delayOut into it, so these values persist and are reused by later calls.
    /// </summary>
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerMoveRecord moveValue = null;
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerSortValue sortValue = null;
    /// <summary>
    /// Default left bar. The region FadeIn overload hides it and shows regionLeftBar in its place.
    /// </summary>
    [SerializeField] public Transform normalLeftBar = null;
    [SerializeField] public Transform regionLeftBar = null;
    [SerializeField] public UILabel headNameLabel = null;
    [SerializeField] public UILabel regionMenuNameLabel = null;
    [SerializeField] public GUISortMainButton sortMainButton = null;
    [SerializeField] public UILabel itemWeightLabel = null;
    /// <summary>
    /// Container panels from here to leaderBoardPanels are all hidden at the start of
    /// SetWidgetValueOnStart, then switched on case by case.
    /// </summary>
    [SerializeField] public Transform bagInventoryPanels = null;
    [SerializeField] public Transform reputationPanels = null;
    [SerializeField] public Transform featAndFriendPanels = null;
    [SerializeField] public Transform luckySlotPanels = null;
    [SerializeField] public Transform leaderBoardPanels = null;
    //Bag Inventory
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerBagInventory bagInventory = null;
    //Reputation
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerReputation reputationDeck = null;
    //Feat + FriendList
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerFeat featuring = null;
    //LeaderBoard
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerLeaderboard leaderBoard = null;
    //Accept All
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerAcceptValue acceptAllInfo = null;
    //Counting Weight
    [SerializeField] public GUIHeadTitleBarMainPanel.InnerCountingWeightInfo countingWeightInfo = null;
    //Lucky Slot
    [SerializeField] public UILabel chipAmountLabel = null;

    /// <summary>
    /// Prefab instantiated under this object by every OpenSortPanel overload.
    /// </summary>
    [SerializeField] public GameObject msgSortMainPrefab = null;
    /// <summary>
    /// Raised one frame after the left in-tween finishes, after the item-weight hint has been
    /// applied.
    /// </summary>
    [NonSerialized] public Action onStartFinished = null;
    /// <summary>
    /// Raised when the left out-tween finishes, just before this GameObject is destroyed.
    /// </summary>
    [NonSerialized] public Action onCloseFinished = null;
    [NonSerialized] public Action onChangeFinished = null;
    /// <summary>
    /// Checked by OnSortButtonClick; while it is null, clicking the sort button neither animates
    /// nor does anything.
    /// </summary>
    [NonSerialized] public Action onSortButtonClicked = null;
    /// <summary>
    /// ReadAcceptAllEvent calls both this and onRejectAllClicked when each is set, so a listener
    /// normally subscribes to only one of them.
    /// </summary>
    [NonSerialized] public Action onAcceptAllClicked = null;
    [NonSerialized] public Action onRejectAllClicked = null;
    /// <summary>
    /// Cached in SetValueOnStart and null before the first FadeIn. The widget setup reads its
    /// inventory, deck and friend panels.
    /// </summary>
    [NonSerialized] private GUIServiceBackgroundManager myManager = null;

    /// <summary>
    /// When true, only the left group tweens and the right group stays at its out mark.
    /// </summary>
    private bool isOnOneSide = false;
    /// <summary>
    /// True when the manager had an inventory panel at FadeIn time. It decides both the widget
    /// branch and whether the weight hint appears.
    /// </summary>
    private bool onInventory = false;
    /// <summary>
    /// Seconds to wait after activation before the in tween starts.
    /// </summary>
    private float mDelay = 0f;
    /// <summary>
    /// Chooses whether cacheRegionMenuName is treated as a localization key or shown as literal
    /// text.
    /// </summary>
    private bool isRegion = false;
    private string cacheRegionMenuName = string.Empty;

    //อนิเมชั้น
    private string FadeIn(string _msg)
    {
        // Appends one trailing space to both header labels right before the in tween starts, then
        // returns the argument unchanged.
        headNameLabel.text += " ";
        regionMenuNameLabel.text += " ";
        PlayOnTween(true);
        return _msg;
    }

    #region Start & Close
    /// <summary>
    /// Uses the current moveValue.durationIn and a fixed start delay of 0.135 seconds.
    /// </summary>
    public void FadeIn(GUIHeadTitleBarMainPanel.PanelType _type, bool _isOnOneSide = false)
    {
        FadeIn(_type, _isOnOneSide, moveValue.durationIn, 0.135f);
    }
    /// <summary>
    /// Stores the duration into moveValue.durationIn, so a later call to the short overload reuses
    /// this duration instead of the inspector value.
    /// </summary>
    public void FadeIn(GUIHeadTitleBarMainPanel.PanelType _type, bool _isOnOneSide, float _duration, float _delayStart)
    {
        this.panelType = _type;
        this.isOnOneSide = _isOnOneSide;
        this.moveValue.durationIn = _duration;
        this.mDelay = _delayStart;
        SetValueOnStart();
    }
    //สำหรับในเมนูแผนที่
    public void FadeIn(GUIHeadTitleBarMainPanel.PanelType _type, string _display, bool _isRegion)
    {
        // The region variant swaps the left bar before setup and always passes one-sided as true.
        // The cached name is only applied when the type is Region_Menu and no inventory panel is
        // open.
        this.normalLeftBar.gameObject.SetActive(false);
        this.regionLeftBar.gameObject.SetActive(true);
        this.isRegion = _isRegion;
        this.cacheRegionMenuName = _display;
        FadeIn(_type, true);
    }
    public void FadeOut()
    {
        // This overload passes durationIn as the out duration, along with the stored delayOut.
        FadeOut(moveValue.durationIn, moveValue.delayOut);
    }
    public void FadeOut(float _duration, float _delay)//แบบปิด
    {
        // Clicks are disabled first, so the sort and accept buttons cannot fire while the bar
        // slides away.
        this.AllowClick(false);
        if (this.itemWeightLabel.gameObject.activeSelf)
        {
            this.itemWeightLabel.gameObject.SetActive(false);
        }
        // Written into moveValue because PlayLeftWidgetOnTween and PlayRightWidgetOnTween read the
        // timing from there, not from parameters.
        this.moveValue.durationOut = _duration;
        this.moveValue.delayOut = _delay;
        PlayOnTween(false);
    }
    #endregion
    #region Click
    public void AllowClick(bool _isAllow)
    {
        // Unity overloads == so a destroyed component compares equal to null. This returns early
        // if the panel was already destroyed by OnCloseFinished.
        if (this == null) { return; }
        this.sortMainButton.AllowClick(_isAllow);
        this.acceptAllInfo.AllowClick(_isAllow);
    }
    #endregion
    private void SetValueOnStart()  //ตั้งค่าความสูงตำแหน่ง
    {
        this.myManager = Singleton<GUIServiceBackgroundManager>.Instance;
        // Copies the out-mark positions into the header groups so the first frame already shows
        // them off-screen, matching the from value of the in tween.
        this.leftHeadMoved.transform.localPosition = new Vector3(this.moveValue.mLeftOut.transform.localPosition.x, this.moveValue.mLeftOut.transform.localPosition.y, this.moveValue.mLeftOut.transform.localPosition.z);
        this.rightHeadMoved.transform.localPosition = new Vector3(this.moveValue.mRightOut.transform.localPosition.x, this.moveValue.mRightOut.transform.localPosition.y, this.moveValue.mRightOut.transform.localPosition.z);
        // Whether an inventory panel is open decides which of the two setup branches runs.
        this.onInventory = this.myManager.InventoryMainPanel != null;
        SetWidgetValueOnStart(this.onInventory);
        // Activated before StartCoroutine, because Unity cannot start a coroutine on an inactive
        // GameObject.
        this.transform.gameObject.SetActive(true);
        // The tween starts only after mDelay seconds; with a delay of 0 it still waits for the
        // next frame.
        StartCoroutine(WaitForDataStreaming(mDelay));
    }
    private IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("Main Fade Process");
    }
    /// <summary>
    /// Resets every container to hidden and then, per panel type, turns on the right counters and
    /// sort button. The sort button is loaded with the filter saved under a type-specific
    /// preference key. Types with no case leave the sort button in whatever state it already had.
    /// </summary>
    private void SetWidgetValueOnStart(bool _isOnInventory)
    {
        this.itemWeightLabel.gameObject.SetActive(false);
        this.bagInventoryPanels.gameObject.SetActive(false);
        this.reputationPanels.gameObject.SetActive(false);
        this.featAndFriendPanels.gameObject.SetActive(false);
        this.luckySlotPanels.gameObject.SetActive(false);
        this.leaderBoardPanels.gameObject.SetActive(false);
        // Localization key for the header. The general branch removes underscores for some types,
        // for example Friend_List becomes FriendList; the inventory branch keeps the raw enum
        // name.
        string name = this.panelType.ToString();
        // Inventory branch: the bag-weight counter is shown for every type, and types only differ
        // in the sort button and the right header.
        if (_isOnInventory)//กำลังอยู้กับหน้ากระเป๋า
        {
            this.bagInventoryPanels.gameObject.SetActive(true);
            this.reputationPanels.gameObject.SetActive(false);
            this.featAndFriendPanels.gameObject.SetActive(false);
            this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Inventory)
            {
                this.sortMainButton.gameObject.SetActive(false);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Musician)
            {
                // The saved sort preference for this screen is read and shown as the button's
                // starting filter.
                GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key);
                SetInitSortButton(_sort);//ระบบการเรียงแบบเลือก
                this.sortMainButton.gameObject.SetActive(true);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Phantomkey)
            {
                GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Inventory_Sort_Key);
                SetInitSortButton(_sort);
                this.sortMainButton.gameObject.SetActive(true);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Baton)
            {
                GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Baton_Inventory_Sort_Key);
                SetInitSortButton(_sort);
                this.sortMainButton.gameObject.SetActive(true);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Misc)
            {
                this.sortMainButton.gameObject.SetActive(false);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Quest)
            {
                this.sortMainButton.gameObject.SetActive(false);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Evolution)
            {
                // Evolution repeats the weight refresh and activation that already ran above, so
                // its result is the same as for any inventory type.
                this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
                this.bagInventoryPanels.gameObject.SetActive(true);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.LevelUp)
            {
                // Hiding the right group only affects visibility; PlayOnTween still tweens it
                // unless the bar is one-sided.
                this.rightHeadMoved.gameObject.SetActive(false);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Consume)
            {
                this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
                this.bagInventoryPanels.gameObject.SetActive(true);
                GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Sacrifice_Sort_Key);
                SetInitSortButton(_sort);
                this.sortMainButton.gameObject.SetActive(true);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Reverse)
            {
                this.rightHeadMoved.gameObject.SetActive(false);
            }
            // In the inventory branch the header uses the plain enum name as its key, underscores
            // included.
            this.headNameLabel.text = Localization.Get(this.panelType.ToString());
        }
        else//ระบบหน้าทั่วไป
        {
            // General branch: containers are cleared again before the per-type switch.
            this.bagInventoryPanels.gameObject.SetActive(false);
            this.featAndFriendPanels.gameObject.SetActive(false);
            this.reputationPanels.gameObject.SetActive(false);
            this.luckySlotPanels.gameObject.SetActive(false);
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.LevelUp)
            {
                this.rightHeadMoved.gameObject.SetActive(false);
            }
            // Types without a case, such as Inventory, SealCard, Option or the Hall types, skip
            // the switch; the Hall types and Region_Menu are handled after it.
            switch (this.panelType)
            {
                case GUIHeadTitleBarMainPanel.PanelType.Band:
                    this.sortMainButton.gameObject.SetActive(false);
                    SetReputation();
                    this.reputationPanels.gameObject.SetActive(true);
                    break;

                // The sort defaults to Times. If a deck panel is open, reputation is shown and the
                // deck key is used. The friend check runs second, so when both panels exist the
                // share key wins and both reputation and bag weight are visible.
                case GUIHeadTitleBarMainPanel.PanelType.Musician:
                    {
                        GUISortFilterTypes _sort = GUISortFilterTypes.Times;
                        if (this.myManager.DeckMainPanel != null)
                        {
                            SetReputation();
                            this.reputationPanels.gameObject.SetActive(true);
                            _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Deck_Sort_Key);
                        }
                        if (this.myManager.FriendMainPanel != null)
                        {
                            this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
                            this.bagInventoryPanels.gameObject.SetActive(true);
                            _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Share_Sort_Key);
                        }
                        SetInitSortButton(_sort);
                        this.sortMainButton.gameObject.SetActive(true);
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Baton:
                    // When the Baton bar is one-sided, nothing is shown and the sort button keeps
                    // its prior state.
                    if (!this.IsOnOneSide)
                    {
                        GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Baton_Deck_Sort_Key);
                        SetInitSortButton(_sort);
                        this.sortMainButton.gameObject.SetActive(true);
                        SetReputation();
                        this.reputationPanels.gameObject.SetActive(true);
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Phantomkey:
                    {
                        GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Deck_Sort_Key);
                        SetInitSortButton(_sort);
                        this.sortMainButton.gameObject.SetActive(true);
                        SetReputation();
                        this.reputationPanels.gameObject.SetActive(true);
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Feat:
                    {
                        this.featAndFriendPanels.gameObject.SetActive(true);
                        GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Feat_Sort_Key);
                        SetInitSortButton(_sort);
                        this.sortMainButton.gameObject.SetActive(true);
                        // The max label shows the fixed text "Feat." instead of a number, but the
                        // red, enlarged colouring still compares the featuring count with
                        // FriendsLimit.
                        this.featuring.SetValueOnFeat(DynamicSingleton<DataManager>.Instance.Featurings.Length, Player.Instance.FriendsLimit, "Feat.");
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Store://ร้านค้า
                    this.sortMainButton.gameObject.SetActive(false);
                    this.luckySlotPanels.gameObject.SetActive(true);
                    // Store uses UpdateChipsRemaining and its lowercase "x" prefix, while
                    // LuckySlot below writes "X " with a space.
                    this.UpdateChipsRemaining();
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Random_Sell:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Melodian:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Coin:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Friends:
                    this.sortMainButton.gameObject.SetActive(false);
                    this.bagInventoryPanels.gameObject.SetActive(false);
                    this.featAndFriendPanels.gameObject.SetActive(true);
                    this.featuring.SetValueOnFeat(Player.Instance.FriendsCount, Player.Instance.FriendsLimit);
                    break;

                // Search_Id shows the friend counter but leaves the sort button untouched.
                case GUIHeadTitleBarMainPanel.PanelType.Search_Id:
                    {
                        this.featAndFriendPanels.gameObject.SetActive(true);
                        this.featuring.SetValueOnFeat(Player.Instance.FriendsCount, Player.Instance.FriendsLimit);
                        name = this.panelType.ToString().Replace("_", string.Empty);
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Friend_List:
                    {
                        this.sortMainButton.gameObject.SetActive(true);
                        GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Friends_Sort_Key);
                        this.SetInitSortButton(_sort);
                        this.bagInventoryPanels.gameObject.SetActive(false);
                        this.featAndFriendPanels.gameObject.SetActive(true);
                        this.featuring.SetValueOnFeat(Player.Instance.FriendsCount, Player.Instance.FriendsLimit);
                        // This case reads FriendMainPanel directly, so it expects the manager to
                        // have a friend panel open. Having a Facebook subpanel hides the sort
                        // button that was just enabled.
                        if (this.myManager.FriendMainPanel.FacebookFriendPanel != null)
                        {
                            this.sortMainButton.gameObject.SetActive(false);
                        }
                        name = this.panelType.ToString().Replace("_", string.Empty);
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Friend_Request:
                    this.sortMainButton.gameObject.SetActive(false);
                    this.bagInventoryPanels.gameObject.SetActive(false);
                    this.featAndFriendPanels.gameObject.SetActive(true);
                    // The accept-all widget routes its click to ReadAcceptAllEvent and is labelled
                    // with the reject_all key.
                    this.acceptAllInfo.onClicked = this.ReadAcceptAllEvent;
                    this.acceptAllInfo.Show(LocalizeRuntimeMenu.Instance.reject_all);
                    this.featuring.SetValueOnFeat(Player.Instance.FriendsCount, Player.Instance.FriendsLimit);
                    name = this.panelType.ToString().Replace("_", string.Empty);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.LuckySlot:
                    this.sortMainButton.gameObject.SetActive(false);
                    this.featAndFriendPanels.gameObject.SetActive(false);
                    this.bagInventoryPanels.gameObject.SetActive(false);
                    this.luckySlotPanels.gameObject.SetActive(true);
                    // The "#,0" format groups thousands with the current culture's separator;
                    // 12345 chips become "X 12,345" under comma grouping.
                    this.chipAmountLabel.text = ("X " + Player.Instance.Chips.ToString("#,0"));
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Consume:
                    {
                        this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
                        this.bagInventoryPanels.gameObject.SetActive(true);
                        GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Sacrifice_Sort_Key);
                        this.SetInitSortButton(_sort);
                        this.sortMainButton.gameObject.SetActive(true);
                    }
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Leader_Board:
                    this.sortMainButton.gameObject.SetActive(false);
                    this.leaderBoardPanels.gameObject.SetActive(true);
                    // Fills the leaderboard with fixed arguments and a placeholder time text, then
                    // makes the label's parent visible.
                    this.leaderBoard.SetValueOnLeaderBoard(2, 8800);
                    this.leaderBoard.remainTimeLabel.text = "??:??:??";
                    this.leaderBoard.remainTimeLabel.transform.parent.gameObject.SetActive(true);
                    // Moves the header label to x = -193, keeping its y and z.
                    this.headNameLabel.transform.localPosition = new Vector3(-193f, this.headNameLabel.transform.localPosition.y, this.headNameLabel.transform.localPosition.z);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Edit_Name:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Contact_Us:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Help_:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Orch:
                    this.sortMainButton.gameObject.SetActive(false);
                    break;

                case PanelType.Gift_Box:
                    this.acceptAllInfo.onClicked = this.ReadAcceptAllEvent;
                    // Passing null makes Show fall back to the accept_all label.
                    this.acceptAllInfo.Show(null);
                    this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
                    this.bagInventoryPanels.gameObject.SetActive(true);
                    break;
            }

            // Hall screens are handled after the switch. Each shows an owned/total counter and
            // loads its saved sort, using First as the fallback filter.
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Musician)
            {
                this.sortMainButton.gameObject.SetActive(true);
                this.countingWeightInfo.SetValue(GUIMoreShowViewHallMusicianPanel.NumberOfCharacter, GUIMoreShowViewHallMusicianPanel.TotalCharacter);
                GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_HallOfOrc_Sort_Key, GUISortFilterTypes.First);
                this.SetInitSortButton(_sort);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Phantomkey)
            {
                this.sortMainButton.gameObject.SetActive(true);
                this.countingWeightInfo.SetValue(GUIMoreShowViewHallPhantomkeyPanel.NumberOfPhantomKey, GUIMoreShowViewHallPhantomkeyPanel.TotalPhantomKey);
                GUISortFilterTypes _sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_HallOfOrc_Sort_Key, GUISortFilterTypes.First);
                this.SetInitSortButton(_sort);
            }
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Hall_Of_Music)
            {
                // Hall_Of_Music shows only the counter and keeps the sort button hidden.
                this.sortMainButton.gameObject.SetActive(false);
                this.countingWeightInfo.SetValue(GUIMoreShowViewHallMusicPanel.NumberOfMusic, GUIMoreShowViewHallMusicPanel.TotalMusic);
            }

            // Region_Menu writes only the region label and never sets headNameLabel.
            if (this.panelType == GUIHeadTitleBarMainPanel.PanelType.Region_Menu)
            {
                this.sortMainButton.gameObject.SetActive(false);
                if (this.isRegion)
                {
                    // For a region the cached name is a localization key; otherwise it is shown as
                    // literal text.
                    this.regionMenuNameLabel.text = Localization.Get(this.cacheRegionMenuName);
                }
                else
                {
                    this.regionMenuNameLabel.text = cacheRegionMenuName;
                }
            }
            else
            {
                // Every other general type localizes name, which may have had its underscores
                // removed above.
                this.headNameLabel.text = Localization.Get(name);
            }
        }
    }
    /// <summary>
    /// Runs one frame after the in tween ends. It shows a quoted per-item weight hint, built as a
    /// quote, space, text, space, quote, only for inventory screens of Musician, Phantomkey, Baton
    /// or Misc. Other types leave the label hidden as set at start.
    /// </summary>
    private void SetItemWeightDisplay(GUIHeadTitleBarMainPanel.PanelType _type)
    {
        if (this.onInventory)
        {
            if (_type == GUIHeadTitleBarMainPanel.PanelType.Musician)
            {
                this.itemWeightLabel.text = ('"' + " " + Localization.Get("Use5Weight") + " " + '"');
                this.itemWeightLabel.gameObject.SetActive(true);
            }
            if (_type == GUIHeadTitleBarMainPanel.PanelType.Phantomkey)
            {
                this.itemWeightLabel.text = ('"' + " " + Localization.Get("Use5Weight") + " " + '"');
                this.itemWeightLabel.gameObject.SetActive(true);
            }
            if (_type == GUIHeadTitleBarMainPanel.PanelType.Baton)
            {
                this.itemWeightLabel.text = ('"' + " " + Localization.Get("Use5Weight") + " " + '"');
                this.itemWeightLabel.gameObject.SetActive(true);
            }
            if (_type == GUIHeadTitleBarMainPanel.PanelType.Misc)
            {
                this.itemWeightLabel.text = ('"' + " " + Localization.Get("Use1Weight") + " " + '"');
                this.itemWeightLabel.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Requires a UIPanel on this same GameObject and sets its draw depth.
    /// </summary>
    public void SetPanel(int _depth)
    {
        this.gameObject.GetComponent<UIPanel>().depth = _depth;
    }
    public bool OnInventoryMenus
    {
        get { return this.onInventory; }
    }
    public bool IsOnOneSide
    {
        get { return this.isOnOneSide; }
    }
    /// <summary>
    /// Returns the first digit of the number's decimal text; for example 472 gives 4 and 9 gives 9.
    /// A negative input starts with '-', which short.Parse rejects with a FormatException.
    /// </summary>
    private int FoundCurrentStatus(int _statusPanel)
    {
        int _value = _statusPanel;
        char[] _array = _value.ToString().ToCharArray();
        string _s = _array[0].ToString();
        int _index = short.Parse(_s);
        return _index;
    }
    /// <summary>
    /// Calls every assigned listener and replays the button's scale pulse after each one. If
    /// neither callback is set, nothing happens, not even the pulse.
    /// </summary>
    private void ReadAcceptAllEvent()
    {
        if (this.onAcceptAllClicked != null)
        {
            this.onAcceptAllClicked();
            this.acceptAllInfo.PlayScaleOnTween();
        }
        if (this.onRejectAllClicked != null)
        {
            this.onRejectAllClicked();
            this.acceptAllInfo.PlayScaleOnTween();
        }
    }
    /// <summary>
    /// Only the left tween is given a finish callback, so open and close completion follow the left
    /// group's timing alone.
    /// </summary>
    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            this.PlayLeftWidgetOnTween(true, this.OnStartFinished);
            if (!this.isOnOneSide)
            {
                this.PlayRightWidgetOnTween(true);
            }
        }
        else
        {
            this.PlayLeftWidgetOnTween(false, this.OnCloseFinished);
            if (!this.isOnOneSide)
            {
                this.PlayRightWidgetOnTween(false);
            }
        }
    }
    private void PlayLeftWidgetOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Old finish handlers are cleared so that, for example, a close does not also rerun the
        // open callback.
        if (this.leftHeadMoved.onFinished.Count > 0) { this.leftHeadMoved.onFinished.Clear(); }
        // Wraps the callback so a null callback is simply ignored when the tween ends.
        EventDelegate.Callback _eventLeft = () => { if (_callback != null) { _callback(); } };
        if (_isFadeIn)
        {
            this.leftHeadMoved.enabled = true;
            this.leftHeadMoved.duration = this.moveValue.durationIn;
            this.leftHeadMoved.delay = this.moveValue.delayIn;
            this.leftHeadMoved.animationCurve = this.moveValue.curveIn;
            // The end points are Transforms, and the tween moves between their positions.
            this.leftHeadMoved.from = this.moveValue.mLeftOut;
            this.leftHeadMoved.to = this.moveValue.mLeftIn;
            // Restarts the tween from its from point, so a FadeOut during an unfinished FadeIn
            // jumps to the in mark before sliding out.
            this.leftHeadMoved.ResetToBeginning();
        }
        else
        {
            this.leftHeadMoved.enabled = true;
            this.leftHeadMoved.duration = this.moveValue.durationOut;
            this.leftHeadMoved.delay = this.moveValue.delayOut;
            this.leftHeadMoved.animationCurve = this.moveValue.curveOut;
            this.leftHeadMoved.from = this.moveValue.mLeftIn;
            this.leftHeadMoved.to = this.moveValue.mLeftOut;
            this.leftHeadMoved.ResetToBeginning();
        }
        // The handler is added after the reset, so it fires at the end of this run.
        this.leftHeadMoved.AddOnFinished(_eventLeft);
    }
    /// <summary>
    /// Same timing as the left group, with no finish callback.
    /// </summary>
    private void PlayRightWidgetOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            this.rightHeadMoved.enabled = true;
            this.rightHeadMoved.duration = this.moveValue.durationIn;//เวลาเล่น
            this.rightHeadMoved.delay = this.moveValue.delayIn;//เวลาดีเลย์
            this.rightHeadMoved.animationCurve = this.moveValue.curveIn;
            this.rightHeadMoved.from = this.moveValue.mRightOut;
            this.rightHeadMoved.to = this.moveValue.mRightIn;
            this.rightHeadMoved.ResetToBeginning();
        }
        else
        {
            this.rightHeadMoved.enabled = true;
            this.rightHeadMoved.duration = this.moveValue.durationOut;
            this.rightHeadMoved.delay = this.moveValue.delayOut;
            this.rightHeadMoved.animationCurve = this.moveValue.curveOut;
            this.rightHeadMoved.from = this.moveValue.mRightIn;
            this.rightHeadMoved.to = this.moveValue.mRightOut;
            this.rightHeadMoved.ResetToBeginning();
        }
    }
    /// <summary>
    /// Hands off to a coroutine so the hint and the listener run after the frame finishes, not
    /// inside the tween's finish event.
    /// </summary>
    private void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }
    private IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        SetItemWeightDisplay(this.panelType);
        if (this.onStartFinished != null)
        {
            this.onStartFinished();
        }
    }
    /// <summary>
    /// The listener runs while the panel still exists. Unity's Destroy takes effect at the end of
    /// the frame, so the object is still usable for the rest of the frame.
    /// </summary>
    private void OnCloseFinished()
    {
        if (this.onCloseFinished != null)
        {
            this.onCloseFinished();
        }
        Destroy(this.gameObject);
    }
    /// <summary>
    /// Slides the sort button from its in mark to its out mark and deactivates it when the tween
    /// finishes.
    /// </summary>
    public void SortButtonFadeToHide()
    {
        if (this.sortButtonMove.onFinished.Count > 0) { this.sortButtonMove.onFinished.Clear(); }
        // Activated first because an inactive object's tween would not update.
        this.sortButtonMove.gameObject.SetActive(true);
        this.sortButtonMove.enabled = true;
        this.sortButtonMove.duration = this.sortValue.duration;
        this.sortButtonMove.delay = this.sortValue.delay;
        this.sortButtonMove.animationCurve = this.sortValue.curve;
        this.sortButtonMove.from = this.sortValue.mMarkIn;
        this.sortButtonMove.to = this.sortValue.mMarkOut;
        this.sortButtonMove.ResetToBeginning();
        EventDelegate.Callback _event = () => { this.sortButtonMove.gameObject.SetActive(false); };
        this.sortButtonMove.AddOnFinished(_event);
    }
    /// <summary>
    /// No finish handler is added. Clearing the list removes any pending hide handler, so a hide
    /// still running cannot deactivate the button after it is shown again.
    /// </summary>
    public void SortButtonFadeToShow()
    {
        this.sortButtonMove.gameObject.SetActive(true);
        if (this.sortButtonMove.onFinished.Count > 0) { this.sortButtonMove.onFinished.Clear(); }
        this.sortButtonMove.enabled = true;
        this.sortButtonMove.duration = this.sortValue.duration;
        this.sortButtonMove.delay = this.sortValue.delay;
        this.sortButtonMove.animationCurve = this.sortValue.curve;
        this.sortButtonMove.from = this.sortValue.mMarkOut;
        this.sortButtonMove.to = this.sortValue.mMarkIn;
        this.sortButtonMove.ResetToBeginning();
    }
    /// <summary>
    /// A null source counts as 0 reputation. The maximum is the player's total unless the open deck
    /// uses a fixed cost; for example 30 against a fixed cost of 25 turns the current value red and
    /// enlarged.
    /// </summary>
    public void OnReputationChange(GUIIReduceReputation _value)
    {
        int _curRep = (_value != null) ? _value.Reputation : 0;
        int _maxRep = Player.Instance.TotalReputation;
        //สำหรับในเมนูเลือกการ์ดแบบระบบพิเศษ
        if (Singleton<GUIServiceBackgroundManager>.Instance.DeckMainPanel != null
            && Singleton<GUIServiceBackgroundManager>.Instance.DeckMainPanel.IsFixedCost)
        {
            _maxRep = Singleton<GUIServiceBackgroundManager>.Instance.DeckMainPanel.FixedCost;
        }
        this.reputationDeck.SetValueOnReputation(_curRep, _maxRep);
    }
    private void SetReputation()
    {
        // Uses the manager's current reputation source, which may be null and then shows 0.
        OnReputationChange(Singleton<GUIServiceBackgroundManager>.Instance.ReduceReputation);
    }


    /// <summary>
    /// Refreshes the bag counter and its over-limit colouring from the current inventory weight.
    /// </summary>
    public void UpdateInventoryWeight()
    {
        this.bagInventory.SetValueOnBagSlot(DynamicSingleton<DataManager>.Instance.Inventory.GetWeight(), Player.Instance.MaxWeight);
    }
    public void UpdateChipsRemaining()
    {
        // Lowercase "x" with no space, unlike the LuckySlot setup.
        this.chipAmountLabel.text = ("x" + Player.Instance.Chips.ToString("#,0"));
    }
    public void UpdateFriendWeight()
    {
        this.featuring.SetValueOnFeat(Player.Instance.FriendsCount, Player.Instance.FriendsLimit);
    }
    /// <summary>
    /// The button's play animation runs only when a listener exists, and always before that
    /// listener.
    /// </summary>
    private void OnSortButtonClick()
    {
        if (this.onSortButtonClicked != null)
        {
            this.sortMainButton.Play();
            this.onSortButtonClicked();
        }
    }
    private void SetInitSortButton(GUISortFilterTypes _sortType)
    {
        // Registers OnSortButtonClick as the button's click handler along with the starting
        // filter.
        this.sortMainButton.SetInit(_sortType, this.OnSortButtonClick);
    }
    public void SetSortButtonName(GUISortFilterTypes _type)
    {
        this.sortMainButton.SetNameChanged(_type);
    }

    /// <summary>
    /// Disables clicks and spawns the sort menu as a child on this object's layer. The callback
    /// renames the sort button only when the result reports a chosen sort, and always forwards the
    /// result. This method does not re-enable clicks; AllowClick(true) has to be called elsewhere.
    /// </summary>
    public void OpenSortPanel(List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres, Action<GUISortResultData> _callback, int _deck = 0)
    {
        this.AllowClick(false);
        GUISortMainPanel _sortMenu = FunctionBeta.CreatePrefab<GUISortMainPanel>(msgSortMainPrefab, this.gameObject);
        // NGUITools.SetLayer applies the layer to the whole spawned hierarchy, so the menu renders
        // with this bar's camera.
        NGUITools.SetLayer(_sortMenu.gameObject, this.gameObject.layer);
        _sortMenu.FadeIn(_characters, _sort, _musicianTypes, _genres, _deck);
        _sortMenu.onSortCallback = (GUISortResultData result) =>
        {
            if (result.IsSelectedSort)
            {
                Debug.Log("Result :" + result.Characters.Count);
                this.sortMainButton.SetNameChanged(result.SortFilter);
            }
            _callback(result);
        };
    }
    /// <summary>
    /// Character variant without a genre filter; otherwise it behaves like the overload above.
    /// </summary>
    public void OpenSortPanel(List<Character> _characters, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Action<GUISortResultData> _callback)
    {
        this.AllowClick(false);
        GUISortMainPanel _sortMenu = FunctionBeta.CreatePrefab<GUISortMainPanel>(msgSortMainPrefab, this.gameObject);
        NGUITools.SetLayer(_sortMenu.gameObject, this.gameObject.layer);
        _sortMenu.FadeIn(_characters, _sort, _musicianTypes);
        _sortMenu.onSortCallback = (GUISortResultData result) =>
        {
            if (result.IsSelectedSort)
            {
                Debug.Log("Result :" + result.Characters.Count);
                this.sortMainButton.SetNameChanged(result.SortFilter);
            }
            _callback(result);
        };
    }
    /// <summary>
    /// Baton variant; the result's Batons list is what gets logged.
    /// </summary>
    public void OpenSortPanel(List<Baton> _batons, GUISortFilterTypes _sort, Action<GUISortResultData> _callback, int _deck = 0)
    {
        this.AllowClick(false);
        GUISortMainPanel _sortMenu = FunctionBeta.CreatePrefab<GUISortMainPanel>(msgSortMainPrefab, this.gameObject);
        NGUITools.SetLayer(_sortMenu.gameObject, this.gameObject.layer);
        _sortMenu.FadeIn(_batons, _sort, _deck);
        _sortMenu.onSortCallback = (GUISortResultData result) =>
        {
            if (result.IsSelectedSort)
            {
                Debug.Log("Result :" + result.Batons.Count);
                this.sortMainButton.SetNameChanged(result.SortFilter);
            }
            _callback(result);
        };
    }


    /// <summary>
    /// PhantomKey variant. The deck index is required here, and the hall flag is passed through to
    /// the menu.
    /// </summary>
    public void OpenSortPanel(List<PhantomKey> _phantomkeys, GUISortFilterTypes _sort, Action<GUISortResultData> _callback, int _deck, bool _isHallOfOrch = false)
    {
        this.AllowClick(false);
        GUISortMainPanel _sortMenu = FunctionBeta.CreatePrefab<GUISortMainPanel>(msgSortMainPrefab, this.gameObject);
        NGUITools.SetLayer(_sortMenu.gameObject, this.gameObject.layer);
        _sortMenu.FadeIn(_phantomkeys, _sort, _deck, _isHallOfOrch);
        _sortMenu.onSortCallback = (GUISortResultData result) =>
        {
            if (result.IsSelectedSort)
            {
                Debug.Log("Result :" + result.Phantomkeys.Count);
                this.sortMainButton.SetNameChanged(result.SortFilter);
            }
            _callback(result);
        };
    }

    /// <summary>
    /// Friend list variant with instrument and genre filters and no deck index.
    /// </summary>
    public void OpenSortPanel(List<FriendData> _friends, GUISortFilterTypes _sort, MusicalInstrument _musicianTypes, Genre _genres, Action<GUISortResultData> _callback)
    {
        this.AllowClick(false);
        GUISortMainPanel _sortMenu = FunctionBeta.CreatePrefab<GUISortMainPanel>(msgSortMainPrefab, this.gameObject);
        NGUITools.SetLayer(_sortMenu.gameObject, this.gameObject.layer);
        _sortMenu.FadeIn(_friends, _sort, _musicianTypes, _genres);
        _sortMenu.onSortCallback = (GUISortResultData result) =>
        {
            if (result.IsSelectedSort)
            {
                Debug.Log("Result :" + result.Friends.Count);
                this.sortMainButton.SetNameChanged(result.SortFilter);
            }
            _callback(result);
        };
    }
    //Inner Class
    [Serializable]
    public class InnerMoveRecord
    {
        /// <summary>
        /// Durations and delays are in seconds. The four Transforms are the tween end marks: out
        /// marks are off-screen and in marks are the resting positions.
        /// </summary>
        public float durationIn = 0f;
        public float durationOut = 0f;
        public AnimationCurve curveIn = null;
        public AnimationCurve curveOut = null;
        public float delayIn = 0f;
        public float delayOut = 0f;
        public Transform mLeftOut = null;
        public Transform mLeftIn = null;
        public Transform mRightIn = null;
        public Transform mRightOut = null;
    }
    /// <summary>
    /// Bag weight counter. It keeps the last values it was given and turns the current value red
    /// and enlarged when it is over the limit.
    /// </summary>
    [Serializable]
    public class InnerBagInventory
    {
        public UILabel currentLabel = null;
        public UILabel maxLabel = null;

        private int currentBag = 0;
        private int maxBag = 0;

        public int CurrentBag
        {
            get { return this.currentBag; }
        }
        public int MaxBag
        {
            get { return this.maxBag; }
        }
        /// <summary>
        /// Only a value strictly above the maximum is flagged: 120 of 100 turns red at size 36,
        /// while 100 of 100 stays white at size 27.
        /// </summary>
        public void SetValueOnBagSlot(int _current, int _max)
        {
            this.currentBag = _current;
            this.maxBag = _max;
            string bagFormat = _current.ToString("#,0");
            string maxFormat = _max.ToString("#,0");
            this.currentLabel.text = bagFormat;
            this.maxLabel.text = maxFormat;
            int nonSize = 27;
            int orangeSize = 36;
            if (_current > _max)
            {
                this.currentLabel.color = Color.red;
                this.currentLabel.fontSize = orangeSize;
            }
            else
            {
                this.currentLabel.color = Color.white;
                this.currentLabel.fontSize = nonSize;
            }
        }
    }
    /// <summary>
    /// Reputation counter with the same over-limit colouring as the bag counter, but it stores no
    /// values.
    /// </summary>
    [Serializable]
    public class InnerReputation
    {
        public UILabel currentLabel = null;
        public UILabel maxLabel = null;

        public void SetValueOnReputation(int _currentRep, int _maxRep)
        {
            string curRepFormat = _currentRep.ToString("#,0");
            string maxRepFormat = _maxRep.ToString("#,0");
            this.currentLabel.text = curRepFormat;
            this.maxLabel.text = maxRepFormat;
            int nonSize = 27;
            int orangeSize = 36;
            if (_currentRep > _maxRep)
            {
                this.currentLabel.color = Color.red;
                this.currentLabel.fontSize = orangeSize;
            }
            else
            {
                this.currentLabel.color = Color.white;
                this.currentLabel.fontSize = nonSize;
            }
        }
    }
    [Serializable]
    public class InnerFeat
    {
        public UILabel currentLabel = null;
        public UILabel maxLabel = null;

        /// <summary>
        /// A non-empty maxText replaces the numeric maximum in the label, but the colour test still
        /// compares the two numbers.
        /// </summary>
        public void SetValueOnFeat(int _curFriend, int _maxFriend, string maxText = null)
        {
            string curFeatFormat = _curFriend.ToString("#,0");
            this.currentLabel.text = curFeatFormat;
            if (string.IsNullOrEmpty(maxText))
            {
                string maxFeatFormat = _maxFriend.ToString("#,0");
                this.maxLabel.text = maxFeatFormat;
            }
            else
            {
                this.maxLabel.text = maxText;
            }
            int nonSize = 27;
            int orangeSize = 36;
            if (_curFriend > _maxFriend)
            {
                this.currentLabel.color = Color.red;
                this.currentLabel.fontSize = orangeSize;
            }
            else
            {
                this.currentLabel.color = Color.white;
                this.currentLabel.fontSize = nonSize;
            }
        }
    }
    /// <summary>
    /// End marks and timing for the sort button slide; the duration defaults to 0.35 seconds.
    /// </summary>
    [Serializable]
    public class InnerSortValue
    {
        public Transform mMarkIn = null;
        public Transform mMarkOut = null;
        public AnimationCurve curve = null;
        public float delay = 0f;
        public float duration = 0.35f;
    }
    [Serializable]
    public class InnerLeaderboard
    {
        public UISprite cupSprite = null;
        public UISprite[] notesSprite = null;
        public UILabel rankLabel = null;
        public UILabel remainTimeLabel = null;
        /// <summary>
        /// Overwritten by SetValueOnLeaderBoard with the value passed as _remainMillisec.
        /// </summary>
        public int remainTimes = 3600;

        public void SetValueOnLeaderBoard(int _rank, int _remainMillisec)
        {
            GUISpriteNameResident _myNames = GUISpriteNameResident.Instance;
            this.cupSprite.spriteName = _myNames.LB_Cup_Stone;
            string curRank = _rank.ToString("#,0");
            this.rankLabel.text = curRank;
            this.remainTimes = _remainMillisec;
            // The note count is fixed at 2 regardless of the arguments.
            SetNoteStamina(2);
        }
        /// <summary>
        /// The first _remain note sprites turn yellow and the rest get the dropped sprite; with 5
        /// sprites and 2 remaining, indices 0 and 1 are yellow.
        /// </summary>
        private void SetNoteStamina(int _remain)
        {
            GUISpriteNameResident _myNames = GUISpriteNameResident.Instance;
            for (int i = 0; i < this.notesSprite.Length; i++)
            {
                if (i < _remain)
                {
                    this.notesSprite[i].spriteName = _myNames.LB_Note_Yellow;
                }
                else
                {
                    //โน๊ตว่าง
                    this.notesSprite[i].spriteName = _myNames.LB_Note_Droped;
                }
            }
        }
    }
    /// <summary>
    /// Base for title-bar info widgets that are shown with a value of type T, closed, and enabled
    /// or disabled for clicks. Owners set onClicked to receive clicks.
    /// </summary>
    public abstract class InnerBaseTitleInfo<T>
    {
        public Transform infoPanels = null;
        public Action onClicked = null;
        public abstract void Show(T _value);
        public abstract void Close();
        /// <summary>
        /// ใช้เพื่อระบบอนุญาตให้คลิ๊กได้
        /// </summary>
        public abstract void AllowClick(bool _isAllow);
    }
    /// <summary>
    /// Accept or reject-all button. Show localizes the label, wires the click and makes the panel
    /// visible.
    /// </summary>
    [Serializable]
    public class InnerAcceptValue : InnerBaseTitleInfo<string>
    {
        public TweenScale scaler = null;
        public GUIPingpongScaleValue scaleVal = null;
        public GUIOnButtonItemSelected button = null;
        public UILabel nameLabel = null;
        public override void Show(string _value)
        {
            if (!string.IsNullOrEmpty(_value))
            {
                this.nameLabel.text = Localization.Get(_value);
            }
            else
            {
                this.nameLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.accept_all);
            }
            // Assigned rather than added, so calling Show again does not stack click handlers.
            this.button.onClick = this.OnItemClick;
            this.infoPanels.gameObject.SetActive(true);
        }
        public override void Close()
        {
            this.infoPanels.gameObject.SetActive(false);
        }
        public override void AllowClick(bool _isAllow)
        {
            this.button.AllowClick(_isAllow);
        }
        public void OnItemClick()
        {
            if (this.onClicked != null) { this.onClicked(); }
        }
        /// <summary>
        /// Restarts a scale pulse from scaleVal. SetOnFinished replaces the finish handlers, so
        /// only the latest callback runs.
        /// </summary>
        public void PlayScaleOnTween(Action _callback = null)
        {
            if (this.scaler.onFinished.Count > 0) { this.scaler.onFinished.Clear(); }
            EventDelegate.Callback _event = () => { if (_callback != null) { _callback(); } };
            this.scaler.duration = this.scaleVal.duration;
            this.scaler.delay = this.scaleVal.delay;
            this.scaler.animationCurve = this.scaleVal.curve;
            this.scaler.from = this.scaleVal.from;
            this.scaler.to = this.scaleVal.to;
            this.scaler.enabled = true;
            this.scaler.ResetToBeginning();
            this.scaler.SetOnFinished(_event);
        }
    }
    /// <summary>
    /// Owned/total counter for the hall screens; for example 1234 and 2000 show "1,234/2,000" under
    /// comma grouping.
    /// </summary>
    [Serializable]
    public class InnerCountingWeightInfo
    {
        public Transform infoPanels = null;
        public UILabel countingWeightLabel = null;

        public void SetValue(int _current, int _max)
        {
            string curFormat = _current.ToString("#,0");
            string maxFormat = _max.ToString("#,0");
            this.countingWeightLabel.text = (curFormat + "/" + maxFormat);
            this.infoPanels.gameObject.SetActive(true);
        }
        public void Close()
        {
            this.infoPanels.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Member names double as localization keys through ToString, with underscores removed for a
    /// few types, so renaming a member also changes the text key it looks up.
    /// </summary>
    public enum PanelType
    {
        Band,
        Inventory,
        Musician,
        Phantomkey,
        Baton,
        Feat,
        Misc,
        Quest,
        Evolution,
        LevelUp,
        Reverse,

        Friends,
        Friend_List,
        Friend_Request,

        Store,
        Melodian,
        Coin,
        SealCard,
        Tutorials,

        More,
        LuckySlot,
        Consume,
        Leader_Board,
        Random_Sell,
        Option,
        Sound,
        Language,
        Edit_Name,
        Contact_Us,
        Help_,
        Developed,
        Hall_Of_Orch,
        Search_Id,
        Gift_Box,

        Region_Menu,
        Hall_Of_Musician,
        Hall_Of_Phantomkey,
        Hall_Of_Music,
    }
}
