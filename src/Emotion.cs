/*
 * Numbers emotions explicitly and without gaps, from Angry at 0 to Suspect at 12.
 */
using UnityEngine;


public enum Emotion
{
	Angry = 0,
	Frighten = 1,
	Hurt = 2,
	Smile = 3,
	Fine = 4,
	Challange = 5,
	Sad = 6,
	Think = 7,
	Laugh = 8,
	Poison = 9,
	VeryAngry = 10,
    Shock = 11,
    Suspect = 12 
}
