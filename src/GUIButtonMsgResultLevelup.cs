/*
 * Turns a sprite and a label into a press-and-release button. While clicks are allowed, Update
 * hit-tests the held mouse against this object's 2D collider and greys both visuals while the
 * mouse is inside. On release it fires onClick if the mouse was last inside.
 */
using UnityEngine;

public class GUIButtonMsgResultLevelup : MonoBehaviour {
	public UISprite mySprite;
	public UILabel nameLabel;
	
	private bool isAllowClick;
	public System.Action onClick;
	private bool isMouseOver = true;
	
	public void Init () {
		if(mySprite == null){
			mySprite = GetComponent<UISprite>();
		}
		
		isMouseOver = true;
	}
	
	void Update () {
		if(isAllowClick){
			if (Input.GetMouseButton(0)) { 
				Vector3 point = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
				// isMouseOver is false while the held pointer is over this collider, so a release
				// fires onClick only if the press last hovered inside.
				if(collider2D == Physics2D.OverlapPoint(point)){           
					isMouseOver = false;
					DropItem(true);
				}
				else{
					isMouseOver = true;
					DropItem(false);	
				}
			}
			if (Input.GetMouseButtonUp(0)) { 
				if(!isMouseOver){
					CallTargetFunction();
				}
				DropItem(false);				
			}
		}
	}
	
	void CallTargetFunction(){
		if(onClick != null){
			onClick();	
		}
	}
	
	public void AllowClick(bool _isAllow){
		isAllowClick = _isAllow;
	}
	
	public void Reset(){
		isAllowClick = false;
		isMouseOver = true;
	}
	
	void DropItem(bool _isDrop){
		Color color = _isDrop ? Color.gray : Color.white;
		mySprite.color = color;
		nameLabel.color = color;
	}
}
