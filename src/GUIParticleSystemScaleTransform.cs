/*
 * At Start, multiplies the attached particle system's start size and/or start lifetime, as
 * flagged, by ScaleHeight for Free or AspectScale for Keep. Calling MakePixelPerfect again
 * multiplies the already-scaled values again.
 */
using UnityEngine;

public class GUIParticleSystemScaleTransform : MonoBehaviour
{
	public enum SizeFor
	{
		Free,
		Keep
	}

	public SizeFor sizeFor = SizeFor.Keep;

	private ParticleSystem cacheParticle;

	public bool startSize;
	public bool startLifeTime;

	void Start ()
	{
		MakePixelPerfect ();
	}

	public void MakePixelPerfect ()
	{
		if (cacheParticle == null) {
			cacheParticle = particleSystem;
		}
		float size = 0f;
		if (sizeFor == SizeFor.Free) {
			size = ScreenUtils.ScaleHeight;
		} else {
			size = ScreenUtils.AspectScale;
		}
		if (startSize) {
			cacheParticle.startSize = cacheParticle.startSize * size;
		}
		if (startLifeTime) {
			cacheParticle.startLifetime = cacheParticle.startLifetime * size;
		}
	}
}
