/*
 * Displays the fever bonus multiplier from a ComboController as a percentage label. The controller
 * arrives with ComboController_Initialized. Combo, Combo_Broken and Fever_Decreased then recompute
 * the text, and GameOver blanks it.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class ComboBonus : BaseMonoBehaviour, IEventListener
{
    private UILabel label;

    private ComboController comboController;

    void Awake()
    {
        label = GetComponent<UILabel>();
        label.text = null;

        EventManager.instance.AddListener(this, Events.Combo);
        EventManager.instance.AddListener(this, Events.Combo_Broken);
        EventManager.instance.AddListener(this, Events.Fever_Decreased);
        EventManager.instance.AddListener(this, Events.GameOver);
        EventManager.instance.AddListener(this, Events.ComboController_Initialized);

    }

    #region IEventListener members

    public bool HandleEvent(IEvent evt)
    {
        // The event name string is parsed back into the Events enum so that it can drive the
        // switch.
        Events ev = EnumHelper.Parse<Events>(evt.GetName());
        switch (ev)
        {
            case Events.ComboController_Initialized:
                comboController = evt.GetData() as ComboController;
                UpdateLabel();
                break;
            case Events.GameOver:
                label.text = null;
                break;
            default:
                UpdateLabel();
                break;
        }

        return false;
    }

    #endregion

    private void UpdateLabel()
    {
        float percent = comboController.FeverStepBonus;
        if (percent > 0)
        {
            // The p0 format multiplies by 100 with no decimals, so a bonus of 0.25 becomes 1.25
            // and shows as X125 with a percent sign placed by the current culture.
            label.text = string.Format("X{0:p0}", 1 + percent);
        }
        else
        {
            label.text = null;
        }
    }
}
