/*
 * Keeps this object over the on-screen position of a stone's behaviour, which is looked up through
 * GameController by the locked stone's row and column. When that behaviour is pooled, this object
 * detaches from position-reset events and pools itself. A position-reset event re-looks up the
 * behaviour at the same row and column and moves the pooled subscription onto it.
 */
using UnityEngine;

public class FollowStone : BaseMonoBehaviour, IEventListener {

	private Camera gameCamera;
	private StoneBehaviour stoneBeh;
	private Stone lockedStone;
	private float deep;
	private Transform trans;

	public bool HandleEvent(IEvent evt) {
		if (lockedStone != null) {
			// Unsubscribes from the old behaviour before the lookup replaces stoneBeh, so only one
			// behaviour can pool this object.
			if (stoneBeh != null) stoneBeh.OnPooledListeners -= OnPooled;
			if (GameController.Instance.TryGetStone(lockedStone.RowIndex, lockedStone.ColumnIndex, out stoneBeh)) {
				stoneBeh.OnPooledListeners += OnPooled;
			}
		}
		return false;
	}
	
	public Stone LockedStone {
		set {
			if (stoneBeh != null) {
				stoneBeh.OnPooledListeners -= OnPooled;
			}
			
			lockedStone = value;
			if (lockedStone != null && GameController.Instance.TryGetStone(lockedStone.RowIndex, lockedStone.ColumnIndex, out stoneBeh)) {
				// The reset listener is added only when the lookup succeeds, and OnPooled removes
				// it again.
				EventManager.instance.AddListener(this, Events.Stones_ResetPosition);
				stoneBeh.OnPooledListeners += OnPooled;
			}
		}
	}

	void ClearStone() {
		stoneBeh.OnPooledListeners -= OnPooled;
		stoneBeh = null;
	}

	void OnPooled() {
		EventManager.instance.DetachListener(this, Events.Stones_ResetPosition);
		ObjectPool.instance.PoolObject(gameObject);
	}

	void OnDisable() {
		if (stoneBeh != null) ClearStone();
	}

	void Start() {
		gameCamera = Keys.FindGameCamera();
		deep = GameController.Instance.stone3dDeep;
		trans = transform;
	}
	
	void Update () {
		if (stoneBeh != null) {
			// Projects through the game camera but unprojects through Camera.main. This places the
			// object over the stone in the main camera's view at distance deep.
			Vector3 vect = gameCamera.WorldToScreenPoint(stoneBeh.cachedTransfrom.position);
			vect.z = deep;
			trans.position = Camera.main.ScreenToWorldPoint(vect);
		}
	}
}
