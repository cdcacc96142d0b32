using UnityEngine;

/// <summary>
/// A loaded set of sprites, looked up by the object they picture (a character, baton, key, ...).
/// </summary>
public interface SpriteProvider<T>
{
    Sprite GetSprite(T obj);
}
