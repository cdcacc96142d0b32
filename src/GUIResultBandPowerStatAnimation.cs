/*
 * Blinks the stats that rose on a musician's result slot. Execute writes the labels, collects the
 * hp, attack, recovery and critical labels whose value went up, and starts a looping alpha fade.
 * Update drives the fade each frame; at the end of every cycle OnChange swaps those labels and the
 * level label between old and new values and colours, then raises onChanged. Stop ends the loop
 * and leaves the new values showing. If no stat rose, Execute does not start the loop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent (typeof(GUIResultMusicianBandNoteSlot))]
public class GUIResultBandPowerStatAnimation : MonoBehaviour
{
	private GUICharacterBaseNoteSlotInfo mSlot;
	private CharacterLevelUpInfo mOldInfo;
	private CharacterLevelUpInfo mCurrentInfo;
	public Color fromColor = new Color(0f, 0f, 0f, 1f);
	public Color toColor = new Color(0f, 0.565f, 0.145f, 1f);
	public float duration = 1f;
	/// <summary>
	/// Maps cycle progress from 0 to 1 onto fade progress; the default is linear.
	/// </summary>
	public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public float fromAlpha = 1;
	public float delay;
	public float toAlpha;
	/// <summary>
	/// True while the labels show the old values; flipped at the end of each cycle.
	/// </summary>
	bool isFromStart;
	bool isPlaying;
	bool mStarted = false;
	float countTime = 0f;
	/// <summary>
	/// Alpha span toAlpha - fromAlpha; with the defaults 1 and 0 it is -1, so each cycle fades from
	/// opaque to clear.
	/// </summary>
	float average = 0f;
	GUIResultMusicianBandNoteSlot noteSlot;
	private List<UIWidget> mWidgets = new List<UIWidget>();
	public Action<bool> onChanged;
	private Color levelColour = Color.white;

	public void Execute (CharacterLevelUpInfo _oldInfo, CharacterLevelUpInfo _currentInfo)
	{
		if (mSlot == null) mSlot = gameObject.GetComponent<GUICharacterBaseNoteSlotInfo>();

		if (noteSlot == null) {
			noteSlot = gameObject.GetComponent<GUIResultMusicianBandNoteSlot>();
			GUISpriteNameResident sprName = GUISpriteNameResident.Instance;
			// Any instrument outside these five throws.
			switch(noteSlot.SlotType)
			{
				case MusicalInstrument.String:
					levelColour = sprName.Color_String;
					break;
				case MusicalInstrument.Keyboard:
					levelColour = sprName.Color_Keyboard;
					break;
				case MusicalInstrument.Wind:
					levelColour = sprName.Color_Wind;
					break;
				case MusicalInstrument.Percussion:
					levelColour = sprName.Color_Percussion;
					break;
				case MusicalInstrument.Mystery:
					levelColour = sprName.Color_Mystery;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		mOldInfo = _oldInfo;
		mCurrentInfo = _currentInfo;

		CharacterLevelUpInfo toInfo = isFromStart ? mOldInfo : mCurrentInfo;

		mSlot.hpLabel.text = toInfo.hp.ToString ("#,0");
		mSlot.atkLabel.text = toInfo.atk.ToString ("#,0");
		mSlot.recLabel.text = toInfo.rec.ToString ("#,0");
		mSlot.criLabel.text = toInfo.critical.ToString ("P0");

		// At max level the text is LV.MAX; otherwise the current level is shown even when toInfo
		// is the old info.
		string levelText = toInfo.level >= mSlot.Value.MaxLevel ? "LV.MAX" : "LV." + mCurrentInfo.level.ToString ("#,0");
		noteSlot.levelLabel.text = levelText;

		if (!gameObject.activeSelf) {
			transform.gameObject.SetActive (true);
		}
		CompareToWidgets ();

		if (mWidgets.Count > 0) {
			// The fade setup runs only on the first Execute after a Stop, so repeated calls keep
			// the running cycle's timing.
			if (!mStarted)
			{
				average = toAlpha - fromAlpha;
				mStarted = true;
				isFromStart = true;
				countTime = 0f;
			}
			isPlaying = true;
		}
	}

	public void Stop ()
	{
		isPlaying = false;
		mStarted = false;
		for (int i = 0; i < mWidgets.Count; i++) {
			if (mWidgets [i].Equals (mSlot.hpLabel)) {
				mSlot.hpLabel.text = mCurrentInfo.hp.ToString ("#,0");
			}

			if (mWidgets [i].Equals (mSlot.atkLabel)) {
				mSlot.atkLabel.text = mCurrentInfo.atk.ToString ("#,0");
			}

			if (mWidgets [i].Equals (mSlot.recLabel)) {
				mSlot.recLabel.text = mCurrentInfo.rec.ToString ("#,0");
			}
			
			if (mWidgets [i].Equals (mSlot.criLabel)) {
				mSlot.criLabel.text = mCurrentInfo.critical.ToString ("P0");
			}
		}

		string levelText = mCurrentInfo.level >= mSlot.Value.MaxLevel ? "LV.MAX" : "LV." + mCurrentInfo.level.ToString ("#,0");
		noteSlot.levelLabel.text = levelText;
	}

	private void CompareToWidgets ()
	{
		mWidgets.Clear();

		// Only strictly increased stats blink; equal or lower values are left alone.
		if(mCurrentInfo.hp > mOldInfo.hp)
		{
			mWidgets.Add(mSlot.hpLabel);
		}

		if(mCurrentInfo.atk > mOldInfo.atk)
		{
			mWidgets.Add(mSlot.atkLabel);
		}

		if(mCurrentInfo.rec > mOldInfo.rec)
		{
			mWidgets.Add(mSlot.recLabel);
		}
		
		if(mCurrentInfo.critical > mOldInfo.critical)
		{
			mWidgets.Add(mSlot.criLabel);
		}
	}

	void Update ()
	{
		if (isPlaying) {
			// Dividing by duration makes one cycle last duration seconds. With duration 1, the
			// linear curve and the default alphas, halfway through alpha is 1 + (-1 × 0.5) = 0.5.
			countTime += Time.deltaTime / duration;
			float alpha = fromAlpha + average * curve.Evaluate (countTime);

			if (mWidgets.Count > 0)
			{
				for (int i = 0; i < mWidgets.Count; i++)
				{
					mWidgets [i].alpha = alpha;
				}
			}

			if (noteSlot != null)
			{
				noteSlot.levelLabel.alpha = alpha;
			}

			if(countTime >= 1f)
			{
				// countTime resets to 0 instead of keeping the overshoot past 1.
				isFromStart = !isFromStart;
				OnChange ();
				countTime = 0f;
			}
		}
	}

	private void OnChange ()
	{
		CharacterLevelUpInfo lastInfo = isFromStart ? mOldInfo : mCurrentInfo;
		for (int i = 0; i < mWidgets.Count; i++)
		{
			if (mWidgets [i].Equals (mSlot.hpLabel)) {
				mSlot.hpLabel.text = lastInfo.hp.ToString ("#,0");
			}

			if (mWidgets [i].Equals (mSlot.atkLabel)) {
				mSlot.atkLabel.text = lastInfo.atk.ToString ("#,0");
			}

			if (mWidgets [i].Equals (mSlot.recLabel)) {
				mSlot.recLabel.text = lastInfo.rec.ToString ("#,0");
			}
			
			if (mWidgets [i].Equals (mSlot.criLabel)) {
				mSlot.criLabel.text = lastInfo.critical.ToString ("P0");
			}
		}

		string levelText = lastInfo.level >= mSlot.Value.MaxLevel ? "LV.MAX" : "LV." + lastInfo.level.ToString ("#,0");
		noteSlot.levelLabel.text = levelText;

		Color colorInUsed = isFromStart ? fromColor : toColor;
		if (mWidgets.Count > 0)
		{
			for (int i = 0; i < mWidgets.Count; i++)
			{
				mWidgets [i].color = colorInUsed;
			}
		}

		// While old values show, the level label takes the instrument colour only if the old level
		// was already max, otherwise fromColor; while new values show, it always takes the
		// instrument colour.
		Color levelColorInUsed = lastInfo.level >= mSlot.Value.MaxLevel ? levelColour : fromColor;
		noteSlot.levelLabel.color = isFromStart ? levelColorInUsed : levelColour;

		if(onChanged != null){
			onChanged(isFromStart);
		}
	}
}
