/*
 * Keeps a scene-level skill factory that forwards skill creation to a CharacterSkillFactoryImpl
 * loaded with names and descriptions. A language change swaps in a newly loaded factory. A data
 * reset, an inventory flush or an empty main map closes and destroys the holder, and its OnDestroy
 * closes the factory.
 */
using System.Collections.Generic;
using UnityEngine;

internal class CharacterSkillFactoryHolder : Singleton<CharacterSkillFactoryHolder>, CharacterSkillFactory, IEventListener {
  private CharacterSkillFactory factory;

  private void Awake() {
    factory = new CharacterSkillFactoryImpl(false);
    EventManager.instance.AddListener(this, Events.Data_Initialized);
    EventManager.instance.AddListener(this, Events.Inventory_Flushed);
    EventManager.instance.AddListener(this, Events.Empty_MainMap);
    EventManager.instance.AddListener(this, Events.ChangeLanguage);
  }

  protected override void OnDestroy() {
    base.OnDestroy();

    if(factory != null) {
      factory.Close();
    }
  }

  public bool HandleEvent(IEvent evt) {
     if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
        factory = new CharacterSkillFactoryImpl(false);
      } else {
        Close();
      }

      return false;
  }

  public CharacterSkill Get(CharacterSkillConfig config) {
    return factory.Get(config);
  }

  /// <summary>
  /// Calls Get once per config in list order, so an unknown template leaves a null entry at that
  /// position.
  /// </summary>
  public List<CharacterSkill> GetAll(List<CharacterSkillConfig> configs) {    
    var returnValue = new List<CharacterSkill>();
    
    foreach(var config in configs) {
      returnValue.Add(factory.Get(config));
    }

    return returnValue;
  }

  /// <summary>
  /// Listener removal is skipped when the event manager no longer exists.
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
