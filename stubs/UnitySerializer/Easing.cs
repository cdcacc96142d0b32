// Stand-in for the easing functions that come with Unity Serializer (RadicalLibrary).
using System;

namespace RadicalLibrary
{
	public enum EasingType
	{
		Linear,
		Sine,
		Quadratic,
		Cubic,
		Quartic,
		Quintic,
		Step
	}

	public static class Easing
	{
		/// <summary>Maps a linear step 0..1 to an eased-out 0..1: fast at first, slowing to the end.</summary>
		public static float EaseOut(double linearStep, EasingType type)
		{
			double t = Math.Max(0.0, Math.Min(1.0, linearStep));
			switch (type)
			{
				case EasingType.Step:
					return t < 0.5 ? 0f : 1f;
				case EasingType.Sine:
					return (float)Math.Sin(t * Math.PI / 2);
				case EasingType.Linear:
					return (float)t;
				default:
					return (float)(1 - Math.Pow(1 - t, (int)type));
			}
		}
	}
}
