/*
 * Drives a language picker in which at most one Language entry is active at a time. SelectEnglish
 * and SelectThai toggle their entry and then expand and brighten it while fading the others, or
 * shrink it and brighten all of them. They also unlock or lock the shared SelectLanguageButton and
 * remember the choice in currentLanguage. Awake wires that button's onClicked to SubmitButton,
 * which applies currentLanguage to Localization and loads the next scene once the backdrop fade
 * ends.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class Language
{
	public string language; 
	
	public TweenScale tweenScale;
	public UITexture frameTexture;
	
	public UITexture texture;
	public UILabel label;
	public Transform  transform;
	
	/// <summary>
	/// Set only by SelectEnglish and SelectThai, which clear it on every other entry after each
	/// toggle.
	/// </summary>
	public bool isActive = false;
}

public class SelectLanguage : BaseMonoBehaviour
{
	public List <UIButton> buttons;
	
	public Language[] Languages;
	
	public SelectLanguageButton buttonScript;
	
	private readonly Vector3 normalScale = new Vector3(0.8f, 0.8f, 0.8f);
	private readonly Vector3 expandScale = new Vector3(0.9f, 0.9f, 0.9f);
	
	public AudioClip ok;
	public AudioClip cancel;
	
	public TweenAlpha backDropAlpha;
	
	/// <summary>
	/// Empty means nothing is chosen, and SubmitButton does nothing in that state.
	/// </summary>
	private string currentLanguage = string.Empty;
	
	public bool disableEnglish;
	
	private List <TweenAlpha> buttonAlphas;
	
	public GameObject registerCodePanel;
	public UIInput      inputBox;
	private TweenScale[] registerCodeScales;
	private bool isAllowClick;
	
	private void Awake ()
	{
		// Locking first keeps submit disabled and greyed until a language is picked.
		buttonScript.Lock();
		buttonScript.onClicked += SubmitButton;
		buttonAlphas = new List<TweenAlpha>();
		foreach (UIButton ins in buttons)
		{
			buttonAlphas.Add(ins.gameObject.GetComponent<TweenAlpha>());
		}
		
		registerCodeScales = registerCodePanel.transform.FindChild("RegisterCodeInputAnchor").FindChild("Textbox").GetComponents<TweenScale>();
		
		isAllowClick = true;
	}

	private void SetFade (Language language)
	{
		language.frameTexture.color = Color.gray;
		language.texture.color = Color.gray;
		language.label.color = Color.gray;		
	}

    /// <summary>
    /// When disableEnglish is set, the English entry is skipped and keeps whatever colours it
    /// already had.
    /// </summary>
    private void SetBright ( Language language )
    {
		if ( disableEnglish )
		{
			if ( language.language != "English" )
			{
				language.frameTexture.color = Color.white;
				language.texture.color = Color.white;
				language.label.color = Color.white;
			}
		}
		else
		{
			language.frameTexture.color = Color.white;
			language.texture.color = Color.white;
			language.label.color = Color.white;
		}	
    }
    
    private void SetForwardExpand(TweenScale tweenScale)
    {
		// Resetting before changing from/to restarts the tween at 0.8 so PlayForward runs the full
		// 0.8→0.9 range.
		tweenScale.ResetToBeginning();
		tweenScale.from = normalScale;
		tweenScale.to = expandScale;
    }
    
    private void SetForwardShrink(TweenScale tweenScale)
    {
		tweenScale.ResetToBeginning();
		tweenScale.from = expandScale;
		tweenScale.to = normalScale;    
    }

	private void PlayForwardExpand (TweenScale tweenScale)
	{
	    SetForwardExpand(tweenScale);
		tweenScale.PlayForward();		
	}

	private void PlayForwardShrink (TweenScale tweenScale)
	{
	    SetForwardShrink(tweenScale);
		tweenScale.PlayForward();	
	}
	
	public void SelectEnglish ()
	{
		// With disableEnglish set, the whole toggle is ignored and nothing changes.
		if ( !disableEnglish )
		{
			Language EN = Languages[0];
			EN.isActive = !EN.isActive;
			
			if (EN.isActive)
			{
				currentLanguage = EN.language;
				
				PlayForwardExpand(EN.tweenScale);
				SetBright(EN);
				
				foreach ( Language ins in Languages )
				{
					if ( ins.language != EN.language )
					{
						// Only the previously active entry is enlarged, so only it needs the
						// shrink animation; the others are snapped straight to 0.8.
						if ( ins.isActive )
						{
							PlayForwardShrink(ins.tweenScale);
						}
						else
						{
						    ins.transform.localScale = normalScale;
						}
						SetFade(ins);
					}
				}
				
				buttonScript.UnLocked();
				audio.PlayOneShot(ok);
			}
			else
			{
				currentLanguage = string.Empty;
				
				PlayForwardShrink(EN.tweenScale);
				foreach ( Language ins in Languages )
				{
					// SetBright leaves English untouched when it is disabled, so it stays greyed.
					SetBright(ins);
				}
				
				buttonScript.Lock();
				audio.PlayOneShot(cancel);
			}		
			
			// Other entries are cleared only after the loops above, which still need their old
			// isActive to choose shrink or snap.
			foreach ( Language ins in Languages )
			{
				if ( ins.language != EN.language )
				{
					ins.isActive = false;
				}
			}
		}
	}
	
	public void SelectThai ()
	{
		Language TH = Languages[1];
		// Mirrors SelectEnglish for Languages[1], but runs even when disableEnglish is set.
		TH.isActive = !TH.isActive;
		
		if (TH.isActive)
		{
			currentLanguage = TH.language;
			
			PlayForwardExpand(TH.tweenScale);
			SetBright(TH);
			
			foreach ( Language ins in Languages )
			{
				if ( ins.language != TH.language )
				{
					if ( ins.isActive )
					{
						PlayForwardShrink(ins.tweenScale);
					}
					else
					{
						ins.transform.localScale = normalScale;
					}	
					SetFade(ins);
				}
			}
			
			buttonScript.UnLocked();
			audio.PlayOneShot(ok);
		}
		else
		{
			currentLanguage = string.Empty;
			
			PlayForwardShrink(TH.tweenScale);
			foreach ( Language ins in Languages )
			{
				SetBright(ins);
			}
			
			buttonScript.Lock();
			audio.PlayOneShot(cancel);
		}		
		
		foreach ( Language ins in Languages )
		{
			if ( ins.language != TH.language )
			{
				ins.isActive = false;
			}
		}		
	}
	
	/// <summary>
	/// Anything not listed, including "English" and null, falls through to "en".
	/// </summary>
	public static string GetLanguageCode( string language )
	{
		switch ( language )
		{
		case "Thai": return "th";
		case "Chinese": return "zh";
		case "Japanese": return "ja";
		}
		
		return "en";
	}
	
	public void SubmitButton ()
	{
		if ( currentLanguage != string.Empty )
		{
			audio.PlayOneShot(ok);
			
			Localization.language = currentLanguage;
			
			backDropAlpha.PlayForward();
			// Scene loading waits for the backdrop fade to finish.
			backDropAlpha.SetOnFinished(()=>{
				DynamicSingleton<SceneLoader>.Instance.LoadChooseCharacterScene();
			});
		}
	}
}
