/*
 * Keeps one scene-level component that answers character detail queries by forwarding each call to
 * a flat-file repository built in Awake. It listens for four events. A language change rebuilds
 * the repository. Any of the other three closes the holder, detaching its listeners and destroying
 * its GameObject, after which OnDestroy closes the repository. The factory's next Get then creates
 * a fresh holder that loads the data again.
 */
using System.Collections.Generic;
using UnityEngine;

internal class CharacterDetailsRepositoryHolder : Singleton<CharacterDetailsRepositoryHolder>, CharacterDetailsRepository, IEventListener {
  private CharacterDetailsRepository repo;

  private void Awake() {
    repo = new FlatFileCharacterDetailsRepository();

    EventManager.instance.AddListener(this, Events.Data_Initialized);
    EventManager.instance.AddListener(this, Events.Inventory_Flushed);
    EventManager.instance.AddListener(this, Events.Empty_MainMap);
    EventManager.instance.AddListener(this, Events.ChangeLanguage);
  }

  protected override void OnDestroy() {
    base.OnDestroy();

    if(repo!=null) {
      repo.Close();
    }
  }

  /// <summary>
  /// Always returns false. Only the ChangeLanguage name is told apart, and every other subscribed
  /// event closes the holder.
  /// </summary>
  public bool HandleEvent(IEvent evt) {
    if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
      repo = new FlatFileCharacterDetailsRepository();
    } else {
      Close();
    }

    return false;
  }

  public CharacterDetails FindByUid(string uid) {
    return repo.FindByUid(uid);
  }

  public CharacterDetails FindById(int id) {
    return repo.FindById(id);
  }

  public List<CharacterDetails> FindAll(bool includeNoCardDrop = false) {
    return repo.FindAll(includeNoCardDrop);
  }
  
  public CharacterDetails FindByParent(CharacterDetails parent) {
    return repo.FindByParent(parent);
  }

  [System.Obsolete]
  public List<Character> FindEvolutions(Character character) {
    return repo.FindEvolutions(character);
  }

  [System.Obsolete]
  public int CountEvolutions(Character character) {
    return repo.CountEvolutions(character);
  }

  [System.Obsolete]
  public Character FindRegress(Character character) {
    return repo.FindRegress(character);
  }

  /// <summary>
  /// Listeners are detached only while the event manager still exists. Destroy takes effect later
  /// in the frame, so queries still reach the repository until then.
  /// </summary>
  public void Close() {
    if(EventManager.InstanceExists) {
      EventManager.instance.DetachListener(this, Events.Data_Initialized);
      EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
      EventManager.instance.DetachListener(this, Events.Empty_MainMap);
      EventManager.instance.DetachListener(this, Events.ChangeLanguage);
    }

    Destroy(gameObject);
  }
}
