/*
 * Runs a modal message box that shows one of several panel kinds, picked by which FadeIn overload
 * is called. Each overload fills the matching serialized inner panel, records the panel type and
 * the context the box was opened from, then calls SetValueOnStart. SetValueOnStart resets the
 * tween start states, builds the button row through SetButton and, after a short Invoke delay,
 * plays the scale, alpha and backdrop tweens. When the scale tween ends, a coroutine wires the
 * backdrop tap and enables clicks. Button presses report through onSelect, and FadeOut reverses
 * the tweens and destroys the box.
 */
using System;
using System.Collections;

using UnityEngine;

public class GUIMsgMainTextBox : MonoBehaviour
{
    #region Enumerations

    /// <summary>
    /// Kind of content the box is showing. FadeIn sets it, and SetButton, SwitchingBookmarkStickOn
    /// and NotifyOnProfileButton branch on it. Values start at 0 and count up in declaration order.
    /// </summary>
    public enum MsgPanelType
    {
        Musician = 0,
        Baton,
        Phantomkey,
        Friend,
        Item,
        AlertDialog,
        Warning,
        RandomShop
    }

    /// <summary>
    /// Context the box was opened from. With the panel type, it picks which button set SetButton
    /// builds and where the grid sits.
    /// </summary>
    public enum ChildOfType
    {
        Inventory = 0,
        Band,
        Result,
        Feat,
        Hall_Of_Orc
    }

    #endregion

    /// <summary>
    /// Tweens the backdrop alpha between backdropAlphaVal.start and end on fade-in, and in reverse
    /// on fade-out.
    /// </summary>
    public TweenAlpha backdropAlpher;
    /// <summary>
    /// Full-screen backdrop button. Its onClick is only wired to OnTouchScreenToBack once the open
    /// animation has finished, and AllowClick toggles it together with the message buttons.
    /// </summary>
    public GUIOnButtonItemSelected btnBlur;
    /// <summary>
    /// Parent of the generated buttons. SetButton rewrites its position, arrangement, cell size and
    /// maxPerLine for each panel, then calls Reposition.
    /// </summary>
    public UIGrid buttonGrid;

    public UnityEngine.GameObject msgButtonPrefab;

    /// <summary>
    /// Buttons built by SetButton for the current panel, in the order of that panel's type list.
    /// GetMsgButtonPos, AllowClick, LockButton, UnlockButton, SwitchingBookmarkButton and
    /// FoundTargetButton all walk this array.
    /// </summary>
    private GUIButtonMsgTextbox[] msgButtons;
    private GUIMsgMainTextBox.MsgPanelType msgPanelType;

    private GUIMsgMainTextBox.ChildOfType mChildOfType;

    /// <summary>
    /// Scales the main box from mainScaleVal.start up to Vector3.one on open, and from one to
    /// mainScaleVal.end on close. Its finished callback drives OnStartFinished and OnCloseFinished.
    /// </summary>
    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;

    /// <summary>
    /// Timing, curves and start/end values for the three fade tweens. SetValueOnStart applies the
    /// start values before the box is shown, so the first visible frame matches the tweens' from
    /// values.
    /// </summary>
    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal;
    public GUIAlphaValue backdropAlphaVal;

    #region Inner Classes

    /// <summary>
    /// Musician panel. It forwards display, bookmark and band state to the note slot and adds a
    /// sale price and an inventory bonus line.
    /// </summary>
    [Serializable]
    public class InnerMusicianInfo : InnerBaseInfoPanels, InnerInfoInterface<Character>
    {
        #region Instance Variables

        public UILabel priceLabel;

        public GUIMsgTextboxMusicianNoteSlot slot;

        public UILabel bonusLabel;

        /// <summary>
        /// Raised through OnImagePress when the slot image is pressed. FadeIn assigns it after
        /// SetValue, which still works because the slot calls OnImagePress and this field is read
        /// only at press time.
        /// </summary>
        public System.Action<Character> onPressed;

        /// <summary>
        /// Number of characters passed to GUILimitText.Get for the bonus description before it is
        /// upper-cased.
        /// </summary>
        public int maxBonusTextLength = 32;

        #endregion

        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region InnerInfoInterface Implemented Methods

        /// <summary>
        /// Fills the slot, then writes the sell price with thousands grouping and an " oz" suffix.
        /// For example, Sell = 12500 shows "12,500 oz" under a culture that groups with commas. A
        /// character with no InventoryBuff gets a fixed fallback text in place of a description.
        /// </summary>
        public void SetValue(Character _character, UnityEngine.Sprite _image, int _deck)
        {
            slot.SetValueOnMusicianSlot(_character, _image, _deck);
            priceLabel.text = _character.Sell.ToString("#,0") + " oz";

            string bonusDesc = _character.InventoryBuff != null ? _character.InventoryBuff.Description : "don't have any bonus";
            bonusLabel.text = GUILimitText.Get(bonusDesc, maxBonusTextLength).ToUpper();

            slot.onPressed = OnImagePress;
        }

        /// <summary>
        /// Hall of Orc variant. It reuses SetValue with a fixed deck value of 100, then hides the
        /// price label and both genre sprites, so this view shows no price or genre.
        /// </summary>
        public void SetValueOnHallOfOrc(Character _character, UnityEngine.Sprite _image)
        {
            SetValue(_character, _image, 100);
            priceLabel.gameObject.SetActive(false);
            slot.typeGenreCircleSprite.gameObject.SetActive(false);
            slot.typeGenreSprite.gameObject.SetActive(false);
        }

        /// <summary>
        /// Enables or disables clicking on the slot image. The outer AllowPress calls this for
        /// every slot-backed panel at once.
        /// </summary>
        public void AllowPress(bool _isAllow)
        {
            slot.AllowClick(_isAllow);
        }

        public void OnImagePress(Character _value)
        {
            if (onPressed != null)
                onPressed(_value);
        }

        /// <summary>
        /// Value, Image, IsInBand, IsBookmark and IsOnFeat read straight from the slot, so they
        /// reflect whatever the slot last received. Setting IsBookmark writes through to the slot.
        /// </summary>
        public Character Value { get { return slot.Value; } }

        public UnityEngine.Sprite Image { get { return slot.Image; } }

        public bool IsInBand { get { return slot.IsInBand; } }

        public bool IsBookmark { get { return slot.IsBookmark; } set { slot.IsBookmark = value; } }

        public bool IsOnFeat {
            get {
                return slot.IsOnFeat;
            }
        }
        #endregion
    }

    /// <summary>
    /// Baton panel. It has the same shape as the musician panel but has no bonus line or Hall of
    /// Orc variant.
    /// </summary>
    [Serializable]
    public class InnerBatonInfo : InnerBaseInfoPanels, InnerInfoInterface<Baton>
    {
        #region Instance Variables

        public UILabel priceLabel;

        public GUIMsgTextboxBatonNoteSlot slot;

        public System.Action<Baton> onPressed;

        #endregion

        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region InnerInfoInterface Implemented Methods

        /// <summary>
        /// Fills the baton slot and the price label in the same "#,0 oz" form as the musician
        /// panel. It routes slot presses through OnImagePress so onPressed can be assigned later.
        /// </summary>
        public void SetValue(Baton _baton, UnityEngine.Sprite _image, int _deck)
        {
            slot.SetValueOnBatonSlot(_baton, _image, _deck);
            priceLabel.text = _baton.Sell.ToString("#,0") + " oz";
            slot.onPressed = OnImagePress;
        }

        public void OnImagePress(Baton _value)
        {
            if (onPressed != null)
                onPressed(_value);
        }

        public void AllowPress(bool _isAllow)
        {
            slot.AllowClick(_isAllow);
        }

        public Baton Value { get { return slot.Value; } }

        public UnityEngine.Sprite Image { get { return slot.Image; } }

        public bool IsInBand { get { return slot.IsInBand; } }

        public bool IsBookmark { get { return slot.IsBookmark; } set { slot.IsBookmark = value; } }

        #endregion
    }

    /// <summary>
    /// Phantom key panel. Its Value also feeds the lock rules in SetButton: durability for Select
    /// and buffs for Consume.
    /// </summary>
    [Serializable]
    public class InnerPhantomkeyInfo : InnerBaseInfoPanels, InnerInfoInterface<PhantomKey>
    {
        #region Instance Variables

        public UILabel priceLabel;

