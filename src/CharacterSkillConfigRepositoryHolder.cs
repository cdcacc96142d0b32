/*
 * Keeps a scene-level component that forwards skill config lookups to a flat-file repository
 * loaded in Awake. It has no language event: any of its three subscribed events closes it.
 * OnDestroy then closes the repository, and the next holder the factory creates reloads the data.
 */
using System.Collections.Generic;
using UnityEngine;

internal class CharacterSkillConfigRepositoryHolder : Singleton<CharacterSkillConfigRepositoryHolder>, CharacterSkillConfigRepository, IEventListener {
  private CharacterSkillConfigRepository repo;

  private void Awake() {
    repo = new FlatFileCharacterSkillConfigRepository();

    EventManager.instance.AddListener(this, Events.Data_Initialized);
    EventManager.instance.AddListener(this, Events.Inventory_Flushed);
    EventManager.instance.AddListener(this, Events.Empty_MainMap);    
  }

  protected override void OnDestroy() {
    base.OnDestroy();

    if(repo!=null) {
      repo.Close();
    }
  }

  /// <summary>
  /// Every event closes the holder regardless of its name, and false is returned.
  /// </summary>
  public bool HandleEvent(IEvent evt) {
    Close();
    return false;
  }

  public CharacterSkillConfig FindById(int id) {
    return repo.FindById(id);
  }

  public List<CharacterSkillConfig> FindAll() {
    return repo.FindAll();
  }

  public void Close() {
    if(EventManager.InstanceExists) {
      EventManager.instance.DetachListener(this, Events.Data_Initialized);
      EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
      EventManager.instance.DetachListener(this, Events.Empty_MainMap);
    }

    Destroy(gameObject);
  }
}
