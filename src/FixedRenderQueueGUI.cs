/*
 * Sets each child renderer's material to one render queue at Start, and again whenever Resetting
 * is called.
 */
using UnityEngine;

public class FixedRenderQueueGUI : MonoBehaviour
{
	public int queue = 3042;

	void Start ()
	{
		Renderer[] rs = GetComponentsInChildren<Renderer> ();
		for (int i = 0; i < rs.Length; i++) {
			rs [i].material.renderQueue = queue;
		}
	}

	public void Resetting ()
	{
		Start ();
	}
}
