using UnityEngine;
using System.Collections;

/// <summary>
/// Manage Round number on the screen.
/// </summary>
public class Round : BaseMonoBehaviour, IEventListener
{
    /// <summary>
    /// TweenScale on currentRound
    /// </summary>
    public TweenScale currentRoundTweenScale;

    /// <summary>
    /// Current round.
    /// </summary>
    public UILabel currentRound;

    /// <summary>
    /// Total round
    /// </summary>
    public UILabel finalRound;

    /// <summary>
    /// Init.
    /// </summary>
    private void Awake()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Enemy_Info_Fading_In);
    }

    /// <summary>
    /// Handle Event
    /// </summary>
    /// <param name="evt">Evt.</param>
    public bool HandleEvent(IEvent evt)
    {
        // Event names must match Events members exactly for this parse.
        Events eventId = EnumHelper.Parse<Events>(evt.GetName());

        switch(eventId)
        {
            // initialize round
            case Events.Data_Initialized:
            // get data
            EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;

            // set off when World Boss
            if(enemyData.IsWorldBoss == true)
            {
                // World boss fights have no round count, so the counter is hidden and stops
                // listening for both events.
                this.gameObject.SetActive(false);
                if (EventManager.InstanceExists == true)
                {
                    EventManager.instance.DetachListener(this, Events.Data_Initialized);
                    EventManager.instance.DetachListener(this, Events.Enemy_Info_Fading_In);
                }
            }
            else
            {
                // wait for data and then update numeric values
                StartCoroutine(WaitForEnemyData());
            }      
            break;

            case Events.Enemy_Info_Fading_In:
                StartCoroutine(WaitToChangeNumber());
           
            break;
        }

        return false;
    }

    private IEnumerator WaitToChangeNumber()
    { 
        // Short delay before the number changes, presumably to let the fade-in start first.
        yield return new WaitForSeconds(0.15f);
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;

        // Action to do after currentRoundTweenScale finished
        currentRoundTweenScale.SetOnFinished(delegate
        {
            currentRoundTweenScale.enabled = false;
            currentRoundTweenScale.ResetToBeginning();
        });

        // change number and play tween scale animation
        currentRound.text = (enemyData.CurrentIndex + 1).ToString();
        currentRoundTweenScale.enabled = true;
    }

    /// <summary>
    /// Wait for the data.
    /// </summary>
    /// <returns>The for enemy data.</returns>
    private IEnumerator WaitForEnemyData()
    {
        // get refernece on data container
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;

        // wait until data ready
        while (enemyData.IsReady == false)
        {
            yield return null;
        }

        // data ready, set values
        currentRound.text = (enemyData.CurrentIndex + 1).ToString();
        finalRound.text = enemyData.EnemiesCount.ToString();
    }
    
    /// <summary>
    /// Remove delegate from eventmanager
    /// </summary>
    private void OnDestroy()
    {
        // Detach only while the manager still exists, as it may already be gone when this object
        // is destroyed.
        if(EventManager.InstanceExists == true)
        {
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            EventManager.instance.DetachListener(this, Events.Enemy_Info_Fading_In);
        }
    }
}
