/*
 * Declares an action with a float Delay that executes against a GameContext.
 */
using UnityEngine;

public interface DelayedAction
{
    #region Public Properties
    float Delay { get; }
    #endregion

    void Execute(GameContext gameContext);
}