        public GUIMsgTextboxPhantomkeyNoteSlot slot;

        public System.Action<PhantomKey> onPressed;

        #endregion

        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region InnerInfoInterface Implemented Methods

        public void SetValue(PhantomKey _phantomkey, UnityEngine.Sprite _image, int _deck)
        {
            slot.SetValueOnPhantomkeySlot(_phantomkey, _image, _deck);
            priceLabel.text = _phantomkey.Sell.ToString("#,0") + " oz";
            slot.onPressed = OnImagePress;
        }

        /// <summary>
        /// Hall of Orc variant. It passes the same fixed deck value of 100 as the musician version
        /// and hides only the price label.
        /// </summary>
        public void SetValueOnHallOfOrc(PhantomKey _phantomkey, UnityEngine.Sprite _image)
        {
            SetValue(_phantomkey, _image, 100);
            priceLabel.gameObject.SetActive(false);
        }

        public void OnImagePress(PhantomKey _value)
        {
            if (onPressed != null)
                onPressed(_value);
        }

        public void AllowPress(bool _isAllow)
        {
            slot.AllowClick(_isAllow);
        }

        public PhantomKey Value { get { return slot.Value; } }

        public UnityEngine.Sprite Image { get { return slot.Image; } }

        public bool IsInBand { get { return slot.IsInBand; } }

        public bool IsBookmark { get { return slot.IsBookmark; } set { slot.IsBookmark = value; } }

        #endregion
    }

    /// <summary>
    /// Friend panel. Its slot shows the friend, and the label asks for confirmation using the
    /// friend's username.
    /// </summary>
    [Serializable]
    public class InnerFriendInfo : InnerBaseInfoPanels, InnerInfoInterface<FriendData>
    {
        #region Instance Variables

        public UILabel confirmLabel;

        public GUIMsgTextboxFriendNoteSlot slot;

        public System.Action<FriendData> onPressed;

        #endregion

        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region InnerInfoInterface Implemented Methods

        /// <summary>
        /// The deck argument is ignored here. The localized confirmation text has its "{name}"
        /// placeholder replaced with the username, so a template without that placeholder is shown
        /// unchanged.
        /// </summary>
        public void SetValue(FriendData _friend, UnityEngine.Sprite _image, int _deck)
        {
            slot.SetValueOnFriendNoteSlot(_friend, _image);
            confirmLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.add_friend_conf_text).Replace("{name}", _friend.username);
            slot.onPressed = OnImagePress;
        }

        public void OnImagePress(FriendData _value)
        {
            if (onPressed != null)
                onPressed(_value);
        }

        public void AllowPress(bool _isAllow)
        {
            slot.AllowClick(_isAllow);
        }

        public FriendData Value { get { return slot.Value; } }

        public UnityEngine.Sprite Image { get { return slot.Image; } }

        /// <summary>
        /// Always false, because a friend entry never counts as a band member for the Sell lock
        /// rules.
        /// </summary>
        public bool IsInBand { get { return false; } }

        public bool IsBookmark { get { return slot.IsBookmark; } set { slot.IsBookmark = value; } }

