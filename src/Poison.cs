/*
 * Implements an enemy skill that poisons the player: a controller component on the main camera
 * deals a share of maximum HP every few seconds until a duration runs out. Poison.Execute reuses a
 * cached or scene PoisonController, or builds a new PoisonState and controller, then calls Refresh
 * to restart the timer. PoisonState holds the timer and parameters; after load, its GameStart
 * handler rebuilds the controller. The controller pauses on GameOver and Enemy_Death, resumes on
 * GameStart, ends early on ClearAllDebuff, and stores its state on application pause.
 */
using UnityEngine;


[SerializeAll]
class PoisonState:IDeserialized,IEventListener
{
	/// <summary>
	/// Whole second of the last damage tick, starting at 0. Ticks stop once this value reaches
	/// duration.
	/// </summary>
	internal int lastSec;
	/// <summary>
	/// Seconds added from TimeManager.deltaTime while unpaused and not yet expired.
	/// </summary>
	internal float runningTime;
	internal float duration;
	internal float percent;
	/// <summary>
	/// Ticks fire on whole seconds divisible by this value. It must not be zero, because Update
	/// takes currentSec % frequency.
	/// </summary>
	internal int frequency;	
	internal int enemyId;
	protected PoisonState()
	{
		
	}

	internal PoisonState(float duration,float percent,int frequency,int enemyId)
	{
		this.duration = duration;
		this.percent = percent;
		this.frequency = frequency;
		this.enemyId = enemyId;
	}
	
	public void Deserialized ()
	{
		EventManager.instance.AddListener (this,Events.GameStart);
	}
	
	public bool HandleEvent (IEvent evt)
	{
		// Any received event builds a controller and then detaches from GameStart, so a loaded
		// state creates its controller only once.
		CreateController();
		EventManager.instance.DetachListener (this,Events.GameStart);
		return false;
	}
	
	internal PoisonController CreateController()
	{
		var controller = Camera.main.gameObject.AddComponent<PoisonController>();
		// The controller shares this object, so timer changes it makes land directly in the state.
		controller.state = this;
		return controller;
	}
}

class PoisonController :BaseMonoBehaviour,IEventListener
{
	const string STATE_KEY = "Poison_State";
	PlayerData playerData;
	internal PoisonState state;
	bool pause = false;
	GameObject effect;


	public PoisonController()
	{
		
	}

	/// <summary>
	/// Retargets the shared state to another enemy's values; frequency and the timer are left for
	/// Refresh.
	/// </summary>
	public void UpdateContext(float percent,float duration,int enemyId)
	{
		state.percent = percent;
		state.duration = duration;
		state.enemyId = enemyId;
	}
	
	/// <summary>
	/// Runs before the component's first Update. On the Execute path, Refresh has already created
	/// the effect, and the null check prevents a second one; on the load path, the effect is
	/// created here.
	/// </summary>
	void Start()
	{
		playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
		EventManager.instance.AddListener(this,Events.Enemy_Death);
		EventManager.instance.AddListener(this,Events.GameStart);
		EventManager.instance.AddListener(this,Events.GameOver);
		EventManager.instance.AddListener(this,Events.ClearAllDebuff);
		if(effect==null)
		{
			effect = CreateEffect();
		}

	}

