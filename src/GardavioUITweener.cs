using UnityEngine;

/// <summary>
/// Tweens one transform in one of three ways: a position tween moves it from startValue to
/// endValue (world positions), a punch swells its scale around baseScaleSize and back, and
/// otherwise it scales in from zero to baseScaleSize. The owner calls DoUpdate every frame while
/// isInProgress. At the end the transform is left at its end value and endedTweenDelegate is
/// called once.
/// </summary>
public class GardavioUITweener : ScriptableObject
{
	public delegate void EndedTweenDelegate();

	public Transform myTransform;
	public MeEasingType myEasingType = MeEasingType.Cubic;

	public bool isPositionTween;
	// With a position tween, also grow the scale from posTweenWithScaleStart to full.
	public bool isPositionTweenAlsoWithScale;
	public float posTweenWithScaleStart;

	public bool isAPunch;
	// How far a punch swells: 0.4 grows the scale to 1.4 times baseScaleSize at its peak.
	public float amplitudeMultiplier = 1.0f;
	// The rest scale; Setup records the transform's scale here.
	public Vector3 baseScaleSize = Vector3.one;

	public Vector3 startValue;
	public Vector3 endValue;

	public bool isInProgress;
	public EndedTweenDelegate endedTweenDelegate;

	private AudioClip myClip;
	private AudioSource myAudioSource;

	private float delayLeft;
	private bool isDelayDone;
	private float duration;
	private float timeElapsed;

	// The fade-out form scales in, holds, then scales out to nothing.
	private bool isFadeOut;
	private float fadeInTime;
	private float fadeDisplayTime;
	private float fadeOutTime;

	public void Setup(Transform t)
	{
		Setup(t, null, null);
	}

	// The clip, when given with a source, plays when a tween starts (after its delay).
	public void Setup(Transform t, AudioClip clip, AudioSource source)
	{
		myTransform = t;
		baseScaleSize = t.localScale;
		myClip = clip;
		myAudioSource = source;
	}

	public void DoStart(float delay, float newDuration)
	{
		isFadeOut = false;
		Begin(delay, newDuration);
	}

	public void DoStartWithFadeOut(float preDelay, float inTime, float outTime, float displayTime)
	{
		isFadeOut = true;
		fadeInTime = inTime;
		fadeDisplayTime = displayTime;
		fadeOutTime = outTime;
		Begin(preDelay, inTime + displayTime + outTime);
	}

	public void DoUpdate(float deltaTime)
	{
		if (!isInProgress)
		{
			return;
		}

		if (!isDelayDone)
		{
			delayLeft -= deltaTime;
			if (delayLeft > 0f)
			{
				return;
			}
			// The time left over after the delay counts toward the tween.
			deltaTime = -delayLeft;
			StartAfterDelay();
		}

		timeElapsed += deltaTime;
		if (timeElapsed >= duration)
		{
			Finish(true);
			return;
		}
		Apply(timeElapsed);
	}

	// Stops and leaves the transform at the end value, calling endedTweenDelegate.
	public void DoStop()
	{
		DoStop(true);
	}

	// Stops and leaves the transform at the end value; endedTweenDelegate is called only if
	// callEndedDelegate is true.
	public void DoStop(bool callEndedDelegate)
	{
		if (!isInProgress)
		{
			return;
		}
		Finish(callEndedDelegate);
	}

	private void Begin(float delay, float newDuration)
	{
		delayLeft = delay;
		duration = newDuration;
		timeElapsed = 0f;
		isDelayDone = false;
		isInProgress = true;

		// Show the starting value while the delay runs.
		Apply(0f);

		if (delayLeft <= 0f)
		{
			StartAfterDelay();
		}
	}

	private void StartAfterDelay()
	{
		isDelayDone = true;
		if (myClip != null && myAudioSource != null)
		{
			myAudioSource.PlayOneShot(myClip);
		}
	}

	private void Finish(bool callEndedDelegate)
	{
		isInProgress = false;
		Apply(duration);

		if (callEndedDelegate && endedTweenDelegate != null)
		{
			endedTweenDelegate();
		}
	}

	// Sets the transform for the given time into the tween.
	private void Apply(float time)
	{
		if (isFadeOut)
		{
			float scale;
			if (time < fadeInTime)
			{
				scale = GardavioEasing.EaseOut(Progress(time, fadeInTime), myEasingType);
			}
			else if (time < fadeInTime + fadeDisplayTime)
			{
				scale = 1f;
			}
			else
			{
				scale = 1f - GardavioEasing.EaseIn(Progress(time - fadeInTime - fadeDisplayTime, fadeOutTime), myEasingType);
			}
			myTransform.localScale = baseScaleSize * scale;
			return;
		}

		float progress = Progress(time, duration);
		if (isPositionTween)
		{
			float eased = GardavioEasing.EaseInOut(progress, myEasingType);
			myTransform.position = Vector3.Lerp(startValue, endValue, eased);
			if (isPositionTweenAlsoWithScale)
			{
				myTransform.localScale = baseScaleSize * Mathf.Lerp(posTweenWithScaleStart, 1f, eased);
			}
		}
		else if (isAPunch)
		{
			float swell;
			if (myEasingType == MeEasingType.PulseSmall)
			{
				swell = GardavioEasing.EaseInOut(progress, myEasingType);
			}
			else
			{
				// Other curves go up over the first half and back down over the second.
				swell = GardavioEasing.EaseOut(1f - Mathf.Abs(2f * progress - 1f), myEasingType);
			}
			myTransform.localScale = baseScaleSize * (1f + amplitudeMultiplier * swell);
		}
		else
		{
			myTransform.localScale = baseScaleSize * GardavioEasing.EaseOut(progress, myEasingType);
		}
	}

	// Fraction of length that time covers; a zero length counts as done.
	private static float Progress(float time, float length)
	{
		if (length <= 0f)
		{
			return 1f;
		}
		return time / length;
	}
}
