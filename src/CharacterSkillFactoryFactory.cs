/*
 * Returns the single skill factory holder, adding one on a new GameObject first when none exists.
 * CleanUp closes the holder if it exists.
 */
using UnityEngine;

public static class CharacterSkillFactoryFactory {
  public static CharacterSkillFactory Get() {
    if(!Singleton<CharacterSkillFactoryHolder>.InstanceExists) {
      var go = new GameObject("CharacterSkillFactoryHolder");
      go.AddComponent<CharacterSkillFactoryHolder>();
    }
    
    return Singleton<CharacterSkillFactoryHolder>.Instance;
  }

  public static void CleanUp() {
    if(Singleton<CharacterSkillFactoryHolder>.InstanceExists) {
      Singleton<CharacterSkillFactoryHolder>.Instance.Close();
    }
  }
}
