/*
 * A grid tile sprite that tracks whether it is filled, by which placeable type and in what color,
 * and runs animations stepped by a caller each frame. DoUpdate plays an eased move from posDesired
 * toward animEndPos after an optional pre-delay. DoUpdatePulseAnim drives a scale-pulse tween used
 * during the block-destroy power-up, restarted through PulseEndedDelegate while that power-up
 * stays active. InitializeAfterSpawn must run first, since it caches the SpriteRenderer and
 * creates the tweener that the other methods use.
 */
using UnityEngine;

public class TileSingle : MonoBehaviour {

	public float xTargetPosCenter;
	public float yTargetPosCenter;
	public float xyTargetSize;

	public bool isFilled;

	[HideInInspector]
	public PlaceableType.TYPE filledByType;

	public Color colorFilled;
	public Color colorUnfilled;

	/// <summary>
	/// Resting local position: moves interpolate out from here and snap back here when they end.
	/// </summary>
	public Vector3 posDesired = Vector3.one;

	public bool isAnimating;
	public float animTimeCountdown;
	public float animPreDelayCountdown;
	public float animTimeTotal;
	public float animNumTimesToRotate = 1;
	public bool animGoBackToUnfilled = true;

	public Vector3 animEndPos = Vector3.zero;
	public Vector3 animMidPos = Vector3.zero;
	public Vector3 tempAnimVelocity = Vector3.zero;		// used during end game anims

	public SpriteRenderer mySprite;
	public TileDiamond myDiamond;

	[HideInInspector]
	public GardavioUITweener tweenPulsing;
	private float tweenPulsingRestartCountdown;		// 0 = already counted down or not already started countdown
	// pulsing is currently the block destruction animation (block destroy power up)

	public void DoUpdate(float deltaTime)
	{
		if (isAnimating)
		{
			// The pre-delay is used up first; the move countdown only starts on the frame after it
			// reaches zero or below.
			if (animPreDelayCountdown > 0)
			{
				animPreDelayCountdown -= deltaTime;
			}
			else
			{
				animTimeCountdown -= deltaTime;
				if (animTimeCountdown <= 0)
				{
					// When the move ends the tile jumps back to posDesired, and it becomes empty
					// again unless animGoBackToUnfilled was turned off.
					transform.localPosition = posDesired;

					if (animGoBackToUnfilled)
					{
						isFilled = false;
						mySprite.color = colorUnfilled;
						filledByType = PlaceableType.TYPE.NONE;
					}
					
					isAnimating = false;
					animTimeCountdown = 0;
				}
				else
				{
					// Progress runs from 0 to 1 and is then eased. For example, duration 0.5 with
					// 0.125 left gives t = 0.75.
					float t = 1 - (animTimeCountdown / animTimeTotal);
					t = GardavioEasing.EaseInOut(t, MeEasingType.Cubic);
					transform.localPosition = Vector3.Lerp(posDesired, animEndPos, t);
				}
			}
		}
	}

	/// <summary>
	/// The new unfilled color is stored right away but is only painted when a move that ends
	/// unfilled finishes. A zero duration ends on the first frame after the delay, before any
	/// division by animTimeTotal.
	/// </summary>
	public void StartMoveAnimation (float duration, float preDelay, Vector3 endPos, Color newUnfilledColor, bool goUnfilledWhenDone)
	{
		colorUnfilled = newUnfilledColor;
		animGoBackToUnfilled = goUnfilledWhenDone;
		animPreDelayCountdown = preDelay;
		animTimeCountdown = duration;
		animTimeTotal = duration;
		animEndPos = endPos;
		isAnimating = true;
	}

	public void HandleEndGameUpdateForVelocity(float deltaTime)
	{
		// Drifts the tile by tempAnimVelocity each call and leaves posDesired unchanged.
		transform.localPosition += tempAnimVelocity * deltaTime;
	}

	public void InitializeAfterSpawn (int xIndexNew, int yIndexNew, float xPosCenterNew, float yPosCenterNew, float xyTargetSizeNew)
	{
		GameManager gm = GameManager.Inst();
		
		xTargetPosCenter = xPosCenterNew;
		yTargetPosCenter = yPosCenterNew;
		xyTargetSize = xyTargetSizeNew;
		
		isFilled = false;
		filledByType = PlaceableType.TYPE.NONE;
		colorFilled = Color.white;
		colorUnfilled = gm.skinCurrent.colorUnfilled;
		mySprite = GetComponent<SpriteRenderer>();

		posDesired = new Vector3(xTargetPosCenter, yTargetPosCenter, transform.localPosition.z);
		
		transform.localPosition = posDesired;
		
		// Scale is uniform on x and y, so xyTargetSize is the tile's side length in local units.
		transform.localScale = new Vector3(xyTargetSize,xyTargetSize,1);
		
		// used for pulse animation when exploding with power up
		tweenPulsing = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenPulsing.myEasingType = MeEasingType.PulseSmall;
		tweenPulsing.isAPunch = true;
		tweenPulsing.baseScaleSize = transform.localScale;
		tweenPulsing.Setup(transform);
		tweenPulsing.amplitudeMultiplier = gm.tileManager.tweenPulsingForBlockDestroyAnimAmplitude;
		// The end callback lets PulseEndedDelegate schedule the next pulse.
		tweenPulsing.endedTweenDelegate += PulseEndedDelegate;        // gets called when tween finishes
	}
	
