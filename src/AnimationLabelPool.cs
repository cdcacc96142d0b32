/*
 * Keeps a fixed set of floating number labels under this object and shows damage or heal values at
 * a world position. A label is free whenever its GameObject is inactive, so whatever deactivates
 * it, such as AnimationLabel.OnFinished, hands it back. Both create methods project the world
 * point through the main camera onto the UI camera's plane, then tint the label, fill it and
 * activate it. When every label is busy the request is dropped with a warning. A GamePause event
 * turns the label components off, and turns them back on when the game resumes.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;

public class AnimationLabelPool : Singleton<AnimationLabelPool>, IEventListener {
	
	public Color[] damageColors;
    public Color recoverColor;
	public GameObject labelPrefab;
	public int poolSize;
	public iTween.EaseType easeType;
	
	private List<UILabel> pool;
	private float uiCameraDeep;
	public Vector3 movementAnimation;
	public float animationDuration;
    public int depth;
	
	private void Awake() {
	
		GameObject gameObject = base.gameObject;
		
		// The initial capacity is poolSize; Awake fills the list with that many children and
		// nothing adds to it afterwards.
		pool = new List<UILabel>(poolSize);
		
		for(int i = 0; i < poolSize; i++) {
			
			GameObject label = NGUITools.AddChild(gameObject, labelPrefab);
			UILabel uiLabel = label.GetComponent<UILabel>();
            uiLabel.depth = depth;
			pool.Add(uiLabel);
		}
	}
	
	public void CreateDamageLabel(MusicalInstrument type, int value, Vector3 worldPosition, int status) {
		
		UILabel label;
		if(GetLabelFromPool(out label)) {
			
			StartAnimation(label, value, worldPosition, status);
		} else {
			
			Debug.LogWarning("Not enough animation label!");
		}
	}
	
    public void CreateHealLabel(int heal, Vector3 worldPosition)
    {

        UILabel label;
        if (GetLabelFromPool(out label))
        {
            StartHealAnimation(label, recoverColor, heal, worldPosition);
        }
        else
        {

            Debug.LogWarning("Not enough animation label!");
        }
    }

	private void StartAnimation(UILabel label, int value, Vector3 worldPosition, int status) {
		
		Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
		// Uses the depth set in Start: an unrotated UI camera at z = -10 gives 10, so
		// ScreenToWorldPoint lands on the z = 0 plane. Before Start runs, the depth is still zero.
		screenPosition.z = uiCameraDeep;
		
		label.cachedTransform.position = UICamera.mainCamera.ScreenToWorldPoint(screenPosition);
		// status is an index into damageColors, so it must be below that array's length.
		label.color = damageColors[status];
		label.text = value.ToString();
 		label.cachedGameObject.SetActive(true);
	}
	
	private bool GetLabelFromPool(out UILabel label) {
		
		label = null;
		for(int i = 0; i < pool.Count; i++) {
			
			if(!pool[i].cachedGameObject.activeSelf) {
				
				label = pool[i];
				return true;
			}
		}
		
		return false;
	}
	
	private void MoveFinish(UILabel label) {
		
		label.cachedGameObject.SetActive(false);
	}

	void Start () {
		
		uiCameraDeep = -UICamera.mainCamera.transform.position.z;
		EventManager.instance.AddListener(this, Events.GamePause);
	}

	public bool HandleEvent (IEvent evt)
	{
		bool paused = (bool) evt.GetData();
		
		foreach(var label in pool) {
			label.enabled = !paused;
		}
		
		return false;
	}
	
    void StartHealAnimation(UILabel label, Color color, int value, Vector3 worldPosition)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
        screenPosition.z = uiCameraDeep;

        label.cachedTransform.position = UICamera.mainCamera.ScreenToWorldPoint(screenPosition);
        label.color = color;
        label.text = value.ToString();
        label.cachedGameObject.SetActive(true);
    }
}
