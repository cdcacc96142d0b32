using System.Collections.Generic;

[System.Serializable]
[SerializeAll]
public class GameControllerState {
  public GameController.State currentState;
  public float remainingCombineAndDestroyAnimationTime;
  public float remainingFitAndFillAnimationTime;
  public int chainsCombo;
  
  public List<CombinationInfo> combines;
  public List<StoneGroup> destroys;
  public List<StonePosition> transformedPositions;
  public List<StoneMoved> moveds;
  public List<StonePosition> newPositions;

  /// <summary>
  /// True when combines, destroys or transformedPositions holds at least one entry, with a null
  /// list counted as zero. moveds and newPositions are left out, so null combines with two destroys
  /// gives true.
  /// </summary>
  public bool AnyCombiningDestroyingTransfroming {
    get {
      return (combines != null ? combines.Count : 0) +
             (destroys != null ? destroys.Count : 0) +
             (transformedPositions != null ? transformedPositions.Count : 0) > 0;
    }
  }
}
