/*
 * A test panel with five buttons, each of which instantiates its own hall prefab and fades it in
 * through the prefab's GUIGachaHallWalkPanel. Start caches the buttons and their UIWidgets in two
 * parallel arrays, wires each button to its open method and enables them all. Opening a hall
 * disables and grays every button, then turns on skip mode. While skip mode is on, the next left
 * mouse press destroys the running hall, turns skip mode off and re-enables the buttons half a
 * second later.
 */
using UnityEngine;
using System.Collections;

public class BombHallOfGachaBuildTestPanel : MonoBehaviour 
{

	public GUIOnButtonItemSelected btnHall_1;
	public GUIOnButtonItemSelected btnHall_2;
	public GUIOnButtonItemSelected btnHall_3;
	public GUIOnButtonItemSelected btnHall_4;
	public GUIOnButtonItemSelected btnHall_5;

	public GameObject hall_1_prefab;
	public GameObject hall_2_prefab;
	public GameObject hall_3_prefab;
	public GameObject hall_4_prefab;
	public GameObject hall_5_prefab;

	// tools
	private GUIOnButtonItemSelected[] cacheButtons;
	private UIWidget[] cacheWidgets;

	private bool isSkiped = false;
	private GameObject runningObject;

	void Start () 
	{
		if (cacheButtons == null)
		{
			// The order here sets the index i that AllowClick uses to pair each button with
			// cacheWidgets[i].
			cacheButtons = new GUIOnButtonItemSelected[]{btnHall_1, btnHall_2, btnHall_3, btnHall_4, btnHall_5};
		}

		if (cacheWidgets == null)
		{
			cacheWidgets = new UIWidget[cacheButtons.Length];
			for (int i = 0; i < cacheButtons.Length; i ++)
			{
				// Each button's GameObject is expected to carry a UIWidget, since AllowClick tints
				// cacheWidgets[i] with no null check.
				cacheWidgets[i] = cacheButtons[i].gameObject.GetComponent<UIWidget>();
			}
		}

		// Skip mode starts off, so mouse presses are ignored until a hall has been opened.
		AllowSkip(false);

		btnHall_1.onClick 	= OpenHall_1;
		btnHall_2.onClick 	= OpenHall_2;
		btnHall_3.onClick 	= OpenHall_3;
		btnHall_4.onClick 	= OpenHall_4;
		btnHall_5.onClick 	= OpenHall_5;

		AllowClick(true);
	}

	void Update () 
	{
		// isSkiped is true only between an OpenHall_N call and the next left press;
		// GetMouseButtonDown(0) is true only on the frame the button goes down.
		if (isSkiped && Input.GetMouseButtonDown(0))
		{
			Debug.Log("on button 0");
			if (runningObject != null)
			{
				GameObject.Destroy(runningObject);
			}
			AllowSkip(false);
			// Skip mode is cleared at once, so further presses during the delay do nothing, but
			// the buttons stay disabled until Reverse finishes.
			StartCoroutine(Reverse());
		}
	}

	void AllowSkip(bool _isAllow)
	{
		isSkiped = _isAllow;
	}

	public void AllowClick(bool _isAllow)
	{
		for (int i = 0; i < cacheButtons.Length; i ++)
		{
			cacheButtons[i].AllowClick(_isAllow);
			// Enabled buttons are drawn white and disabled ones gray, so the tint always matches
			// clickability.
			Color color = _isAllow ? Color.white : Color.gray;
			cacheWidgets[i].color = color;
		}
	}

	void OpenHall_1()
	{
		// Buttons are disabled before the instance is made, so a second hall cannot be opened
		// until this one is skipped.
		AllowClick(false);
		runningObject = GameObject.Instantiate(hall_1_prefab) as GameObject;
		GUIGachaHallWalkPanel _walkPanel = runningObject.GetComponent<GUIGachaHallWalkPanel>();
		_walkPanel.FadeIn();
		AllowSkip(true);
	}

	void OpenHall_2()
	{
		AllowClick(false);
		runningObject = GameObject.Instantiate(hall_2_prefab) as GameObject;
		GUIGachaHallWalkPanel _walkPanel = runningObject.GetComponent<GUIGachaHallWalkPanel>();
		_walkPanel.FadeIn();
		AllowSkip(true);
	}

	void OpenHall_3()
	{
		AllowClick(false);
		runningObject = GameObject.Instantiate(hall_3_prefab) as GameObject;
		GUIGachaHallWalkPanel _walkPanel = runningObject.GetComponent<GUIGachaHallWalkPanel>();
		_walkPanel.FadeIn();
		AllowSkip(true);
	}

	void OpenHall_4()
	{
		AllowClick(false);
		runningObject = GameObject.Instantiate(hall_4_prefab) as GameObject;
		GUIGachaHallWalkPanel _walkPanel = runningObject.GetComponent<GUIGachaHallWalkPanel>();
		_walkPanel.FadeIn();
		AllowSkip(true);
	}

	void OpenHall_5()
	{
		AllowClick(false);
		runningObject = GameObject.Instantiate(hall_5_prefab) as GameObject;
		GUIGachaHallWalkPanel _walkPanel = runningObject.GetComponent<GUIGachaHallWalkPanel>();
		_walkPanel.FadeIn();
		AllowSkip(true);
	}

	IEnumerator Reverse()
	{
		// The 0.5 s wait keeps the buttons inactive briefly after a skip before they can be
		// clicked again.
		yield return new WaitForSeconds(0.5f);
		AllowClick(true);
	}
}
