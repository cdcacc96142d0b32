using UnityEngine;

public class BombFullcardMainPanelTest : MonoBehaviour 
{
	/// <summary>
	/// Render queue value kept for the particle effects on this panel.
	/// </summary>
	public int particleRenderQueue = 3018;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
