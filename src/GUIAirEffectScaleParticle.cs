/*
 * Multiplies the attached particle system's start lifetime by a screen scale: ScaleHeight for
 * Free, AspectScale for Keep. Each call multiplies the current value again, so repeated calls
 * compound.
 */
using UnityEngine;

public class GUIAirEffectScaleParticle : MonoBehaviour
{
	private ParticleSystem mParticle;

	public enum SizeFor
	{
		Free,
		Keep
	}

	public SizeFor sizeFor = SizeFor.Keep;

	public void MakePixelPerfect ()
	{
		if (mParticle == null) {
			mParticle = particleSystem;
		}
		float size = 0f;
		if (sizeFor == SizeFor.Free) {
			size = ScreenUtils.ScaleHeight;
		} else {
			size = ScreenUtils.AspectScale;
		}
		mParticle.startLifetime = mParticle.startLifetime * size;
	}
}