        #endregion
    }

    /// <summary>
    /// Item panel. Unlike the other slot panels it fills its own labels and sprite directly, and it
    /// keeps the item, the stage summary and a minimize count for the sell flow.
    /// </summary>
    [Serializable]
    public class InnerItemInfo : InnerBaseInfoPanels
    {
        #region Instance Variables

        public UnityEngine.Transform itemNotePanels;

        public UILabel notePriceLabel;
        public UILabel noteNameLabel;
        public UI2DSprite noteProfileImage2dSprite;
        public UILabel noteDetailLabel;
        public UILabel noteQuantityLabel;

        /// <summary>
        /// Non-null when the item is shown from a stage result; SetValueOnNoteDetail then shows a
        /// quantity of 1.
        /// </summary>
        private StagePassedSummary mStagePassed;
        private ItemGroup mItem;
        /// <summary>
        /// Count passed in from FadeIn. When it is positive, the outer FadeIn points the sell pad
        /// at this panel's note panels, and MinimizeItemPiece exposes it.
        /// </summary>
        private int minimizePiece;

        public int noteMaxNameTextLength = 13;
        public int noteMaxDetailTextLength = 108;

        #endregion

        /// <summary>
        /// Stores the context fields first, because SetValueOnNoteDetail reads mStagePassed to
        /// decide the shown quantity.
        /// </summary>
        public void SetValue(ItemGroup _item, UnityEngine.Sprite _image, StagePassedSummary _stagePassed, int _minimize)
        {
            mStagePassed = _stagePassed;
            mItem = _item;
            minimizePiece = _minimize;

            SetValueOnNoteDetail(_item, _image);
        }

        #region Inner InfoPanel Methods

        /// <summary>
        /// Price is the per-unit sell value, for example 300 shows "300 OZ/UNIT". Name and
        /// description are each cut with GUILimitText.Get to 13 and 108 characters by default, then
        /// upper-cased, and the name is forced to black.
        /// </summary>
        private void SetValueOnNoteDetail(ItemGroup _item, UnityEngine.Sprite _image)
        {
            notePriceLabel.text = _item.itemDetails.sell.ToString("#,0") + " OZ/UNIT";

            noteProfileImage2dSprite.sprite2D = _image;

            noteNameLabel.text = GUILimitText.Get(_item.itemDetails.name, noteMaxNameTextLength).ToUpper();
            noteNameLabel.color = Color.black;

            noteDetailLabel.text = GUILimitText.Get(_item.itemDetails.description, noteMaxDetailTextLength).ToUpper();

            // The label shows the owned count, except in the result context, where it always shows
            // 1 whatever _item.number holds.
            int money = _item.number;
            if (mStagePassed != null)
                money = 1;
            noteQuantityLabel.text = money.ToString("#,0");

            itemNotePanels.gameObject.SetActive(true);
        }

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        public ItemGroup Value { get { return mItem; } }
        public UnityEngine.Sprite Image { get { return noteProfileImage2dSprite.sprite2D; } }

        public int MinimizePiece { get { return minimizePiece; } set { minimizePiece = value; } }
    }

    /// <summary>
    /// Pair of local y positions a sell-pad panel moves between: end when the pad opens, start when
    /// it closes.
    /// </summary>
    [Serializable]
    public class InnerSellPadPosition
    {
        public float start;
        public float end;
    }

    /// <summary>
    /// Numeric sell pad for items. While the pad scales in or out, it also slides the item info and
    /// button panels vertically, and it tracks whether the pad is fully open.
    /// </summary>
    [Serializable]
    public class InnerSellPad : InnerBaseInfoPanels
    {
        #region Instance Variables

        public GUISellInputPadTextbox sellPad;

        public UnityEngine.Transform itemInfoPanels;
        public UnityEngine.Transform buttonPanels;

        public InnerSellPadPosition itemInfoMoveVal;
        public InnerSellPadPosition buttonPanelsMoveVal;

        /// <summary>
        /// Added to the target panels on first use and reused after that, so repeated open and
        /// close calls never stack TweenPosition components.
        /// </summary>
        private TweenPosition itemInfoMover;
        private TweenPosition buttonPanelsMover;

        /// <summary>
        /// Set true only when the pad reports its open animation finished, and false only when the
        /// close finishes. It stays unchanged while either animation runs.
        /// </summary>
        private bool isActivated;

        public System.Action onStartFinished;
        public System.Action onCloseFinished;

        #endregion

        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region Sell Pad Methods

        /// <summary>
        /// Collapses the pad to zero scale before starting its fade, so it grows from nothing. It
        /// then starts both panel slides with the pad's own in-timing, so all three move together.
        /// </summary>
        public void FadeIn(GUIMsgMainTextBox _textbox, ItemGroup _item)
        {
            sellPad.onStartFinished = () =>
            {
                isActivated = true;
                if (onStartFinished != null)
                    onStartFinished();
            };

            sellPad.transform.localScale = Vector3.zero;
            OpenInfoPanels();
            sellPad.FadeIn(_textbox, _item);

            PlayItemInfoMoveOnTween(true);
            PlayButtonPanelsMoveOnTween(true);
        }

        /// <summary>
        /// Mirrors FadeIn. The pad's close callback clears isActivated before passing the event on
        /// through onCloseFinished.
        /// </summary>
        public void FadeOut()
        {
            sellPad.onCloseFinished = () =>
            {
                isActivated = false;
                if (onCloseFinished != null)
                    onCloseFinished();
            };
            sellPad.FadeOut();

            PlayItemInfoMoveOnTween(false);
            PlayButtonPanelsMoveOnTween(false);
        }

        /// <summary>
        /// Tweens from the panel's current local position, so a slide that interrupts an unfinished
        /// one continues from where the panel is. Only y moves, to itemInfoMoveVal.end on open or
        /// start on close. x is kept and z is set to 0.
        /// </summary>
        private void PlayItemInfoMoveOnTween(bool _isFadeIn)
        {
            if (itemInfoMover == null)
                itemInfoMover = itemInfoPanels.gameObject.AddComponent<TweenPosition>();

            if (_isFadeIn)
            {
                itemInfoMover.enabled = true;
                itemInfoMover.duration = sellPad.durationIn;
                itemInfoMover.delay = sellPad.delayIn;
                itemInfoMover.animationCurve = sellPad.curveIn;
                itemInfoMover.from = itemInfoMover.transform.localPosition;
                itemInfoMover.to = new Vector3(itemInfoMover.transform.localPosition.x, itemInfoMoveVal.end, 0f);
                itemInfoMover.ResetToBeginning();
            }
            else
            {
                itemInfoMover.enabled = true;
                itemInfoMover.duration = sellPad.durationOut;
                itemInfoMover.delay = sellPad.delayOut;
                itemInfoMover.animationCurve = sellPad.curveOut;
                itemInfoMover.from = itemInfoMover.transform.localPosition;
                itemInfoMover.to = new Vector3(itemInfoMover.transform.localPosition.x, itemInfoMoveVal.start, 0f);
                itemInfoMover.ResetToBeginning();
            }
        }

        /// <summary>
        /// Same slide as the item info panel, using buttonPanelsMoveVal and the sell pad's timing
        /// and curves, so both panels stay in step.
        /// </summary>
        private void PlayButtonPanelsMoveOnTween(bool _isFadeIn)
        {
            if (buttonPanelsMover == null)
                buttonPanelsMover = buttonPanels.gameObject.AddComponent<TweenPosition>();

            if (_isFadeIn)
            {
                buttonPanelsMover.enabled = true;
                buttonPanelsMover.duration = sellPad.durationIn;
                buttonPanelsMover.delay = sellPad.delayIn;
                buttonPanelsMover.animationCurve = sellPad.curveIn;
                buttonPanelsMover.from = buttonPanelsMover.transform.localPosition;
                buttonPanelsMover.to = new Vector3(buttonPanelsMover.transform.localPosition.x, buttonPanelsMoveVal.end, 0f);
                buttonPanelsMover.ResetToBeginning();
            }
            else
            {
                buttonPanelsMover.enabled = true;
                buttonPanelsMover.duration = sellPad.durationOut;
                buttonPanelsMover.delay = sellPad.delayOut;
                buttonPanelsMover.animationCurve = sellPad.curveOut;
                buttonPanelsMover.from = buttonPanelsMover.transform.localPosition;
                buttonPanelsMover.to = new Vector3(buttonPanelsMover.transform.localPosition.x, buttonPanelsMoveVal.start, 0f);
                buttonPanelsMover.ResetToBeginning();
            }
        }

        /// <summary>
        /// Quantity entered on the pad. OpenSellPad copies it into itemQuantity on each input.
        /// </summary>
        public int Quantity { get { return sellPad.Quantity; } }
        public bool IsActivated { get { return isActivated; } }
        #endregion
    }

    /// <summary>
    /// Alert panel. It shows a prepared message and remembers the alert type, which SetButton uses
    /// to choose the buttons.
    /// </summary>
    [Serializable]
    public class InnerAlertDialogInfo : InnerBaseInfoPanels
    {
        #region Instance Variables

        public UILabel descriptionLabel;

        private GUIAlertType alertType;

        #endregion
        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region InnerInfoInterface Implemented Methods

        /// <summary>
        /// The message is shown as given. The type is only stored here and read later through
        /// AlertType.
        /// </summary>
        public void SetValue(GUIAlertType _type, string _message)
        {
            descriptionLabel.text = _message;
            alertType = _type;
        }

        public GUIAlertType AlertType { get { return alertType; } }

        #endregion
    }

    /// <summary>
    /// Warning panel with a title, a description and an optional current/max weight readout.
    /// </summary>
    [Serializable]
    public class InnerWarningDialogInfo : InnerBaseInfoPanels
    {
        #region Instance Variables

        public UILabel titleNameLabel;
        public UILabel descriptionLabel;

        public UILabel currentSlotLabel;
        public UILabel maxSlotLabel;

        public UIWidget descriptionBackgroundSprite;

        public UnityEngine.Transform weight_staminaPanels;

        private GUIWarningType warningType;

        #endregion
        #region Inner InfoPanel Methods

        public override void OpenInfoPanels()
        {
            infoPanels.gameObject.SetActive(true);
        }

        public override void CloseInfoPanels()
        {
            infoPanels.gameObject.SetActive(false);
        }

        #endregion

        #region InnerInfoInterface Implemented Methods

        /// <summary>
        /// Weight_Overflow pulls the slot extension price and size from DataManager into the
        /// "{price}" and "{unit}" placeholders. It also shows current inventory weight against the
        /// player's MaxWeight, with the weight group and description background shown. Any other
        /// type gets the stamina header and text, with both hidden. Both paths activate
        /// weight_staminaPanels.
        /// </summary>
        public void SetValue(GUIWarningType _type)
        {
            switch (_type)
            {
                case GUIWarningType.Weight_Overflow:
                    int extendCost = DynamicSingleton<DataManager>.Instance.ExtendSlotPrice;
                    int extendSize = DynamicSingleton<DataManager>.Instance.ExtendSlotSize;

                    titleNameLabel.text = Localization.Get("inventory_over_header");
                    descriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.inventory_over_text).Replace("{price}", extendCost.ToString("#,0")).Replace("{unit}", extendSize.ToString("#,0"));
                    currentSlotLabel.text = DynamicSingleton<DataManager>.Instance.Inventory.GetWeight().ToString("#,0");
                    maxSlotLabel.text = Player.Instance.MaxWeight.ToString("#,0");

                    EnableWeightDisplay(true);
                    EnableDescriptionBackgroundSprite(true);
                    weight_staminaPanels.gameObject.SetActive(true);
                    break;
                default:
                    titleNameLabel.text = Localization.Get("stamina_not_header");
                    descriptionLabel.text = Localization.Get("stamina_not_text");

                    EnableWeightDisplay(false);
                    EnableDescriptionBackgroundSprite(false);
                    weight_staminaPanels.gameObject.SetActive(true);
                    break;
            }

            // Stored after the labels are filled. SetButton reads it through WarningType to choose
            // the buttons.
            this.warningType = _type;
        }

        /// <summary>
        /// Toggles the parent object of the current-weight label, so everything under that parent
        /// is shown or hidden together.
        /// </summary>
        private void EnableWeightDisplay(bool _isEnable)
        {
            currentSlotLabel.transform.parent.gameObject.SetActive(_isEnable);
        }

        private void EnableDescriptionBackgroundSprite(bool _isEnable)
        {
            descriptionBackgroundSprite.enabled = _isEnable;
        }

        public GUIWarningType WarningType { get { return warningType; } }

        #endregion
    }

    #endregion

    #region Interface Classes

    /// <summary>
    /// Contract shared by the slot-backed panels (musician, baton, phantom key, friend). Each takes
    /// a value, image and deck, and exposes the value, image, band flag and a settable bookmark
    /// flag.
    /// </summary>
    public interface InnerInfoInterface<T>
    {
        void SetValue(T _value, UnityEngine.Sprite _image, int _deck);
        void OnImagePress(T _value);
        void AllowPress(bool _isAllow);

        T Value { get; }
        UnityEngine.Sprite Image { get; }
        bool IsInBand { get; }
        bool IsBookmark { get; set; }
    }

    /// <summary>
    /// Base for every inner panel. infoPanels is the root object that OpenInfoPanels and
    /// CloseInfoPanels activate and deactivate.
    /// </summary>
    public abstract class InnerBaseInfoPanels
    {
        public UnityEngine.Transform infoPanels;

        public abstract void OpenInfoPanels();
        public abstract void CloseInfoPanels();
    }

    #endregion

    #region Getting Method

    /// <summary>
    /// Returns the world position of the first generated button of the given type. When none
    /// matches, it logs and returns Vector3.zero, so callers cannot tell a miss from a button at
    /// the origin.
    /// </summary>
    public UnityEngine.Vector3 GetMsgButtonPos(GUIDialogButtonType type)
    {
        foreach (GUIButtonMsgTextbox item in msgButtons)
            if (item.TypeOfButton == type)
                return item.transform.position;

        Debug.Log("NO Match");
        return Vector3.zero;
    }

    #endregion

    #region Animations

    /// <summary>
    /// Target of the delayed StartDemo call. It starts the fade-in tweens, and the string is
    /// returned unchanged.
    /// </summary>
    private string FadeIn(string _msg)
    {
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// The context is picked in order: a stage summary means Result, otherwise a nonzero deck means
    /// Band, otherwise Inventory. For example, _stagePassed null with _deck 2 gives Band, and with
    /// _deck 0 gives Inventory. The bookmark flag is cached before SetValueOnStart so SetButton and
    /// IsBookmark see it.
    /// </summary>
    public void FadeIn(Character _character, UnityEngine.Sprite _image, StagePassedSummary _stagePassed, int _deck = 0)
    {
        isBookmark = _character.IsBookmark;
        musicianInfo.SetValue(_character, _image, _deck);
        musicianInfo.onPressed = OpenProfile;
        musicianInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Musician;

        if (_stagePassed != null)
            mChildOfType = ChildOfType.Result;
        else if (_deck != 0)
            mChildOfType = ChildOfType.Band;
        else
            mChildOfType = ChildOfType.Inventory;

        SetValueOnStart();
    }

    /// <summary>
    /// Hall of Orc musician view. It does not touch the cached isBookmark, and SetButton gives this
    /// context only Profile and Cancel.
    /// </summary>
    public void FadeIn(Character _character, UnityEngine.Sprite _image)
    {
        musicianInfo.SetValueOnHallOfOrc(_character, _image);
        musicianInfo.onPressed = OpenProfile;
        musicianInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Musician;

        mChildOfType = ChildOfType.Hall_Of_Orc;

        SetValueOnStart();
    }

    /// <summary>
    /// Slot presses open the profile only when the friend has shared data. Otherwise onPressed
    /// stays as it was. The context is Result with a stage summary and Feat without one, and both
    /// get Confirm and Cancel buttons.
    /// </summary>
    public void FadeIn(FriendData _friend, UnityEngine.Sprite _image, StagePassedSummary _stagePassed)
    {
        friendInfo.SetValue(_friend, _image, 0);
        if (friendInfo.Value.shared != null)
        {
            friendInfo.onPressed = OpenProfile;
        }
        friendInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Friend;

        mChildOfType = _stagePassed != null ? ChildOfType.Result : ChildOfType.Feat;

        SetValueOnStart();
    }

    /// <summary>
    /// Same context rules as the musician overload: a stage summary means Result, a nonzero deck
    /// means Band, otherwise Inventory.
    /// </summary>
    public void FadeIn(PhantomKey _phantomkey, UnityEngine.Sprite _image, StagePassedSummary _stagePassed, int _deck = 0)
    {
        isBookmark = _phantomkey.IsBookmark;
        phantomkeyInfo.SetValue(_phantomkey, _image, _deck);
        phantomkeyInfo.onPressed = OpenProfile;
        phantomkeyInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Phantomkey;

        if (_stagePassed != null)
            mChildOfType = ChildOfType.Result;
        else if (_deck != 0)
            mChildOfType = ChildOfType.Band;
        else
            mChildOfType = ChildOfType.Inventory;

        SetValueOnStart();
    }

    /// <summary>
    /// The bool parameter is not read. Calling with only a phantom key and sprite selects this Hall
    /// of Orc view over the stage overload.
    /// </summary>
    public void FadeIn(PhantomKey _phantomkey, UnityEngine.Sprite _image, bool _isHallOfOrc = true)
    {
        phantomkeyInfo.SetValueOnHallOfOrc(_phantomkey, _image);
        phantomkeyInfo.onPressed = OpenProfile;
        phantomkeyInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Phantomkey;

        mChildOfType = ChildOfType.Hall_Of_Orc;

        SetValueOnStart();
    }

    /// <summary>
    /// Same context rules as the musician overload. Baton buttons add Levelup in place of
    /// Evolution.
    /// </summary>
    public void FadeIn(Baton _baton, UnityEngine.Sprite _image, StagePassedSummary _stagePassed, int _deck = 0)
    {
        isBookmark = _baton.IsBookmark;
        batonInfo.SetValue(_baton, _image, _deck);
        batonInfo.onPressed = OpenProfile;
        batonInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Baton;

        if (_stagePassed != null)
            mChildOfType = ChildOfType.Result;
        else if (_deck != 0)
            mChildOfType = ChildOfType.Band;
        else
            mChildOfType = ChildOfType.Inventory;

        SetValueOnStart();
    }

    /// <summary>
    /// When _minimizePiece is above 0, the sell pad's item info target is swapped to this panel's
    /// note panels, so opening the sell pad slides the item note. The context is Result with a
    /// stage summary and Inventory otherwise, and both offer Sell and Cancel.
    /// </summary>
    public void FadeIn(ItemGroup _item, UnityEngine.Sprite _image, StagePassedSummary _stagePassed, int _minimizePiece)
    {
        itemInfo.SetValue(_item, _image, _stagePassed, _minimizePiece);
        itemInfo.OpenInfoPanels();

        if (_minimizePiece > 0)
            sellPad.itemInfoPanels = itemInfo.itemNotePanels;

        msgPanelType = MsgPanelType.Item;

        mChildOfType = _stagePassed != null ? ChildOfType.Result : ChildOfType.Inventory;

        SetValueOnStart();
    }

    /// <summary>
    /// Bonus, Sell and Empty_Stat use the enum name itself as the message text. Reset_Band uses a
    /// localized string. Any other type throws ArgumentOutOfRangeException before any state
    /// changes.
    /// </summary>
    public void FadeIn(GUIAlertType _type)
    {
        string message = string.Empty;
        switch (_type)
        {
            case GUIAlertType.Bonus:
            case GUIAlertType.Sell:
            case GUIAlertType.Empty_Stat:
                message = _type.ToString();
                break;
            case GUIAlertType.Reset_Band:
                message = Localization.Get(LocalizeRuntimeMenu.Instance.reset_band);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    /// <summary>
    /// The deck number is not used in the text. The message is always the localized empty-stats
    /// text, and Empty_Stat gives a single Ok button.
    /// </summary>
    public void FadeIn(int _deck, GUIAlertType _type = GUIAlertType.Empty_Stat)
    {
        string message = Localization.Get(LocalizeRuntimeMenu.Instance.empty_stats_band);
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    /// <summary>
    /// Both rates are formatted as whole percentages with "P0". For example, 0.15 and 0.2 fill
    /// "{old}" and "{new}" as 15 % and 20 % (the exact spacing depends on culture).
    /// </summary>
    public void FadeIn(float _bonus, float _resultBonus, GUIAlertType _type = GUIAlertType.Bonus)
    {
        string message = Localization.Get(LocalizeRuntimeMenu.Instance.levelup_bonus_desc).Replace("{old}", _bonus.ToString("P0")).Replace("{new}", _resultBonus.ToString("P0"));
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    /// <summary>
    /// Sale confirmation for one unit: "{unit}" is always 1 and "{price}" is the character's Sell
    /// value. With the default Sell type, SetButton offers Ok and Cancel.
    /// </summary>
    public void FadeIn(Character _item, GUIAlertType _type = GUIAlertType.Sell)
    {
        int sell = _item.Sell;
        string message = Localization.Get(LocalizeRuntimeMenu.Instance.sell_items).Replace("{unit}", 1.ToString("#,0")).Replace("{price}", sell.ToString("#,0"));
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    public void FadeIn(Baton _item, GUIAlertType _type = GUIAlertType.Sell)
    {
        int sell = _item.Sell;
        string message = Localization.Get(LocalizeRuntimeMenu.Instance.sell_items).Replace("{unit}", 1.ToString("#,0")).Replace("{price}", sell.ToString("#,0"));
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    public void FadeIn(PhantomKey _item, GUIAlertType _type = GUIAlertType.Sell)
    {
        int sell = _item.Sell;
        string message = Localization.Get(LocalizeRuntimeMenu.Instance.sell_items).Replace("{unit}", 1.ToString("#,0")).Replace("{price}", sell.ToString("#,0"));
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    /// <summary>
    /// The total is the unit price times the quantity. For example, a sell of 150 and _quantity 3
    /// fill "{unit}" with 3 and "{price}" with 450.
    /// </summary>
    public void FadeIn(ItemGroup _item, int _quantity = 1, GUIAlertType _type = GUIAlertType.Sell)
    {
        int sell = _item.itemDetails.sell * _quantity;
        string message = Localization.Get(LocalizeRuntimeMenu.Instance.sell_items).Replace("{unit}", _quantity.ToString("#,0")).Replace("{price}", sell.ToString("#,0"));
        alertDialogInfo.SetValue(_type, message);
        alertDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.AlertDialog;

        SetValueOnStart();
    }

    /// <summary>
    /// The warning panel chooses its texts from the type, and SetButton then picks buttons from the
    /// same stored type.
    /// </summary>
    public void FadeIn(GUIWarningType _type)
    {
        warningDialogInfo.SetValue(_type);
        warningDialogInfo.OpenInfoPanels();
        msgPanelType = MsgPanelType.Warning;

        SetValueOnStart();
    }
    /// <summary>
    /// Only sets the panel type before setup. The item and sprite arguments are not read.
    /// </summary>
    public void FadeIn(RandomShopItem _item, UnityEngine.Sprite _image)
    {
        msgPanelType = MsgPanelType.RandomShop;
        SetValueOnStart();
    }

    /// <summary>
    /// Backdrop tap. It reports Cancel with false as the first argument, which separates it from
    /// the Cancel button's true, and always fades out, even when no onSelect is set.
    /// </summary>
    private void OnTouchScreenToBack()
    {
        mainSound.CancelPlaySound();
        if (onSelect != null)
            onSelect(false, GUIDialogButtonType.Cancel);
        else
            Debug.Log("onSelect Not Set");
        FadeOut();
    }

    /// <summary>
    /// Unity's overloaded equality makes this true once the component is destroyed, so late calls
    /// made after the box closed return early. The box's own collider is set opposite to the flag:
    /// it is enabled while clicks are blocked and disabled while they are allowed.
    /// </summary>
    public void AllowClick(bool _isAllow)
    {
        if (this == null) return;

        foreach (GUIButtonMsgTextbox item in msgButtons)
            item.AllowClick(_isAllow);
        AllowPress(_isAllow);
        btnBlur.AllowClick(_isAllow);
        this.collider.enabled = !_isAllow;
    }

    /// <summary>
    /// Toggles the image press on all four slot panels, whichever one is currently shown.
    /// </summary>
    public void AllowPress(bool _isAllow)
    {
        musicianInfo.AllowPress(_isAllow);
        batonInfo.AllowPress(_isAllow);
        phantomkeyInfo.AllowPress(_isAllow);
        friendInfo.AllowPress(_isAllow);
    }

    /// <summary>
    /// Reuses the shared GUIMainSound, or creates a dedicated GameObject with one when no instance
    /// exists, so the Notify methods always have a sound player. Scale, main alpha (0) and backdrop
    /// alpha are set to their start values before the object is activated, and the buttons are
    /// built before the delayed tweens start.
    /// </summary>
    private void SetValueOnStart()
    {
        mainSound = Singleton<GUIMainSound>.Instance;
        if (mainSound == null)
        {
            UnityEngine.GameObject obj = new UnityEngine.GameObject("GUI Sound (MsgTextbox)");
            mainSound = obj.AddComponent<GUIMainSound>();
        }

        mainScaler.transform.localScale = mainScaleVal.start;
        mainAlpher.gameObject.GetComponent<UIRect>().alpha = 0f;
        backdropAlpher.GetComponent<UIRect>().alpha = backdropAlphaVal.start;

        DisablePanels(msgPanelType);
        SetButton(msgPanelType);

        this.transform.gameObject.SetActive(true);
        WaitForDataStreaming(0.135f);
    }

    /// <summary>
    /// Invoke finds the method by its name string, so renaming StartDemo stops the fade-in with no
    /// compile error. The fixed 0.135 seconds passes between activation and the start of the
    /// tweens.
    /// </summary>
    private void WaitForDataStreaming(float _time)
    {
        Invoke("StartDemo", _time);
    }

    private void StartDemo()
    {
        FadeIn("Start Animation!!");
    }

    /// <summary>
    /// Every case here is empty. The switch only checks that the type is one of the listed kinds
    /// and throws ArgumentOutOfRangeException for any other.
    /// </summary>
    private void DisablePanels(MsgPanelType _msgType)
    {
        switch (_msgType)
        {
            case MsgPanelType.Musician:
                break;
            case MsgPanelType.Baton:
                break;
            case MsgPanelType.Phantomkey:
                break;
            case MsgPanelType.Friend:
                break;

            case MsgPanelType.AlertDialog:
                break;
            case MsgPanelType.Warning:
                break;
            case MsgPanelType.Item:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Chooses the button types and grid layout for the current panel type, the context and, for
    /// dialogs, the stored alert or warning type. It then creates one prefab button per type under
    /// the grid, in list order, and finally repositions the grid. Each button takes the box's layer
    /// and is named by its 1-based index and label, for example "2_Sell Button".
    /// </summary>
    private void SetButton(MsgPanelType _msgType)
    {
        if (_msgType == MsgPanelType.AlertDialog)
        {
            GUIDialogButtonType[] types = null;

            // Empty_Stat and Bonus both get a single Ok button in one centred vertical column.
            if (alertDialogInfo.AlertType == GUIAlertType.Empty_Stat)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Ok
                };

                buttonGrid.transform.localPosition = new Vector3(0, -188, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 80;
                buttonGrid.maxPerLine = 0;
            }

            if (alertDialogInfo.AlertType == GUIAlertType.Bonus)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Ok
                };

                buttonGrid.transform.localPosition = new Vector3(0, -188, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 80;
                buttonGrid.maxPerLine = 0;
            }

            // Sell and Reset_Band confirmations get Ok and Cancel side by side: two per row,
            // shifted left by one 280-unit cell width (140 = half of two cells) so the pair is
            // centred.
            if (alertDialogInfo.AlertType == GUIAlertType.Sell ||
                alertDialogInfo.AlertType == GUIAlertType.Reset_Band)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Ok,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -180, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 95.5f;
                buttonGrid.maxPerLine = 2;
            }

            Transform buttonParent = buttonGrid.transform;

            msgButtons = new GUIButtonMsgTextbox[types.Length];
            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";
            }
        }

        if (_msgType == MsgPanelType.Musician)
        {
            GUIDialogButtonType[] types = null;

            // The first button toggles between Bookmark and UnBookmark based on the slot's current
            // bookmark flag. Five buttons at two per line give three rows, with Cancel alone on
            // the last.
            if (mChildOfType == ChildOfType.Inventory)
            {
                GUIDialogButtonType type = musicianInfo.IsBookmark ? GUIDialogButtonType.UnBookmark : GUIDialogButtonType.Bookmark;

                types = new GUIDialogButtonType[]{
                    type,
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Evolution,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -62, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 95.5f;
                buttonGrid.maxPerLine = 2;
            }
            if (mChildOfType == ChildOfType.Band)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Select,
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Evolution,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -77, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 200;
                buttonGrid.cellHeight = 88;
                buttonGrid.maxPerLine = 0;
            }
            if (mChildOfType == ChildOfType.Result)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -110, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 88;
                buttonGrid.maxPerLine = 0;
            }
            if (mChildOfType == ChildOfType.Hall_Of_Orc)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -75, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 95.5f;
                buttonGrid.maxPerLine = 2;
            }

            Transform buttonParent = buttonGrid.transform;

            msgButtons = new GUIButtonMsgTextbox[types.Length];
            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";

                // Sell is locked while the musician is in a band, on a feat or bookmarked. Any one
                // of the three is enough.
                if (msgButtons[i].TypeOfButton == GUIDialogButtonType.Sell)
                {
                    if (musicianInfo.IsInBand || musicianInfo.IsOnFeat || musicianInfo.IsBookmark)
                        msgButtons[i].LockButton();
                }

                // Evolution is locked when the character cannot evolve. Band and Inventory
                // contexts create this button; Result and Hall of Orc do not.
                if (msgButtons[i].TypeOfButton == GUIDialogButtonType.Evolution)
                {
                    if (!musicianInfo.Value.CanEvolve)
                        msgButtons[i].LockButton();
                }
            }
        }

        if (_msgType == MsgPanelType.Baton)
        {
            GUIDialogButtonType[] types = null;

            if (mChildOfType == ChildOfType.Inventory)
            {
                // Same bookmark toggle as the musician, read from the baton slot. Levelup replaces
                // Evolution.
                GUIDialogButtonType type = batonInfo.IsBookmark ? GUIDialogButtonType.UnBookmark : GUIDialogButtonType.Bookmark;

                types = new GUIDialogButtonType[]{
                    type,
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Levelup,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -62, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.maxPerLine = 2;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 95.5f;
            }
            if (mChildOfType == ChildOfType.Band)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Select,
                    GUIDialogButtonType.Profile, 
                    GUIDialogButtonType.Levelup,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -82, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 200;
                buttonGrid.cellHeight = 95.5f;
                buttonGrid.maxPerLine = 0;
            }
            if (mChildOfType == ChildOfType.Result)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -110, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 88;
                buttonGrid.maxPerLine = 0;
            }

            Transform buttonParent = buttonGrid.transform;

            msgButtons = new GUIButtonMsgTextbox[types.Length];
            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";

                if (msgButtons[i].TypeOfButton == GUIDialogButtonType.Sell)
                {
                    // Baton Sell is locked while it is in a band or bookmarked; there is no feat
                    // check as with musicians.
                    if (batonInfo.IsInBand || batonInfo.IsBookmark)
                        msgButtons[i].LockButton();
                }

                // Levelup is locked once the baton's level reaches or passes the resident maximum
                // baton level.
                if(msgButtons[i].TypeOfButton == GUIDialogButtonType.Levelup)
                {
                    if (batonInfo.Value.Level >= GUISpriteNameResident.Instance.MaxBatonLevel)
                        msgButtons[i].LockButton();
                }
            }
        }

        if (_msgType == MsgPanelType.Phantomkey)
        {
            GUIDialogButtonType[] types = null;

            if (mChildOfType == ChildOfType.Inventory)
            {
                // Unlike the musician and baton branches, this reads the bookmark flag from the
                // phantom key's Value rather than from the info wrapper.
                GUIDialogButtonType type = phantomkeyInfo.Value.IsBookmark ? GUIDialogButtonType.UnBookmark : GUIDialogButtonType.Bookmark;

                types = new GUIDialogButtonType[]{
                    type,
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Consume,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -62, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.maxPerLine = 2;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 95.5f;
            }
            if (mChildOfType == ChildOfType.Band)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Select,
                    GUIDialogButtonType.Profile, 
                    GUIDialogButtonType.Consume, 
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -82, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 200;
                buttonGrid.cellHeight = 95.5f;
                buttonGrid.maxPerLine = 0;
            }
            if (mChildOfType == ChildOfType.Result)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -110, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 88;
                buttonGrid.maxPerLine = 0;
            }
            if (mChildOfType == ChildOfType.Hall_Of_Orc)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Profile,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -75, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 95.5f;
                buttonGrid.maxPerLine = 2;
            }

            // Computed once before the loop. A key with neither a positive nor a negative buff has
            // nothing to consume, so Consume is locked below.
            bool isNoBuff = phantomkeyInfo.Value.PositiveBuff == null && phantomkeyInfo.Value.NegativeBuff == null;

            Transform buttonParent = buttonGrid.transform;

            msgButtons = new GUIButtonMsgTextbox[types.Length];
            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";

                if (msgButtons[i].TypeOfButton == GUIDialogButtonType.Sell)
                {
                    if (phantomkeyInfo.IsInBand || phantomkeyInfo.IsBookmark)
                        msgButtons[i].LockButton();
                }

                // Select is locked when the key's durability is empty, so a used-up key cannot be
                // picked for a band.
                if (msgButtons[i].TypeOfButton == GUIDialogButtonType.Select)
                {
                    if (phantomkeyInfo.Value.IsDurabilityEmpty)
                        msgButtons[i].LockButton();
                }

                if (msgButtons[i].TypeOfButton == GUIDialogButtonType.Consume)
                {
                    if (isNoBuff)
                        msgButtons[i].LockButton();
                }
            }
        }

        if (_msgType == MsgPanelType.Warning)
        {
            GUIDialogButtonType[] types = null;

            // Weight overflow offers Ok and an Inventory shortcut, Stamina_Empty and Reset_Band
            // offer Ok and Cancel, and all use a two-per-row horizontal grid. Reset_Band sits
            // higher, at y -160 instead of -314.
            if (warningDialogInfo.WarningType == GUIWarningType.Weight_Overflow)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Ok,
                    GUIDialogButtonType.Inventory
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -314, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 80;
                buttonGrid.maxPerLine = 2;
            }

            if (warningDialogInfo.WarningType == GUIWarningType.Stamina_Empty)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Ok,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -314, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 80;
                buttonGrid.maxPerLine = 2;
            }

            if (warningDialogInfo.WarningType == GUIWarningType.Reset_Band)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Ok,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -160, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 80;
                buttonGrid.maxPerLine = 2;
            }

            Transform buttonParent = buttonGrid.transform;

            msgButtons = new GUIButtonMsgTextbox[types.Length];
            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";
            }
        }

        if (_msgType == MsgPanelType.Friend)
        {
            // The friend layout is fixed whatever the context. Only the Feat and Result contexts
            // assign a button list.
            buttonGrid.transform.localPosition = new Vector3(-140, -84, 0);
            buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
            buttonGrid.cellWidth = 280;
            buttonGrid.cellHeight = 88;
            buttonGrid.maxPerLine = 2;

            GUIDialogButtonType[] types = null;
            if (mChildOfType == ChildOfType.Feat || mChildOfType == ChildOfType.Result)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Confirm,
                    GUIDialogButtonType.Cancel
                };
            }

            msgButtons = new GUIButtonMsgTextbox[types.Length];

            Transform buttonParent = buttonGrid.transform;

            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";
            }
        }

        if (_msgType == MsgPanelType.Item)
        {
            GUIDialogButtonType[] types = null;
            // Inventory and Result both offer Sell and Cancel. Inventory places them side by side,
            // and Result stacks them in a narrower vertical column.
            if (mChildOfType == ChildOfType.Inventory)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(-140, -115, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Horizontal;
                buttonGrid.cellWidth = 280;
                buttonGrid.cellHeight = 88;
                buttonGrid.maxPerLine = 2;
            }
            if (mChildOfType == ChildOfType.Result)
            {
                types = new GUIDialogButtonType[]{
                    GUIDialogButtonType.Sell,
                    GUIDialogButtonType.Cancel
                };

                buttonGrid.transform.localPosition = new Vector3(0, -115, 0);
                buttonGrid.arrangement = UIGrid.Arrangement.Vertical;
                buttonGrid.cellWidth = 200;
                buttonGrid.cellHeight = 80;
                buttonGrid.maxPerLine = 0;
            }

            msgButtons = new GUIButtonMsgTextbox[types.Length];

            Transform buttonParent = buttonGrid.transform;

            for (int i = 0; i < msgButtons.Length; i++)
            {
                msgButtons[i] = FunctionBeta.CreatePrefab<GUIButtonMsgTextbox>(msgButtonPrefab, buttonParent);

                NGUITools.SetLayer(msgButtons[i].gameObject, gameObject.layer);

                string btnName = msgButtons[i].SetNameType(this, types[i]);

                msgButtons[i].name = (i + 1) + "_" + btnName + " Button";
            }
        }

        // Runs after whichever branch built the buttons, so the grid's new cell sizes and
        // arrangement take effect at once.
        buttonGrid.Reposition();
    }

    private void SetValueOnBand()
    {

    }

    private void SetValueOnInventory()
    {

    }

    /// <summary>
    /// Blocks clicks first so no button can fire during the close animation. When the scale tween
    /// finishes, OnCloseFinished destroys the box.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }

    /// <summary>
    /// Locks the first button of the type that is still unlocked and stops there. If every match is
    /// already locked, nothing changes. The warning is logged only when no button of that type
    /// exists at all.
    /// </summary>
    public void LockButton(GUIDialogButtonType _buttonType)
    {
        bool isFound = false;

        foreach (GUIButtonMsgTextbox btn in msgButtons)
        {
            if (_buttonType == btn.TypeOfButton)
            {
                isFound = true;
                if (!btn.IsLocked)
                {
                    btn.LockButton();
                    break;
                }
            }
        }

        if (!isFound) Debug.LogWarning("target not found!");
    }

    /// <summary>
    /// Reverse of LockButton: unlocks the first locked button of the type and warns only when the
    /// type is missing entirely.
    /// </summary>
    public void UnlockButton(GUIDialogButtonType _buttonType)
    {
        bool isFound = false;

        foreach (GUIButtonMsgTextbox btn in msgButtons)
        {
            if (_buttonType == btn.TypeOfButton)
            {
                isFound = true;
                if (btn.IsLocked)
                {
                    btn.UnLockButton();
                    break;
                }
            }
        }

        if (!isFound) Debug.LogWarning("target not found!");
    }

    /// <summary>
    /// Looks for the button showing the opposite state and relabels it, for example Bookmark to
    /// UnBookmark when _isBookmark is true. It then syncs the panel's bookmark flag. Only the first
    /// match is changed. If no such button exists, for example in the Band context, nothing is
    /// synced.
    /// </summary>
    public void SwitchingBookmarkButton(bool _isBookmark)
    {
        foreach (GUIButtonMsgTextbox btn in msgButtons)
        {
            if (!_isBookmark)
            {
                if (btn.TypeOfButton == GUIDialogButtonType.UnBookmark)
                {
                    btn.SetNameType(this, GUIDialogButtonType.Bookmark);
                    SwitchingBookmarkStickOn(_isBookmark);
                    break;
                }
            }
            else
            {
                if (btn.TypeOfButton == GUIDialogButtonType.Bookmark)
                {
                    btn.SetNameType(this, GUIDialogButtonType.UnBookmark);
                    SwitchingBookmarkStickOn(_isBookmark);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the flag into the active slot panel, then reads it back into the cached isBookmark,
    /// so both agree. Other panel types leave the cache unchanged.
    /// </summary>
    private void SwitchingBookmarkStickOn(bool _isBoomark)
    {
        if (msgPanelType == MsgPanelType.Musician)
        {
            musicianInfo.IsBookmark = _isBoomark;
            isBookmark = musicianInfo.IsBookmark;
            return;
        }

        if (msgPanelType == MsgPanelType.Baton)
        {
            batonInfo.IsBookmark = _isBoomark;
            isBookmark = batonInfo.IsBookmark;
            return;
        }

        if (msgPanelType == MsgPanelType.Phantomkey)
        {
            phantomkeyInfo.IsBookmark = _isBoomark;
            isBookmark = phantomkeyInfo.IsBookmark;
            return;
        }
    }

    public bool IsBookmark
    {
        get { return isBookmark; }
    }

    /// <summary>
    /// Sets the cached flag and relabels the button before calling onSelect, so the handler already
    /// sees IsBookmark as true. Without a handler, clicks stay blocked and only a log line is
    /// written.
    /// </summary>
    public void NotifyOnBookmarkButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            isBookmark = true;
            SwitchingBookmarkButton(isBookmark);
            onSelect(true, GUIDialogButtonType.Bookmark);
        }
        else
        {
            Debug.Log("OnSelect Bookmark Not Set !!");
        }
    }

    /// <summary>
    /// Same order as the bookmark case but with the cancel sound. Without a handler it falls back
    /// to the backdrop path, which reports Cancel and fades the box out.
    /// </summary>
    public void NotifyOnUnBookmarkButton()
    {
        AllowClick(false);
        mainSound.CancelPlaySound();
        if (onSelect != null)
        {
            isBookmark = false;
            SwitchingBookmarkButton(isBookmark);
            onSelect(true, GUIDialogButtonType.UnBookmark);
        }
        else
        {
            OnTouchScreenToBack();
        }
    }

    /// <summary>
    /// The Ok, Sell, Confirm, Select, Cancel, LevelUp, Evolution and Inventory handlers share one
    /// pattern. Each blocks clicks, plays a sound and reports the button type with true. Clicks
    /// stay blocked afterwards, so the onSelect handler must re-enable them or close the box.
    /// </summary>
    public void NotifyOnOkButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Ok);
        }
        else
        {
            Debug.Log("OnSelect Ok Not Set !!");
        }
    }

    public void NotifyOnSellButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Sell);
        }
        else
        {
            Debug.Log("OnSelect Sell Not Set !!");
        }
    }

    public void NotifyOnConfirmButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Confirm);
        }
        else
        {
            Debug.Log("OnSelect Not Set NotifyOnConfirmButton");
        }
    }

    public void NotifyOnSelectButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Select);
        }
        else
        {
            Debug.Log("OnSelect Select Not Set");
        }
    }

    /// <summary>
    /// Blocks clicks, then opens the full card for the shown musician, baton or phantom key.
    /// OpenProfile re-enables clicks when the card closes. Other panel types leave clicks blocked.
    /// </summary>
    public void NotifyOnProfileButton()
    {
        AllowClick(false);
        if (msgPanelType == MsgPanelType.Musician)
        {
            OpenProfile(musicianInfo.Value);
        }
        if (msgPanelType == MsgPanelType.Baton)
        {
            OpenProfile(batonInfo.Value);
        }
        if (msgPanelType == MsgPanelType.Phantomkey)
        {
            OpenProfile(phantomkeyInfo.Value);
        }
    }

    public void NotifyOnCancelButton()
    {
        AllowClick(false);
        mainSound.CancelPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Cancel);
        }
        else
        {
            Debug.Log("OnSelect Cancel Not Set");
        }
    }

    public void NotifyOnLevelUpButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Levelup);
        }
        else
        {
            Debug.Log("OnSelect LevelUp Not Set");
        }
    }

    public void NotifyOnEvolutionButton()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Evolution);
        }
        else
        {
            Debug.Log("OnSelect Evolution Not Set");
        }
    }

    public void NotifyOnInventory()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Inventory);
        }
        else
        {
            Debug.Log("Inventory Button Not Set!!");
        }
    }

    /// <summary>
    /// Reports Consume to onSelect and then always fades the box out, unlike the other button
    /// handlers, which leave closing to the caller.
    /// </summary>
    public void NotifyOnSacrifice()
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        if (onSelect != null)
        {
            onSelect(true, GUIDialogButtonType.Consume);
        }
        else
        {
            Debug.Log("OnSelect Sacrifice Not Set");
        }
        FadeOut();
    }

    /// <summary>
    /// Opens the full card under this box on the same layer, without touching clicks or sound. When
    /// the card closes, the caller's callback runs before onOpenCardFinished, and that callback
    /// must not be null.
    /// </summary>
    public void OpenProfileCard(Character _character, Action _callFinished)
    {
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            _callFinished();
            OnOpenCardFinished();
        };
        card.FadeIn(_character, null);
    }

    public void OpenProfileCard(Baton _baton, Action _callFinished)
    {
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            _callFinished();
            OnOpenCardFinished();
        };
        card.FadeIn(_baton);
    }

    public void OpenProfileCard(PhantomKey _phantomkey, Action _callFinished)
    {
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            _callFinished();
            OnOpenCardFinished();
        };
        card.FadeIn(_phantomkey);
    }

    /// <summary>
    /// Blocks clicks and plays the ok sound while the card is open. When the card closes, clicks
    /// come back and onOpenCardFinished fires. The Baton and PhantomKey overloads follow the same
    /// steps.
    /// </summary>
    public void OpenProfile(Character _character)
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            AllowClick(true);
            OnOpenCardFinished();
        };
        card.FadeIn(_character, null);
    }

    public void OpenProfile(Baton _baton)
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            AllowClick(true);
            OnOpenCardFinished();
        };
        card.FadeIn(_baton);
    }

    public void OpenProfile(PhantomKey _phantomkey)
    {
        AllowClick(false);
        mainSound.OkPlaySound();
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            AllowClick(true);
            OnOpenCardFinished();
        };
        card.FadeIn(_phantomkey);
    }

    /// <summary>
    /// A friend without shared data has no card. Clicks are re-enabled at once, which undoes the
    /// AllowClick(false) done by NotifyOn handlers before calling here.
    /// </summary>
    public void OpenProfile(FriendData _friend)
    {
        if (_friend.shared == null)
        {
            AllowClick(true);
            return;
        }

        AllowClick(false);
        mainSound.OkPlaySound();
        GUIFullCardMainPanel card = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPrefab, gameObject);
        NGUITools.SetLayer(card.gameObject, gameObject.layer);
        card.onCloseFinished = () =>
        {
            AllowClick(true);
            OnOpenCardFinished();
        };
        card.FadeIn(_friend.shared, _friend);
    }

    private void OnOpenCardFinished()
    {
        if (onOpenCardFinished != null)
        {
            onOpenCardFinished();
        }
    }

    /// <summary>
    /// Returns the first button of the given type, or null when the current panel has none.
    /// </summary>
    private GUIButtonMsgTextbox FoundTargetButton(GUIDialogButtonType _targetType)
    {
        foreach (GUIButtonMsgTextbox btn in msgButtons)
            if (btn.TypeOfButton == _targetType)
                return btn;

        return null;
    }

    /// <summary>
    /// Does nothing while the pad is already fully open. Sell is locked until the entered quantity
    /// is above zero. Each input re-evaluates the lock and copies the pad's quantity into
    /// itemQuantity, so 0 keeps Sell locked and 3 unlocks it. Clicks come back only when the pad's
    /// open animation finishes.
    /// </summary>
    public void OpenSellPad()
    {
        if (IsSellPadActivated) return;

        sellPad.onStartFinished = () =>
        {
            AllowClick(true);
        };
        sellPad.sellPad.onInputNumber = (int unit) =>
            {
                if (unit <= 0)
                {
                    LockButton(GUIDialogButtonType.Sell);
                }
                else
                {
                    UnlockButton(GUIDialogButtonType.Sell);
                }

                itemQuantity = sellPad.Quantity;
            };

        LockButton(GUIDialogButtonType.Sell);
        sellPad.FadeIn(this, itemInfo.Value);
    }

    /// <summary>
    /// After the pad has fully closed, Sell is unlocked again and clicks are re-enabled.
    /// </summary>
    public void CloseSellPad()
    {
        sellPad.onCloseFinished = () =>
        {
            UnlockButton(GUIDialogButtonType.Sell);
            AllowClick(true);
        };
        sellPad.FadeOut();
    }

    #endregion

    #region On Tweening Methods

    /// <summary>
    /// Runs the three fade tweens together. Only the scale tween carries a completion callback, so
    /// its duration and delay decide when OnStartFinished or OnCloseFinished fires.
    /// </summary>
    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlayMainScaleOnTween(true, OnStartFinished);
            PlayMainAlphaOnTween(true);
            PlayBlurBackgroundOnTween(true);
        }
        else
        {
            PlayMainScaleOnTween(false, OnCloseFinished);
            PlayMainAlphaOnTween(false);
            PlayBlurBackgroundOnTween(false);
        }
    }

    #region Main Scale Tween

    /// <summary>
    /// Clears earlier finish handlers first. Without this, a fade-out would also run the fade-in's
    /// OnStartFinished and re-enable clicks on a closing box. The handler wraps a possibly null
    /// callback so AddOnFinished always gets a valid delegate.
    /// </summary>
    private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainScaler.onFinished.Count > 0)
        {
            mainScaler.onFinished.Clear();
        }

        EventDelegate.Callback evtOnFinished = () =>
        {
            if(_callback != null)
            {
                _callback();
            }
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

        mainScaler.AddOnFinished(evtOnFinished);
    }
    #endregion

    #region Main Alpha Tween
    /// <summary>
    /// Fade-in goes from mainAlphaVal.start to fully opaque; fade-out goes from opaque to
    /// mainAlphaVal.end.
    /// </summary>
    private void PlayMainAlphaOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;
            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            mainAlpher.to = 1;
            mainAlpher.enabled = true;
            mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.duration = mainAlphaVal.durationOut;
            mainAlpher.delay = mainAlphaVal.delayOut;
            mainAlpher.animationCurve = mainAlphaVal.curveOut;
            mainAlpher.from = 1;
            mainAlpher.to = mainAlphaVal.end;
            mainAlpher.enabled = true;
            mainAlpher.ResetToBeginning();
        }
    }
    #endregion

    #region Blur Background Tween
    /// <summary>
    /// The backdrop runs between its own start and end values in both directions. Fade-out swaps
    /// them, so it returns exactly to the alpha SetValueOnStart applied.
    /// </summary>
    private void PlayBlurBackgroundOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            backdropAlpher.enabled = true;
            backdropAlpher.duration = backdropAlphaVal.durationIn;
            backdropAlpher.delay = backdropAlphaVal.delayIn;
            backdropAlpher.animationCurve = backdropAlphaVal.curveIn;
            backdropAlpher.from = backdropAlphaVal.start;
            backdropAlpher.to = backdropAlphaVal.end;
            backdropAlpher.ResetToBeginning();
        }
        else
        {
            backdropAlpher.enabled = true;
            backdropAlpher.duration = backdropAlphaVal.durationOut;
            backdropAlpher.delay = backdropAlphaVal.delayOut;
            backdropAlpher.animationCurve = backdropAlphaVal.curveOut;
            backdropAlpher.from = backdropAlphaVal.end;
            backdropAlpher.to = backdropAlphaVal.start;
            backdropAlpher.ResetToBeginning();
        }
    }
    #endregion

    /// <summary>
    /// Called once the box is open and clickable.
    /// </summary>
    public System.Action onStartFinished;
    /// <summary>
    /// Called just before the box destroys itself.
    /// </summary>
    public System.Action onCloseFinished;
    /// <summary>
    /// Receives every button result. The bool is true for button presses and false for a backdrop
    /// tap, and the type names the button.
    /// </summary>
    public System.Action<bool, GUIDialogButtonType> onSelect;
    /// <summary>
    /// Called after any full profile card opened from this box has closed.
    /// </summary>
    public System.Action onOpenCardFinished;

    private void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits for the end of the frame before wiring the backdrop tap and enabling clicks, so the
    /// tap that opened the box cannot also hit the new backdrop. onStartFinished runs after clicks
    /// are enabled.
    /// </summary>
    private IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        btnBlur.onClick = OnTouchScreenToBack;
        AllowClick(true);
        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    /// <summary>
    /// onCloseFinished runs before destruction, so listeners can still reach this component. Unused
    /// assets are unloaded after the box is gone.
    /// </summary>
    private void OnCloseFinished()
    {
        if (onCloseFinished != null)
        {
            onCloseFinished();
        }

        Destroy(gameObject);
        Resources.UnloadUnusedAssets();
    }
    #endregion

    /// <summary>
    /// Serialized panels. FadeIn fills whichever one matches the requested content, and SetButton
    /// and the Notify methods read from it.
    /// </summary>
    public GUIMsgMainTextBox.InnerMusicianInfo musicianInfo;
    public GUIMsgMainTextBox.InnerBatonInfo batonInfo;
    public GUIMsgMainTextBox.InnerPhantomkeyInfo phantomkeyInfo;
    public GUIMsgMainTextBox.InnerFriendInfo friendInfo;
    public GUIMsgMainTextBox.InnerItemInfo itemInfo;
    public GUIMsgMainTextBox.InnerSellPad sellPad;
    public GUIMsgMainTextBox.InnerAlertDialogInfo alertDialogInfo;
    public GUIMsgMainTextBox.InnerWarningDialogInfo warningDialogInfo;

    public UnityEngine.GameObject fullCardPrefab;

    private GUIMainSound mainSound;

    /// <summary>
    /// Cached bookmark state for the shown musician, baton or key. FadeIn, the bookmark buttons and
    /// SwitchingBookmarkStickOn update it.
    /// </summary>
    private bool isBookmark;

    /// <summary>
    /// Last quantity entered on the sell pad. It stays 0 until the first input.
    /// </summary>
    private int itemQuantity;

    public int ItemQuantity
    {
        get
        {
            return itemQuantity;
        }
    }

    /// <summary>
    /// True only between the end of the pad's open animation and the end of its close animation.
    /// </summary>
    public bool IsSellPadActivated
    {
        get { return sellPad.IsActivated; }
    }

    public int MinimizeItemPiece
    {
        get { return itemInfo.MinimizePiece; }
    }


}
