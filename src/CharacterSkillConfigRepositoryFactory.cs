/*
 * Hands out the single skill config repository holder, creating a GameObject with one when none
 * exists. CleanUp closes the existing holder and does nothing otherwise.
 */
using UnityEngine;

public static class CharacterSkillConfigRepositoryFactory {
  public static CharacterSkillConfigRepository Get() {
    if(!Singleton<CharacterSkillConfigRepositoryHolder>.InstanceExists) {
      var go = new GameObject("CharacterSkillConfigRepositoryHolder");
      return go.AddComponent<CharacterSkillConfigRepositoryHolder>();
    }
    
    return Singleton<CharacterSkillConfigRepositoryHolder>.Instance;
  }

  public static void CleanUp() {
    if(Singleton<CharacterSkillConfigRepositoryHolder>.InstanceExists) {
      Singleton<CharacterSkillConfigRepositoryHolder>.Instance.Close();
    }
  }
}
