using UnityEngine;

/// <summary>
/// Moves this object along a named iTween path; after the tween ends, Update waits delayBeforeEnd
/// seconds and then deactivates the object if isDeactive is set, otherwise destroys it.
/// </summary>
public class TweenPathPalyer : BaseMonoBehaviour {
	public string tweenPath;

    public iTween.EaseType easeType;
    public float time;
    public bool isDeactive;
    public float delayBeforeStart;
    public float delayBeforeEnd;

    private iTweenPath itweenPath;
    private Transform cachedTransform;
    private Vector3 initialPos;

    private bool isFinished;
    private float timer;

    private void Awake()
    {
        cachedTransform = transform;
    }

	public void StartTweenMoveLeftSteal(GameObject pathObj, Vector3 startPos, Vector3 midPos, Vector3 endPos){
		iTweenPath path = pathObj.GetComponent<iTweenPath>();
		tweenPath = path.pathName;
		
		// The path's first and last nodes become startPos and endPos.
		path.nodes[0] = startPos;
		path.nodes[path.nodeCount-1] = endPos;
		
		initialPos = startPos;
		
		// iTween calls OnFinishPlaying on this object when the move ends, which starts the end
		// countdown in Update.
		iTween.MoveTo(gameObject,
				iTween.Hash("delay",delayBeforeStart, "time",time,"path",iTweenPath.GetPath(tweenPath),"movetopath",false,"easetype",easeType,"oncomplete","OnFinishPlaying"));
	}
	
	public void StartTweenMoveWithStartAndEndPos(string path, Vector3 startPos, Vector3 endPos)
    {
        // Needs an iTweenPath on this same object; it is renamed to path so the GetPath lookup
        // below finds it.
        itweenPath = GetComponent<iTweenPath>();
        if(itweenPath!= null){
            tweenPath = path;
            itweenPath.pathName = path;

            itweenPath.nodes[0] = startPos;
            itweenPath.nodes[itweenPath.nodes.Count-1] = endPos;
			
			initialPos = startPos;
			
            iTween.MoveTo(gameObject,
                    iTween.Hash("delay",delayBeforeStart, "time",time,"path",iTweenPath.GetPath(tweenPath),"movetopath",false,"easetype",easeType,"oncomplete","OnFinishPlaying"));
        }else{
            Debug.LogError("ItweenPath Missing!!! This Method need specific ItweenPath in the object");
        }
    }
	
	public void StartTweenMove(string path)
    {
        tweenPath = path;

        // The path's first point is kept so OnDisable can move the object back there.
        initialPos = iTweenPath.GetPath(tweenPath)[0];

        iTween.MoveTo(gameObject,
                iTween.Hash("delay",delayBeforeStart, "time",time,"path",iTweenPath.GetPath(tweenPath),"movetopath",false,"easetype",easeType,"oncomplete","OnFinishPlaying"));
    }
	
	void Update(){
		if(isFinished){
			// timer restarts at 0 in OnFinishPlaying, so with delayBeforeEnd 0.5 the object ends
			// once 0.5 s of TimeManager time has built up.
			timer += TimeManager.deltaTime;
			if(timer >= delayBeforeEnd){
				if (isDeactive)
                    gameObject.SetActive(false);
                else
                    Destroy(gameObject);
			}
		}
	}
	
	void OnDisable()
    {
        // Clearing the flag stops a reused object from ending as soon as it is enabled again.
        isFinished = false;

        //cải tiến. để hiệu ứng vào pool xong k bị kh đứng lại chỗ cũ nữa
        particleSystem.Clear();
        // Puts the object back at the start point saved by the last Start call.
        cachedTransform.position = initialPos;
    }

    void OnFinishPlaying()
    {
        isFinished = true;
        timer = 0;
    }
}