	public void AttachDiamond (TileDiamond diamondToAttach)
	{
		// A null diamond is ignored, and any diamond already attached is kept.
		if (diamondToAttach == null)
		{
			return;
		}
		
		myDiamond = diamondToAttach;
		myDiamond.gameObject.transform.SetParent(transform);
		// Centers the diamond on the tile while keeping its own depth.
		myDiamond.posDesired = new Vector3(0, 0, myDiamond.transform.localPosition.z);
		myDiamond.MarkAsInUse();
	}

	public void UnattachDiamond()
	{
		if (myDiamond != null)
		{
			// The diamond's parent stays as it was; only its in-use mark and this reference are
			// dropped.
			myDiamond.MarkAsNotInUse();
			myDiamond = null;
		}
	}

	public void PulseEndedDelegate ()
	{
		GameManager gm = GameManager.Inst();
		// if the blockDestroy power up is still going, restart the pulse animation with a new random value
		if (gm.theUI.blockDestroyActive == true)
		{
			// tween restart countdown; if we restart the anim right here the anim seems to get confused
			tweenPulsingRestartCountdown = 0.1f;			
		}
	}

	public void DoUpdatePulseAnim(float deltaTime)
	{
		// While a restart is pending, the tween is not advanced.
		if (tweenPulsingRestartCountdown > 0) 
		{
			tweenPulsingRestartCountdown -= deltaTime;
			
			// when the countdown is done, restart the tween
			if (tweenPulsingRestartCountdown <= 0)
			{
				tweenPulsingRestartCountdown = 0;
				DoRestartPulseTween();
			}
		}
		else if (tweenPulsing.isInProgress == true) 
		{
			tweenPulsing.DoUpdate(deltaTime);
		}
	}

	public void DoStopPulseTween ()
	{
		// Stops only a tween that is running.
		if (tweenPulsing.isInProgress == true)
		{
			tweenPulsing.DoStop(false);
		}
	}

	public void DoRestartPulseTween ()
	{
		GameManager gm = GameManager.Inst();
		
		// set the tween amplitude to the desired amplitude
		tweenPulsing.amplitudeMultiplier = gm.tileManager.tweenPulsingForBlockDestroyAnimAmplitude;
		
		// give each tile a random time duration so the tiles don't all pulse in sync
		float randTime = UnityEngine.Random.Range(0.2f, 1.2f) * gm.tileManager.tweenPulsingForBlockDestroyRandIntervalMult * gm.tileManager.tweenPulsingForBlockDestroyAnimTime;  
		tweenPulsing.DoStart(randTime, gm.tileManager.tweenPulsingForBlockDestroyAnimTime);
	}

	public void Hide ()		// make the tile invisible and stuff
	{
		mySprite.enabled = false;
	}
	
	public bool CanFill() 	// is the tile visible and unfilled
	{
		// A hidden tile is reported as unavailable even when it is empty.
		return (mySprite.enabled && !isFilled);
	}
	
	public void Show ()
	{
		mySprite.enabled = true;
		if (isFilled)
		{
			mySprite.color = colorFilled;
		}
		else
		{
			mySprite.color = colorUnfilled;
		}
	}
	
	public void ShowWithColor (Color newColor)
	{
		colorUnfilled = newColor;
		Show();
	}
	
	/// <summary>
	/// Both colors are refreshed, from the current skin and from the type, and the sprite is
	/// repainted with whichever one matches the fill state.
	/// </summary>
	public void HandleTypeColorChange (PlaceableType type)
	{
		GameManager gm = GameManager.Inst();
		colorUnfilled = gm.skinCurrent.colorUnfilled;
		colorFilled = type.myColor;
		
		if (isFilled)
		{
			mySprite.color = colorFilled;
		}
		else
		{
			mySprite.color = colorUnfilled;
		}
	}
	
	/// <summary>
	/// Also clears the filling type, so the tile reads as empty to anything checking filledByType.
	/// </summary>
	public void MarkAsUnfilled (Color newUnfilledColor)
	{
		isFilled = false;
		filledByType = PlaceableType.TYPE.NONE;
		colorUnfilled = newUnfilledColor;
		mySprite.color = colorUnfilled;
	}
	
	public void FillWithColor (Color newColor, PlaceableType.TYPE filledByTypeNew)
	{
		isFilled = true;
		filledByType = filledByTypeNew;
		colorFilled = newColor;
		mySprite.color = colorFilled;
	}
}
