/*
 * Keeps this object on, or offset from, the StoneBehaviour found at the locked stone's row and
 * column, and returns this object to the object pool when that behaviour is pooled. A
 * Stones_ResetPosition event looks up the behaviour at the same coordinates again and moves the
 * pooled subscription to it.
 */
using UnityEngine;

public class FollowStoneSameLayer : BaseMonoBehaviour, IEventListener {

	StoneBehaviour stoneBeh;

	Stone lockedStone;

	public Stone LockedStone
	{
		set
		{
			// Unsubscribes from the previous behaviour first, so pooling the old stone no longer
			// pools this object.
			if(stoneBeh != null)
				stoneBeh.OnPooledListeners -= OnPooled;

			lockedStone = value;
			// Only when a behaviour exists at these coordinates are the reset listener added, the
			// pooled callback attached and the position set.
			if( lockedStone != null && GameController.Instance.TryGetStone(lockedStone.RowIndex, lockedStone.ColumnIndex, out stoneBeh))
			{
				EventManager.instance.AddListener(this, Events.Stones_ResetPosition);

				stoneBeh.OnPooledListeners += OnPooled;

				if(isOffSet)
					transform.position = new UnityEngine.Vector3(stoneBeh.cachedTransfrom.position.x + 4.5f, stoneBeh.cachedTransfrom.position.y + 3.25f, stoneBeh.cachedTransfrom.position.z);
				else
					transform.position = stoneBeh.cachedTransfrom.position;
			}
		}
	}
	
	public bool followStone;

	Transform trans;

	public bool isOffSet = true;

	public bool HandleEvent (IEvent evt)
	{
		if(lockedStone != null)
		{
			if(stoneBeh != null)
				stoneBeh.OnPooledListeners -= OnPooled;
			// After a reset, the pooled callback moves to whatever behaviour now sits at the same
			// coordinates.
			if(GameController.Instance.TryGetStone(lockedStone.RowIndex, lockedStone.ColumnIndex, out stoneBeh))
				stoneBeh.OnPooledListeners += OnPooled;
		}

		return false;
	}

	void ClearStone()
	{
		stoneBeh.OnPooledListeners -= OnPooled;
		stoneBeh = null;
	}

	void OnPooled()
	{
		Debug.Log("OnPool");
		// Detaches before pooling, so a pooled instance stops reacting to resets.
		EventManager.instance.DetachListener(this, Events.Stones_ResetPosition);
		ObjectPool.instance.PoolObject(gameObject);
	}

	/// <summary>
	/// Dropping the subscription here means a disabled follower is not pooled along with its stone.
	/// </summary>
	void OnDisable()
	{
		if(stoneBeh != null)
			ClearStone();
	}
	
	void Start()
	{
		trans = transform;
	}
	
	void Update()
	{
		// Without followStone, the position is set only once, when LockedStone is assigned.
		if(stoneBeh != null && followStone)
		{
			if(isOffSet)
			{
				var pos = stoneBeh.cachedTransfrom.position;

				trans.position = new UnityEngine.Vector3(pos.x + 4.5f, pos.y + 3.25f, pos.z);
			}
			else{
				trans.position = stoneBeh.cachedTransfrom.position;
			}
		}
	}
}
