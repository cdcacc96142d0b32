using System.Collections.Generic;

/// <summary>
/// Plain public fields so the pending actions and their remaining delays are saved with the context.
/// </summary>
[System.Serializable]
[SerializeAll]
public class DelayedActionControllerState
{
    public Dictionary<DelayedAction, float> actionList;
    public bool pause;
}
