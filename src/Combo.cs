/*
 * Shows the current combo count in a label and replays a tween each time the combo changes.
 * GameData arrives with Data_Initialized; after that, Combo, Combo_Broken and GameOver refresh the
 * label, and once GameOver has arrived the label stays empty.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(UILabel))]
public class Combo : BaseMonoBehaviour, IEventListener
{
    private UILabel label;

    private GameData gameData;

    private UITweener tweener;

    private Transform thisTransform;

    private bool isGameOver;

    void Awake()
    {
        thisTransform = transform;

        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Combo);
        EventManager.instance.AddListener(this, Events.Combo_Broken);
        EventManager.instance.AddListener(this, Events.GameOver);
        tweener = GetComponent<UITweener>();
        label = GetComponent<UILabel>();
        label.text = null;
    }

    #region IEventListener members

    public bool HandleEvent(IEvent evt)
    {
        // Events are matched by name string; the initial data sets the text without animating, so
        // a combo already in progress appears without a tween.
        if (evt.GetName().Equals(Events.Data_Initialized.ToString()))
        {
            gameData = ((GameContext)evt.GetData()).GameData;

            if (gameData.Combo > 0)
            {
                label.text = gameData.Combo.ToString();
            }
        }
        else
        {
            if (evt.GetName().Equals(Events.GameOver.ToString()))
            {
                isGameOver = true;
            }

            UpdateLabelWithAnimation();
        }

        return false;
    }

    #endregion IEventListener members

    void UpdateLabelWithAnimation()
    {
        // A zero combo, as after Combo_Broken, or any call after GameOver clears the text instead
        // of animating.
        if (gameData.Combo > 0 && !isGameOver)
        {
            this.label.text = gameData.Combo.ToString();
            tweener.enabled = true;
            // Rewinding before PlayForward restarts the tween from its first frame, even if the
            // previous tween is still running.
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }
        else
        {
            label.text = null;
        }
    }

    /// <summary>
    /// Puts the label back to unit scale once the tween ends.
    /// </summary>
    public void OnTweenFinished()
    {
        thisTransform.localScale = Vector3.one;
    }
}
