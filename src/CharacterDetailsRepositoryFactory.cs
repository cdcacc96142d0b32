/*
 * Get returns the existing details holder or, when none exists, adds one to a new GameObject.
 * CleanUp closes the holder only when one exists.
 */
using UnityEngine;

public static class CharacterDetailsRepositoryFactory {
  public static CharacterDetailsRepository Get() {
    if(!Singleton<CharacterDetailsRepositoryHolder>.InstanceExists) {
      var go = new GameObject("CharacterDetailsRepositoryHolder");
      return go.AddComponent<CharacterDetailsRepositoryHolder>();
    }
    
    return Singleton<CharacterDetailsRepositoryHolder>.Instance;
  }

  public static void CleanUp() {
    if(Singleton<CharacterDetailsRepositoryHolder>.InstanceExists) {
      Singleton<CharacterDetailsRepositoryHolder>.Instance.Close();
    }
  }
}
