/*
 * Drives one entry of the inventory main menu. It fills its sprite, name and weight labels from
 * the inventory count for a menu type, gates clicks, turns grey when locked and plays a scale
 * pulse before reporting back. SetValueOnMainmenu must run first, because it caches the
 * TweenPosition that Mover returns and fills the labels. Clicks reach onClicked only after
 * AllowClick(true). The owning panel waits for PlayButtonScaleOnTween's callback before acting on
 * a click.
 */
using System;
using UnityEngine;


public class GUIInventoryMainmenuNoteSlot : MonoBehaviour, GUIIButton
{
    //===============================================================================
    //Initializable: >---------------------------------------------------------------
    //===============================================================================
    public GUIPingpongScaleValue scaleVal;
    public UIWidget noteSloteWidget;
    public UISprite menuImageSprite;
    public UILabel nameLabel;
    public UILabel detailLabel;

    GUIInventoryMainmenuPanel.MenuType menuType;
    /// <summary>
    /// False until AllowClick(true) is called, so a newly created slot ignores clicks.
    /// </summary>
    bool isAllowClick;
    bool isLocked;
    TweenPosition mMover;
    TweenScale mScaler;

    public Action<GUIInventoryMainmenuNoteSlot> onClicked;

    UIWidget[] mWidgets;

    //===============================================================================
    //Functional: >------------------------------------------------------------------
    //===============================================================================
    public void SetValueOnMainmenu(GUIInventoryMainmenuPanel.MenuType _type)
    {
        // Stored for Type, which the panel switches on when this slot is clicked.
        menuType = _type;

        // Cached once here, because the panel reads Mover right after this call to build its
        // slide-in list.
        if (mMover == null)
            mMover = GetComponent<TweenPosition>();

        SetValueOnMenuType(_type);
    }

    void OnClick()
    {
        // Both checks matter: a disabled slot, or a slot with no handler, drops the click
        // silently.
        if (isAllowClick && onClicked != null)
            onClicked(this);
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    void SetValueOnMenuType(GUIInventoryMainmenuPanel.MenuType _type)
    {
        int count = 0;
        // Weight shown for every type except Misc, which sets 1 below.
        int weight = 5;
        // This is a plain string, not an interpolated one. The {weight} token is replaced by hand
        // below, which gives keys like Use5Weight or Use1Weight.
        string weightKey = "Use{weight}Weight";
        Inventory inventory = DataManager.Instance.Inventory;
        GUISpriteNameResident spriteNames = GUISpriteNameResident.Instance;

        switch (_type)
        {
            case GUIInventoryMainmenuPanel.MenuType.Musician:
                count = inventory.CountCharacters();
                menuImageSprite.spriteName = spriteNames.Inventory_Musician_Menu;
                break;
            case GUIInventoryMainmenuPanel.MenuType.Phantomkey:
                count = inventory.CountPhantomKeys();
                menuImageSprite.spriteName = spriteNames.Inventory_Phantomkey_Menu;
                break;
            case GUIInventoryMainmenuPanel.MenuType.Baton:
                count = inventory.CountBatons();
                menuImageSprite.spriteName = spriteNames.Inventory_Baton_Menu;
                break;
            case GUIInventoryMainmenuPanel.MenuType.Misc:
                count = inventory.CountItemSlots();
                menuImageSprite.spriteName = spriteNames.Inventory_Misc_Menu;
                weight = 1;
                break;
            case GUIInventoryMainmenuPanel.MenuType.Quest:
                // Quest shows no count and no weight, so its detail label is hidden and its name
                // gets no bracketed count.
                count = 0;
                menuImageSprite.spriteName = spriteNames.Inventory_Quest_Menu;
                detailLabel.enabled = false;
                break;
            default:
                // Any value outside the five cases fails here, before any label is touched.
                throw new ArgumentOutOfRangeException();
        }

        if (_type == GUIInventoryMainmenuPanel.MenuType.Quest)
        {
            nameLabel.text = Localization.Get(_type.ToString()).ToUpper();
        }
        else
        {
            // Example: a count of 1234 appends " (1,234)" to the localized name. ToUpper applies
            // only to the bracketed part, so the localized name keeps its own case.
            nameLabel.text = Localization.Get(_type.ToString()) + (" (" + count.ToString("#,0") + ")").ToUpper();
            detailLabel.text = Localization.Get(weightKey.Replace("{weight}", weight.ToString("#,0")));
        }
    }

    void DropItem(bool _isDrop)
    {
        // Built on the first lock or unlock. Every entry is a UIWidget, so one colour applies to
        // all four.
        if (mWidgets == null)
            mWidgets = new UIWidget[] { noteSloteWidget, menuImageSprite, nameLabel, detailLabel };

        // Grey marks a locked slot, and white restores it.
        Color color = _isDrop ? Color.gray : Color.white;
        foreach (UIWidget widget in mWidgets)
        {
            widget.color = color;
        }
    }

    public bool VerifyInVisibility(UIPanel _panel)
    {
        // Both must hold: the panel reports the slot widget in view, and the slot's own GameObject
        // is active.
        return _panel.IsVisible(noteSloteWidget) && gameObject.activeSelf;
    }

    /// <summary>
    /// Present for GUIIButton. This slot keeps no selection state, and IsOnSelecting returns false.
    /// </summary>
    public void Select()
    {
    }

    public void CancelSelected()
    {
    }

    public void Lock()
    {
        // A locked slot still receives clicks. The panel checks IsLocked and answers with a
        // refusal sound instead of opening a category.
        isLocked = true;
        DropItem(true);
    }

    public void UnLocked()
    {
        isLocked = false;
        DropItem(false);
    }

    public bool IsOnSelecting
    {
        get { return false; }
    }

    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        if (mScaler == null)
            mScaler = noteSloteWidget.gameObject.GetComponent<TweenScale>();

        // Clears the callback from an earlier pulse, so a previous click's action does not fire
        // again.
        if (mScaler.onFinished.Count > 0)
            mScaler.onFinished.Clear();

        // The wrapper lets a null _callback through; the pulse still plays.
        EventDelegate.Callback callback = () =>
        {
            if (_callback != null)
                _callback();
        };

        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        // Restarts from the start value even if a pulse is still running, using the settings just
        // copied from scaleVal.
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(callback);
    }

    public bool IsLocked
    {
        get { return isLocked; }
    }

    public GUIInventoryMainmenuPanel.MenuType Type
    {
        get { return menuType; }
    }

    public TweenPosition Mover
    {
        get { return mMover; }
    }
}
