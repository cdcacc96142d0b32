/*
 * While playing, spins its transform about z by speed degrees per second, negative for right and
 * positive for left; Start begins playing.
 */
using UnityEngine;

public class GUIDiscAutoRotate : MonoBehaviour 
{
	
	public bool isTurnRight = false;
	public bool isTurnLeft = false;
	
	public float speed = 33.3f;
	
	private Transform thisTran;
	private bool isPlaying = false;
	
	void Start () 
	{
		thisTran = transform;
		Play();
	}
	
	void Update () 
	{
		if (isPlaying)
		{
			// Right is checked first and clears left, so right wins when both flags are set.
			if(isTurnRight)
			{
				isTurnLeft = false;
				thisTran.Rotate(new Vector3(0,0,-speed)* Time.deltaTime) ;
			}
			if(isTurnLeft)
			{
				isTurnRight = false;
				thisTran.Rotate(new Vector3(0,0,speed) * Time.deltaTime);
			}
			
		}
		
	}
	
	public void Play()
	{
		isPlaying = true;
	}
	
	public void Stop()
	{
		isPlaying = false;
		
	}
}
