/*
 * A character-selection screen with two toggleable portraits. Choosing one swaps its texture to
 * the chosen image, tweens it up from 0.8 to 0.85 scale, resets the other portrait, updates the
 * label and unlocks submit; choosing it again reverts it and locks submit. The pending choice
 * lives in tempCharacterSex until SubmitButton copies it to Player and loads the tutorial scene
 * once the backdrop fade ends. Start must run before any choice, since it hooks the submit button
 * and caches the transforms that the choice methods use.
 */
using UnityEngine;

public class ChooseCharacter : BaseMonoBehaviour
{
	#region Inspector
	public AudioClip OkAudio;
	public AudioClip CancelAudio;
	
	public GameObject ChooseCharacterUIRoot; // Parent Utama Dari Script Ini
	public GameObject BoyObject;
	public GameObject GirlObject;	
	
	public ChooseCharacterButton SubmitButtonScript;
	public TweenScale BoyTweenScale;
	public TweenScale GirlTweenScale;		
	
	public UITexture BoyUITexture;
	public UITexture GirlUITexture;
	
	public Texture BoyNone;
	public Texture GirlNone;
	
	public Texture BoyChoose;
	public Texture GirlChoose;
	
	public UILabel Label;
	
	public TweenAlpha backDropAlpha;
	#endregion
	
	#region Property Private 
	private Sex tempCharacterSex;
	private Transform BoyTransform;
    private Transform GirlTransform;
	private bool isChooseBoy;
	private bool isChooseGirl;
	/// <summary>
	/// Resting scale of a portrait; the other portrait is snapped or tweened back to this value
	/// when one is chosen.
	/// </summary>
	private Vector3 initialScale = new Vector3(.8f, .8f, .8f);
	private Vector3 expandScale = new Vector3(.85f, .85f, .85f);
	#endregion
	
	#region Unity Method
	void Start () 
	{
		// Submit stays locked until a character is chosen, so SubmitButton cannot run with
		// Sex.None from the first click.
		SubmitButtonScript.Lock();
		SubmitButtonScript.onClicked += SubmitButton;
		
		BoyTransform = BoyObject.transform;
        GirlTransform = GirlObject.transform;
	}
	#endregion	
	
	#region SetMethod
	/// <summary>
	/// Each of these setters resets the tween before changing its endpoints, so the following
	/// PlayForward starts from the new from value rather than wherever the last tween stopped.
	/// </summary>
	private void SetForwardExpandBoy()
	{
	   	BoyTweenScale.ResetToBeginning();
	   	BoyTweenScale.@from = initialScale;
	   	BoyTweenScale.to = expandScale;
	}
	
	private void SetForwardShrinkBoy()
	{
	   	BoyTweenScale.ResetToBeginning();
	   	BoyTweenScale.@from = expandScale;
	   	BoyTweenScale.to = initialScale;		
	}

	private void SetForwardExpandGirl()
	{
	   	GirlTweenScale.ResetToBeginning();
	   	GirlTweenScale.@from = initialScale;
	   	GirlTweenScale.to = expandScale;
	}
	
	private void SetForwardShrinkGirl()
	{
	   	GirlTweenScale.ResetToBeginning();
	   	GirlTweenScale.@from = expandScale;
	   	GirlTweenScale.to = initialScale;
	}
	#endregion	
	
	#region Pilih Karakter
	public void ChooseMaleCharacter()
	{
		// A second press on the same portrait flips the flag back and takes the deselect branch.
		isChooseBoy = !isChooseBoy;		
		if(isChooseBoy == true)
		{   
			tempCharacterSex = Sex.Male;
			BoyUITexture.mainTexture = BoyChoose;	
			SetForwardExpandBoy();
			BoyTweenScale.PlayForward();		
			
			GirlUITexture.mainTexture = GirlNone;		
			// Only a girl portrait that was chosen is tweened down; otherwise it is already at
			// rest and is set to initialScale directly.
			if(isChooseGirl == true)
			{
				SetForwardShrinkGirl();
				GirlTweenScale.PlayForward();				
			}
			else
			{
				GirlTransform.localScale = initialScale;
			}			
			
			Label.text = " CHOOSE A BOY ";
			SubmitButtonScript.UnLocked();
			audio.PlayOneShot(OkAudio);
		}
		else
		{         
			tempCharacterSex = Sex.None;
			BoyUITexture.mainTexture = BoyNone;
			SetForwardShrinkBoy();
			BoyTweenScale.PlayForward();			
			
			Label.text = " BOY OR GIRL ?";
			SubmitButtonScript.Lock();
			audio.PlayOneShot(CancelAudio);
		}	
		
		// Clears the other flag so the girl is never marked chosen while the boy branch has just
		// run.
		isChooseGirl = false;
	}
	
	public void ChooseFemaleCharacter()
	{
		isChooseGirl = !isChooseGirl;
		if(isChooseGirl == true)
		{		
		    tempCharacterSex = Sex.Female;
		    GirlUITexture.mainTexture = GirlChoose;
			SetForwardExpandGirl();
			GirlTweenScale.PlayForward();
		    	
			BoyUITexture.mainTexture = BoyNone;		
			if(isChooseBoy == true)
			{
				SetForwardShrinkBoy();
				BoyTweenScale.PlayForward();
			}
			else
			{
				BoyTransform.localScale = initialScale;
			}			
			
			Label.text = " CHOOSE A GIRL ";
			SubmitButtonScript.UnLocked();
			audio.PlayOneShot(OkAudio);
		}
		else
		{
	    	tempCharacterSex = Sex.None;
	    	GirlUITexture.mainTexture = GirlNone;
			SetForwardShrinkGirl();
			GirlTweenScale.PlayForward();
        	
        	Label.text = " BOY OR GIRL ?";			
			SubmitButtonScript.Lock();
			audio.PlayOneShot(CancelAudio);
		}
		isChooseBoy = false;
	}
	
	public void SubmitButton()
	{
		// Guards against Sex.None, which both deselect branches store.
		if(tempCharacterSex != Sex.None)
		{
			audio.PlayOneShot(OkAudio);        
			Player.Instance.PlayerSex = tempCharacterSex;
			backDropAlpha.PlayForward();
			// The scene load and the unsubscribe from the submit button wait until the backdrop
			// fade has finished.
			backDropAlpha.SetOnFinished(delegate
			{
				SceneLoader.Instance.LoadGameTutorialScene();				
				SubmitButtonScript.onClicked -= SubmitButton;				
			});			
		}
	}
	#endregion		
}
