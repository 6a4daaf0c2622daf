using UnityEngine;

/// <summary>
/// Easing curves from one value to another over t in 0..1.
/// </summary>
public static class Mathfx
{
	/// <summary>
	/// Eases out along a quarter sine.
	/// </summary>
	public static float Sinerp(float from, float to, float t)
	{
		return Mathf.Lerp(from, to, Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f));
	}

	/// <summary>
	/// Overshoots the end and settles back on it in a few decaying bounces.
	/// </summary>
	public static float Berp(float from, float to, float t)
	{
		t = Mathf.Clamp01(t);
		float bounce = Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t;
		return from + (to - from) * bounce * (1f + 1.2f * (1f - t));
	}

	/// <summary>
	/// Overshoots the end once and comes back to it.
	/// </summary>
	public static float Berp2(float from, float to, float t)
	{
		t = Mathf.Clamp01(t) - 1f;
		const float overshoot = 1.70158f;
		return from + (to - from) * (1f + (overshoot + 1f) * t * t * t + overshoot * t * t);
	}
}
