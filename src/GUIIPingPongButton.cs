/*
 * Plays a button scale tween, with an optional callback that defaults to null.
 */
using System;

public interface GUIIPingPongButton
{
	void PlayButtonScaleOnTween(System.Action _callback = null);
}
