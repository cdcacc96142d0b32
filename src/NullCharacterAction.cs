using UnityEngine;


//----------------------------------------------[NullCharacterAction]
//  避免業者在行為清單中判斷null, 因此提供一個空的的行為
//----------------------------------------------[NullCharacterAction]
internal class NullCharacterAction : CharacterAction, StonesDestroyedCharacterAction {
  /// <summary>
  /// Null object for action lists: Execute does nothing, so callers need not check for null.
  /// </summary>
  public void Execute(Vector3 combinedPosition) {    
    // empty for null object
  }

  public void Execute(Vector3[] destroyPositions) {      
    // empty for null object
  }
}
