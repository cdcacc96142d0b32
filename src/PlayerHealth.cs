/*
 * Drives an NGUI health bar sprite toward the player's HP percent. Data initialization sets the
 * fill directly, and damage, cure and death events start a timed animation that Update runs until
 * the fill reaches the target. It also maps the bar's current fill edge into world space for
 * effect trails, and it sets the HP label's animation speed to twice its own.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class PlayerHealth: Singleton<PlayerHealth>, IEventListener 
{ 	
	public float animationSpeed; 
	public float animationDeathTime = 0.5f;
	private float tempAnimationSpeed;
	private UISprite health; 
	private PlayerData playerData; 
	public float enemyAttackDestinationDeep;
	private Vector3 position3d;
	bool isPlaying = false;
	private Camera calculateCamara;
	private Bounds bounds;
	private Transform root;
	private PlayerHpLabel playerHp;
	private float playerHpSpeedScale = 2.0f;
	
	private void Awake()
	{
		health = this.GetComponent<UISprite>();
		playerHp= GameObject.FindObjectOfType<PlayerHpLabel>();
		
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Player_TakeDamage);
		EventManager.instance.AddListener(this, Events.Player_Cure);
        EventManager.instance.AddListener(this, Events.Player_Death);

	}

	void Start()
	{
		Vector3 currentHealthPos = UICamera.mainCamera.WorldToScreenPoint(health.cachedTransform.position);
		// Projects the bar's screen position into the main camera's world at depth
		// enemyAttackDestinationDeep, giving the point that Position3d returns.
		position3d = Camera.main.ScreenToWorldPoint(new Vector3(currentHealthPos.x, currentHealthPos.y, enemyAttackDestinationDeep));
		
		root = NGUITools.GetRoot(gameObject).transform;
		
		bounds = health.CalculateBounds(root);
		calculateCamara = GameObject.FindWithTag("Top_Effect_Camera").camera;

		// Keeps the Inspector speed so that non-death events can restore it after a death has
		// changed it.
		tempAnimationSpeed = animationSpeed;
        playerHp.animationSpeed = animationSpeed * playerHpSpeedScale;

	}

	public bool IsPlaying
	{
		get
		{
			return isPlaying;
		}
	}

	public Vector3 Position3d
	{
		get
		{
			return position3d;
		}
	}

	public bool HandleEvent (IEvent evt)
	{
		Events evtName = EnumHelper.Parse<Events>(evt.GetName());
		if(evtName.Equals(Events.Data_Initialized))
		{
			playerData = ((GameContext) evt.GetData()).PlayerData;
			health.fillAmount = playerData.HpPercent;
		}
        else if (evtName.Equals(Events.Player_Death))
        {
            // Sets the speed so the current fill drains in animationDeathTime, e.g. fill 0.8 and
            // 0.5 s gives 1.6 per second.
            animationSpeed = health.fillAmount / animationDeathTime;
            playerHp.animationSpeed = animationSpeed * playerHpSpeedScale;
			UpdateHealth();
        }
        else
        {
            animationSpeed = tempAnimationSpeed;
            playerHp.animationSpeed = animationSpeed * playerHpSpeedScale;
			UpdateHealth();
		}

		return false;
	}

	public Vector3 GetTrailPosition()
	{
		Camera usedCamara = calculateCamara;

		// The x coordinate sits at the fill fraction along the bar's bounds, e.g. fill 0.5 gives
		// the bar's horizontal center, in root-local space.
		Vector3 position = root.TransformPoint(new Vector3(bounds.min.x + bounds.size.x * health.fillAmount, bounds.center.y, 0));
		Vector3 screenPosition = UICamera.mainCamera.WorldToScreenPoint(position);
		// The screen depth is the negative of the effect camera's z, so for a camera looking along
		// +z the point lands on the z = 0 plane.
		screenPosition.z = -usedCamara.transform.position.z;
		return usedCamara.ScreenToWorldPoint(screenPosition);
	}

	public Vector3 GetTrailPosTopUILayer()
	{
		Vector3 position = root.TransformPoint(new Vector3(bounds.min.x + bounds.size.x * health.fillAmount, bounds.center.y, 0));
		return position;
	}

	public Vector3 GetTrailPosTopUILayerAfterHeal(int heal)
	{
		// Heal as a fraction of max HP, e.g. 50 of 200 adds 0.25 to the fill. The sum is not
		// clamped, so it can pass the bar's end.
		float healthFactor = (float)heal / (float)playerData.MaxHp;
		Vector3 position = root.TransformPoint(new Vector3(bounds.min.x + bounds.size.x * (health.fillAmount+healthFactor), bounds.center.y, 0));
		return position;
	}

	void UpdateHealth()
	{
		isPlaying = true;
	}

	private void Update()
	{
		if(isPlaying)
		{
			float targetPercent = playerData.HpPercent;
			float currentValue = health.fillAmount;
		    // Moves toward the target by deltaTime times speed and clamps so it never overshoots.
		    // The flag clears only on the frame after the values match.
		    if (currentValue != targetPercent)
		    {
		        if (currentValue > targetPercent)
		        {
		            currentValue -= TimeManager.deltaTime* animationSpeed;
		            if(currentValue < targetPercent)
		            {
		                currentValue = targetPercent;
		            }
		        }
		        else
		        {
		            currentValue += TimeManager.deltaTime * animationSpeed;
		            if(currentValue > targetPercent)
		            {
		                currentValue = targetPercent;
		            }
		        }
		        health.fillAmount = currentValue;
		      
		    }
		    else
		    {
		        isPlaying = false;
            }
		}
	}
}
