using System;

public enum MeEasingType
{
	Cubic,
	Quadratic,
	PulseSmall		// rises to 1 at the middle and comes back to 0, for punches
}

/// <summary>
/// Easing curves. t is clamped to 0..1; the curves give 0 at t=0 and 1 at t=1, except PulseSmall,
/// which is sin(pi*t) for all three forms.
/// </summary>
public static class GardavioEasing
{
	public static float EaseIn(double t, MeEasingType type)
	{
		t = Clamp01(t);
		if (type == MeEasingType.PulseSmall)
		{
			return Pulse(t);
		}
		return (float)Power(t, type);
	}

	public static float EaseOut(double t, MeEasingType type)
	{
		t = Clamp01(t);
		if (type == MeEasingType.PulseSmall)
		{
			return Pulse(t);
		}
		return (float)(1.0 - Power(1.0 - t, type));
	}

	// Eases in over the first half and out over the second.
	public static float EaseInOut(double t, MeEasingType type)
	{
		t = Clamp01(t);
		if (type == MeEasingType.PulseSmall)
		{
			return Pulse(t);
		}
		if (t < 0.5)
		{
			return (float)(Power(2.0 * t, type) / 2.0);
		}
		return (float)(1.0 - Power(2.0 - 2.0 * t, type) / 2.0);
	}

	private static double Power(double t, MeEasingType type)
	{
		if (type == MeEasingType.Cubic)
		{
			return t * t * t;
		}
		return t * t;
	}

	private static float Pulse(double t)
	{
		return (float)Math.Sin(Math.PI * t);
	}

	private static double Clamp01(double t)
	{
		if (t < 0.0)
		{
			return 0.0;
		}
		if (t > 1.0)
		{
			return 1.0;
		}
		return t;
	}
}
