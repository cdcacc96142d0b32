/*
 * Singleton that holds the UI sound-effect clips and plays one on request through
 * NGUITools.PlaySound at the SFX volume read from SoundSettingManager. Every play method takes a
 * flag and does nothing when it is false, so callers can pass a mute or enable condition straight
 * through.
 */
using UnityEngine;

public class GUIMainSound : Singleton<GUIMainSound>
{
	//------------------------------------------------------------
	// Const
	//------------------------------------------------------------
	public const string PREFAB_PATH = "GUIMainSound";
	
	//------------------------------------------------------------
	// resource 
	//------------------------------------------------------------
	public AudioClip okSound;
	/// <summary>
	/// These public AudioClip fields are not assigned anywhere in this class; they have to be set
	/// from outside, such as in the Unity inspector, before the matching method has anything to
	/// play.
	/// </summary>
	public AudioClip cancelSound;
	public AudioClip openCardSound;
	
	public AudioClip msSound;
	public AudioClip ozSound;
	
	public AudioClip fillStaminaSound;
	
	public AudioClip slideIconSound;
	public AudioClip cancelBackSound;

	public AudioClip letsRockSound;
	public AudioClip letsRockSound2;
	public AudioClip selectSound;
	
	public AudioClip errorAlertSound;
	public AudioClip discSound;
	public AudioClip woodSlideSound;
	
	/// <summary>
	/// Private, unlike the other play methods, so only code inside this class can call it.
	/// </summary>
	void SlideIconSound(bool on)
	{
		if (on) NGUITools.PlaySound(slideIconSound, SoundSettingManager.SFXVolume);
	}
		
	/// <summary>
	/// The flag defaults to true here and in the next five methods, so a bare call plays the sound.
	/// </summary>
	public void OkPlaySound(bool on = true)
	{
		if (on) NGUITools.PlaySound(okSound, SoundSettingManager.SFXVolume);
	}
	
	public void CancelPlaySound(bool on = true)
	{
		if (on) NGUITools.PlaySound(cancelSound, SoundSettingManager.SFXVolume);
	}
	
	public void PlayOpenCard(bool on = true)
	{
		if (on) NGUITools.PlaySound(openCardSound, SoundSettingManager.SFXVolume);
	}
	
	/// <summary>
	/// 메르디안 석
	/// </summary>
	/// <param name="on">If set to <c>true</c> on.</param>
	public void MelodianStonePlaySound(bool on = true)
	{
		if (on) NGUITools.PlaySound(msSound, SoundSettingManager.SFXVolume);
	}
	
	public void OzCoinPlaySound(bool on = true)
	{
		if (on) NGUITools.PlaySound(ozSound, SoundSettingManager.SFXVolume);
	}    

	public void FillStaminaPlaySound(bool on = true)
	{
		if (on) NGUITools.PlaySound(fillStaminaSound, SoundSettingManager.SFXVolume);
	}

	/// <summary>
	/// This method and the ones after it have no default for the flag, so every call must pass it
	/// explicitly.
	/// </summary>
	public void CancelBackPlaySound(bool on)
	{
		if (on) NGUITools.PlaySound(cancelBackSound, SoundSettingManager.SFXVolume);
	}

	public void SelectPlaySound(bool on)
	{
		if (on) NGUITools.PlaySound(selectSound, SoundSettingManager.SFXVolume);
	}

	public void ErrorPlaySound(bool on)
	{
		if (on) NGUITools.PlaySound(errorAlertSound, SoundSettingManager.SFXVolume);
	}

	public void DiscPlaySound(bool on)
	{
		if (on) NGUITools.PlaySound(discSound, SoundSettingManager.SFXVolume);
	}

	public void WoodPlaySound(bool on)
	{
		if (on) NGUITools.PlaySound(woodSlideSound, SoundSettingManager.SFXVolume);
	}

	/// <summary>
	/// The two LetsRock methods are backed by separate clips, and each plays only its own.
	/// </summary>
	public void LetsRockPlaySound(bool on)
	{
		if (on) NGUITools.PlaySound(letsRockSound, SoundSettingManager.SFXVolume);
	}

	public void LetsRockPlaySound2(bool on)
	{
		if (on) NGUITools.PlaySound(letsRockSound2, SoundSettingManager.SFXVolume);
	}
}
