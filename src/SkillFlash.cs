/*
 * Applies the configured render queue to this renderer's material on start.
 */
using UnityEngine;

public class SkillFlash : BaseMonoBehaviour {

	public int renderQ;
	
	void Start() 
	{
	    renderer.material.renderQueue = renderQ;
	}
}