	GameObject CreateEffect()
	{
		return ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(Poison.EFFECT_PREFAB));
	}
	
	public bool HandleEvent (IEvent evt)
	{
		var eventEnum = evt.GetName().Parse<Events>();
		switch (eventEnum) 
		{
			case Events.GameOver:
			case Events.Enemy_Death:
			pause = true;
			break;
			
			case Events.GameStart:
			pause = false;
			break;
		case Events.ClearAllDebuff:
			// Pushes lastSec past the duration (duration 10 gives 11), so Update takes the end
			// branch and hides the effect on its next unpaused frame.
			state.lastSec = (int)state.duration+1;
			break;
		}
		return false;
	}
	
	void Update()
	{
		if (!pause)
		{			
			// Example: duration 10, frequency 2, percent 0.03 and MaxHp 500. Each tick deals
			// CeilToInt(15) = 15. Ticks land at seconds 2, 4, 6, 8 and 10, since second 0 equals
			// the starting lastSec. After the tick at 10, lastSec is no longer below 10.
			if(state.lastSec<state.duration)
			{
				state.runningTime +=TimeManager.deltaTime;
				int currentSec = Mathf.FloorToInt(state.runningTime);
				// The currentSec != lastSec check stops a second tick within the same second
				// across several frames.
				if(currentSec!=state.lastSec && currentSec%state.frequency==0)
				{
					Damage damage = new Damage(Mathf.CeilToInt(state.percent*playerData.MaxHp),Genre.None,false,1,true,StoneType.None,StoneLevel.First);
					playerData.TakeDamage(damage)	;
					state.lastSec = currentSec;

				}
			}
			else if(effect!=null)
			{
				// Runs once, because effect is set to null and later frames skip this branch.
				effect.SetActive(false);
				effect = null;
			}
		}
	}

	void OnApplicationPause ()
	{
		// Stores the state only once under a fixed key; later pauses leave the existing entry
		// alone.
		if(!Singleton<DataInitializer>.Instance.GameContext.ContainsKey(STATE_KEY))
		{
			Singleton<DataInitializer>.Instance.GameContext.SetValue(STATE_KEY,state);
		}
	}

	/// <summary>
	/// Restarts the poison from zero and creates the effect again if the previous run hid it.
	/// </summary>
	internal void Refresh()
	{
		state.lastSec = 0;
		state.runningTime = 0f;
		if(effect==null)
		{
			effect = CreateEffect();
		}
	}
}
[SerializeAll]
public class Poison : BaseEnemySkill,DurationSkill {

	public Poison (int id, string name, string description, SkillContext context)  : base (id, name, description)
	{
		if(!context.TryGet ("duration", out duration)) 
		{
			SkillContext.LogParameterMissing("duration");
		}

		if(!context.TryGet ("percent", out percent)) 
		{
			SkillContext.LogParameterMissing("percent");
		}

	}
	
	public override string SkillLogo {
		get {
			return "Poision";
		}
	}

	public const string EFFECT_PREFAB = "Poison";

	protected Poison()
	{

	}

	[DoNotSerialize]
	PoisonController controller;
	private float duration;
	private float percent;
	[DoNotSerialize]
	public Trigger onTrigger;
	[DoNotSerialize]
	public Filter filterPercent;
	public override void Execute ()
	{

		// controller caches the component after the first Execute. Until then, an existing
		// PoisonController in the scene is reused.
		if(controller==null)
		{
			
			controller = GameObject.FindObjectOfType<PoisonController>();
			if(controller==null)
			{
				if(filterPercent!=null){
					// filterPercent rewrites the percent field through ref, so the filtered value
					// persists and any later filter call starts from it.
					filterPercent(ref percent);
				}
				// Frequency is fixed at 2, so damage lands on even seconds.
				PoisonState state = new PoisonState(Duration,percent,2,this.Enemy.Id);
				controller = state.CreateController();


			}
			else if(controller.state.enemyId !=this.Enemy.Id)
			{
				// A controller left by another enemy is retargeted, while one from this enemy is
				// only refreshed.
				if(filterPercent!=null){
					filterPercent(ref percent);
				}
				controller.UpdateContext(percent,Duration,this.Enemy.Id);
			}
		}
		else if(onTrigger!=null)
		{
			// onTrigger runs only when the controller was already cached.
			onTrigger();
		}
		// Every path reaches this call, so each Execute restarts the timer.
		controller.Refresh();
		Debug.Log("Poison Deserialize Duration :"+duration+" percent : "+percent);
	}

	public float Duration
	{
		get{return duration;}
		set{duration = value;}
	}

	public delegate void Filter(ref float val);
	public delegate void Trigger();
}
