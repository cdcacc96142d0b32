/*
 * Decides at construction whether a stone type may combine: the four instrument types and Recover
 * can, and any other type cannot.
 */
using UnityEngine;

[SerializeAll]
public class DefaultCombinable : Combinable {
	
	private StoneType type;
	private bool canCombine;
	
	protected DefaultCombinable() {
		
	}
	
	public DefaultCombinable(StoneType type) {
		
		switch(type) {
		case StoneType.Percussion:
		case StoneType.String:
		case StoneType.Keyboard:
		case StoneType.Wind:
		case StoneType.Recover:
			
			canCombine = true;
			break;
		default:
			
			canCombine = false;
			break;
		}
	}
	
	public bool CanCombine() {
		
		return canCombine;
	}
}
