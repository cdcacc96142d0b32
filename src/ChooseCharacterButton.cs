/*
 * A character-selection button that dims while pressed or locked and raises onClicked when
 * clicked. Awake wires both base-class handlers. Lock and UnLocked set a flag that the handlers
 * check, and also switch the base class's click permission.
 */
using UnityEngine;

public class ChooseCharacterButton : GUI2DBaseButtonBouncer
{
    public UITexture slotTexture;
    public UILabel nameLabel;

    private bool isLocked = false;

    public System.Action onClicked;

    //---------------------------------------------------------
    private void Awake()
    {
        InitSet();
        SetValueOnButtonBounce();
    }
    //---------------------------------------------------------
    private void SetValueOnButtonBounce()
    {
        // onClicked is raised only after PlayOnceScaleOnTween finishes, so the bounce animation
        // plays before the listener reacts.
        onClick = () =>
        {
            if (!isLocked)
            {
                PlayOnceScaleOnTween(() =>
                {
                    OnItemClick();
                });
            }
        };

        // Pressing inside grays the art, and releasing or dragging out restores white. Releasing
        // inside raises onClicked at once, without the tween.
        onPressed = (bt) =>
        {
            if (!isLocked)
            {
                if (bt == MouseEvents.DownIn)
                {
                    DropItem(true);
                }

                if (bt == MouseEvents.DownOut)
                {
                    DropItem(false);
                }

                if (bt == MouseEvents.Up)
                {
                    DropItem(false);
                }

                if (bt == MouseEvents.UpIn)
                {
                    OnItemClick();
                }
            }
        };
    }

    private void OnItemClick()
    {
        if (onClicked != null)
        {
            onClicked();
        }
    }

    public void Lock()
    {
        // Gray is applied first so a locked button looks pressed. UnLocked reverses each step.
        DropItem(true);
        isLocked = true;
        AllowClick(false);
    }

    public void UnLocked()
    {
        DropItem(false);
        isLocked = false;
        AllowClick(true);
    }

    private void DropItem(bool _isDrop)
    {
        if (_isDrop)
        {
            slotTexture.color = Color.gray;
            nameLabel.color = Color.gray;
        }
        else
        {
            slotTexture.color = Color.white;
            nameLabel.color = Color.white;
        }
    }
}
