/*
 * Each click flips isPlaying and sets the label to "Close" when it is on and "Open" when it is
 * off.
 */
using UnityEngine;

public class BombTestButtonEvent : MonoBehaviour 
{
	public UILabel label;
	public GameObject prefab;

	private bool isPlaying = false;

	void OnClick()
	{
		Debug.Log("on clikc");

		isPlaying = !isPlaying;

		label.text = isPlaying ? "Close" : "Open";
	}
}
