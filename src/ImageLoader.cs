/*
 * Loads game images and hands each one to a callback instead of returning it. The medium
 * phantom-key image and the trigger image arrive as Sprite, and all others as Texture2D.
 * Phantom-key images are keyed by EnemyDetails, except the large one, which takes a PhantomKey.
 */
using System;
using UnityEngine;

public interface ImageLoader
{
	void LoadCharacterMedium(Character character, Action<Texture2D> callback);
	void LoadCharacterLarge(Character character, Action<Texture2D> callback);
	void LoadPhantomKeyMedium(EnemyDetails enemy, Action<Sprite> callback);
	void LoadPhantomKeyLarge(PhantomKey phantomKey, Action<Texture2D> callback);
	void LoadPhantomKeySmall(EnemyDetails enemy, Action<Texture2D> callback);
	void LoadBatonLarge(Baton baton, Action<Texture2D> callback);
	void LoadItemImage(ItemDetails itemDetails, Action<Texture2D> callback);
	void LoadPhantomkeyTriggerImage(EnemyDetails enemy, Action<Sprite> callback);
}
