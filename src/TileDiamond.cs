/*
 * Controls one pooled diamond sprite. InitializeAfterSpawn records its home centre, size and z.
 * MarkAsInUse and MarkAsNotInUse show or hide it and reset its transform. StartMoveAnimation arms
 * a move, which DoUpdate then carries out each frame: it waits for a pre-delay, then eases from
 * the start point to animEndPos. HandleEndGameUpdateForVelocity is a separate path that moves the
 * sprite linearly by tempAnimVelocity.
 */
using UnityEngine;

public class TileDiamond : MonoBehaviour
{
		//types of things commonly modified
	public bool isInUse = false;
	public float xTargetPosCenter = 0.0f;
	public float yTargetPosCenter = 0.0f;
	public float zTarget = 0.0f;
	public float xyTargetSize = 0.0f;
	[HideInInspector]
	public bool isFlyingFromCollection = false;
	[HideInInspector] 
	public bool markNotInUseAfterFlying = false; // more of an artifact for anims that are unlikely to be interruptable, like for collecting a diamond
	 
	// move + rot + size to target
	public bool isAnimating = false;
	public float animTimeCountdown = 0.0f;
	public float animPreDelayCountdown = 0.0f;
	public float animTimeTotal = 0.0f;
	/// <summary>
	/// Set to the home centre in InitializeAfterSpawn, then overwritten by StartMoveAnimation with
	/// the start point of the latest move.
	/// </summary>
	public Vector3 posDesired = Vector3.one;
	public float animNumTimesToRotate = 1.0f;
	public bool animGoBackToUnfilled = true;
	public Vector3 animEndPos = Vector3.zero;
	public Vector3 animMidPos = Vector3.zero;
	
	public SpriteRenderer mySprite;
	public ParticleSystem myParticle;
	[HideInInspector]
	public Transform mainParent;
	
	[HideInInspector]
	public float bounceCountdown = 0.0f;
	public float bounceRandDelay = 1.8f;
	public float bounceAmount = 0.4f;
	private GardavioUITweener tweenBounce;
	
	public Vector3 tempAnimVelocity = Vector3.zero;
	
	/// <summary>
	/// MarkAsNotInUse reparents to mainParent, so this should be called first; a null mainParent
	/// would move the tile to the scene root.
	/// </summary>
	public void DoSetMainParent (Transform newParent)
	{
		mainParent = newParent;
		transform.SetParent(mainParent);
	}

	public void DoUpdate (float deltaTime)
	{
		if(isAnimating)
		{
			// When the delay runs out, the rest of that frame's time is dropped and the movement
			// starts on the next call.
			if(animPreDelayCountdown > 0.0f)
			{
				animPreDelayCountdown -= deltaTime;
			}
			else
			{
				animTimeCountdown -= deltaTime;
				// A duration of zero or less snaps straight to animEndPos here, which also keeps
				// the division below from ever using a zero animTimeTotal.
				if(animTimeCountdown <= 0.0f)
				{
					transform.localPosition = animEndPos;
					isAnimating = false;
					animTimeCountdown = 0.0f;
					// Only isInUse is cleared here; the sprite stays visible because Hide is not
					// called.
					if(markNotInUseAfterFlying)
					{
						isInUse = false;
					}
				}
				else
				{
					// For example, duration 0.5 with 0.2 left gives a raw progress of 0.6, which
					// is then eased before the lerp.
					float newPercent = 1.0f - animTimeCountdown/animTimeTotal;
					// ease in out
					newPercent = GardavioEasing.EaseInOut( newPercent, MeEasingType.Cubic );
					transform.localPosition = Vector3.Lerp(posDesired, animEndPos, newPercent);
					
				}
			}
		}
		
	}
	
	// this is called just before the tween so when checking for % done, it pops to start pos
	public void StartMoveAnimation(float duration, float preDelay, Vector3 endPos)
	{
		animPreDelayCountdown = preDelay;
		animTimeCountdown = duration;
		animTimeTotal = duration;
		animEndPos = endPos;
		// The current position becomes the start of the lerp. MarkAsNotInUse returns the tile to its
		// spawn centre, not to this position.
		posDesired = transform.localPosition;
		isAnimating = true;
	}
	
	/// <summary>
	/// The movement is linear with no easing, and it ignores isAnimating and the pre-delay.
	/// </summary>
	public void HandleEndGameUpdateForVelocity(float deltaTime)
	{
		transform.localPosition += tempAnimVelocity*deltaTime;
	}
	
	public void InitializeAfterSpawn(float xPosCenterNew, float yPosCenterNew, float xyTargetSizeNew)
	{
		isInUse = false;
		
		xTargetPosCenter = xPosCenterNew;
		yTargetPosCenter = yPosCenterNew;
		xyTargetSize = xyTargetSizeNew;
		// z is taken from the world position, but all the other coordinates are written to
		// localPosition.
		zTarget = transform.position.z;
		
		posDesired = new Vector3(xTargetPosCenter, yTargetPosCenter, zTarget);
		transform.localPosition = posDesired;
		transform.localScale = new Vector3( xyTargetSize, xyTargetSize, 1.0f );
		
		if(myParticle != null)
		{
			myParticle.Stop();
			myParticle.Clear();
		}
	}
	 
	/// <summary>
	/// MarkAsInUse does not touch this flag, so it survives until MarkAsNotInUse clears it.
	/// </summary>
	public void MarkAsFlyingFromCollection()
	{
		isFlyingFromCollection = true;
		MarkAsInUse();
	}
	
	public void MarkAsInUse()
	{
		isInUse = true;
		// Because the auto-release flag is cleared here, a caller who wants the tile freed when
		// its flight ends must set it after this call.
		markNotInUseAfterFlying = false;
		transform.localScale = new Vector3( xyTargetSize, xyTargetSize, 1.0f );
		transform.localPosition = new Vector3( posDesired.x, posDesired.y, zTarget );
		Show();
	}
	
	public void MarkAsNotInUse()
	{
		isInUse = false;
		markNotInUseAfterFlying = false;
		isAnimating = false;
		animTimeCountdown = 0.0f;
		isFlyingFromCollection = false;
		
		transform.SetParent(mainParent);
		
		transform.localScale = new Vector3( xyTargetSize, xyTargetSize, 1.0f );
		// The tile returns to the centre saved at spawn, not to posDesired.
		transform.localPosition = new Vector3( xTargetPosCenter, yTargetPosCenter, zTarget );
		Hide();
	}
	
	/// <summary>
	/// Stopping and clearing the particles means that Show later restarts them with no leftover
	/// particles.
	/// </summary>
	public void Hide()
	{
		mySprite.enabled = false;
		
		if(myParticle != null)
		{
			myParticle.Stop();
			myParticle.Clear();
		}
	}
	
	public void Show()
	{
		mySprite.enabled = true;
		if(myParticle != null)
		{
			myParticle.Play();
		}
	}
}
