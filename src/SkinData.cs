/*
 * Holds one skin's colour palette for the UI and the tile shapes, and drives the background plane
 * that GameManager owns. Start caches the GameManager, and every other method relies on that
 * cached reference. MakeActive resets the skin's timer and applies either the main-menu or the
 * game look, depending on gm.tileGameIsActive. While the skin is active, each DoUpdate call
 * advances the timer and writes it into the background material for the two shader skin types.
 * MakeInactive stops those updates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class SkinData : MonoBehaviour
{
	/// <summary>
	/// NORMAL only recolours the plane through gm.flatPlaneMatNormal, while both shader types put
	/// skinMaterial on the plane and receive elapsed time in DoUpdate.
	/// </summary>
	public enum SKIN_TYPE
	{
		NORMAL,
		RAINBOW_BACKGROUND,
		SHADER_WITH_TIMER_VALUES,
	}
	
	public string skinID = "A1";
	public SKIN_TYPE myType = SKIN_TYPE.NORMAL;
	[HideInInspector]
	public bool isUnlocked = false;
	public bool isDefault = false;
	
	// optionally use this, if the skin should have some special material applied to the background plane
	public Material skinMaterial;
	
	// these are all the color vars it will use
	public Color colorUI_PlayAndScore_Orange = Color.yellow;
	public Color colorUI_Icons_White = Color.white;
	public Color colorUI_Buttons_GreenGray = Color.gray;
	public Color colorUI_DiamondModifier = Color.white;
	public Color colorGameBackground = Color.white;
	public Color colorMainMenuBackground = Color.blue;
	public Color colorScoreText = Color.black;
	public Color colorScoreShadow = Color.gray;
	public Color colorScoreFlash = Color.green;
	public Color colorCantAfford = Color.red;
	public Color colorNumDiamondsText = Color.gray;
	public Color colorUnfilled = Color.gray;
	
	public Color colorNone = Color.black;
	public Color colorOne = Color.red;
	public Color colorTwo_H = Color.red;
	public Color colorTwo_V = Color.red;
	public Color colorThree_H = Color.red;
	public Color colorThree_V = Color.red;
	public Color colorThreeBotLeft = Color.red;
	public Color colorThreeBotRight = Color.red;
	public Color colorThreeTopLeft = Color.red;
	public Color colorThreeTopRight = Color.red;
	public Color colorFourSquare = Color.red;
	public Color colorFour_H = Color.red;
	public Color colorFour_V = Color.red;
	public Color colorFourUp = Color.red;
	public Color colorFourDown = Color.red;
	public Color colorFourLeft = Color.red;
	public Color colorFourRight = Color.red;
	public Color colorFive = Color.red;
	
	public float shaderTimeScalar = 1.0f; // higher means slowing it down
	/// <summary>
	/// Only MakeActive and MakeInactive change this flag, and DoUpdate does nothing while it is
	/// false.
	/// </summary>
	private bool isActive = false;
	private GameManager gm = null;
	
	private float timeCurrent = 0.0f;
	
	private Material originalMaterial = null;

	/// <summary>
	/// gm is dereferenced by every other method here, so calling any of them before Start has run
	/// throws a NullReferenceException.
	/// </summary>
	void Start ()
	{
		gm = GameManager.Inst();
	}

	public void DoUpdate(float deltaTime)
	{
		if(!isActive)
		{
			return;
		}
		
		// The timer only grows while the skin is active, and MakeActive resets it to zero.
		timeCurrent += deltaTime;
	
		if(myType == SKIN_TYPE.RAINBOW_BACKGROUND)
		{
			// For example, timeCurrent 3 with shaderTimeScalar 2 gives _ElapsedTime 1.5; a scalar
			// of 0 makes the float division give infinity, or NaN while timeCurrent is still 0.
			gm.flatPlaneBackground.renderer.material.SetFloat( "_ElapsedTime", timeCurrent/shaderTimeScalar );
		}
		else if(myType == SKIN_TYPE.SHADER_WITH_TIMER_VALUES)
		{
			gm.flatPlaneBackground.renderer.material.SetFloat( "_ElapsedTime", timeCurrent/shaderTimeScalar );
		}	
	}
	
	// the main menu always uses the normal material, only the color changes
	public void DoSwapToMainMenuMode()
	{
		// The assignment only happens when the plane holds a different material, and the colour
		// below is then set on whatever material the plane ends up with.
		if(gm.flatPlaneBackground.renderer.material != gm.flatPlaneMatNormal)
		{
			gm.flatPlaneBackground.renderer.material = gm.flatPlaneMatNormal;
		}	
		
		gm.flatPlaneBackground.renderer.material.SetColor( "_MainColor", colorMainMenuBackground );
	}
	
	// i guess still just set colors for those with no special material
	public void DoSwapToGameMode()
	{
		if(myType == SKIN_TYPE.RAINBOW_BACKGROUND)
		{
			if(gm.flatPlaneBackground.renderer.material != skinMaterial)
			{
				gm.flatPlaneBackground.renderer.material = skinMaterial;
			}	
			gm.flatPlaneBackground.renderer.material.SetFloat( "_ElapsedTime", timeCurrent/shaderTimeScalar );
			gm.flatPlaneBackground.renderer.material.SetFloat( "_PercentNormal", 0.0f ); // means 100% shader mode
		}
		else if(myType == SKIN_TYPE.SHADER_WITH_TIMER_VALUES)
		{
			if(gm.flatPlaneBackground.renderer.material != skinMaterial)
			{
				gm.flatPlaneBackground.renderer.material = skinMaterial;
			}	
			gm.flatPlaneBackground.renderer.material.SetFloat( "_ElapsedTime", timeCurrent/shaderTimeScalar );
			gm.flatPlaneBackground.renderer.material.SetFloat( "_PercentNormal", 0.0f ); // means 100% shader mode
		}
		else // for normal ones, just change the color
		{
			if(gm.flatPlaneBackground.renderer.material != gm.flatPlaneMatNormal)
			{
				gm.flatPlaneBackground.renderer.material = gm.flatPlaneMatNormal;
			}
			
			// This reads the colour from gm.skinCurrent rather than from this instance, so the two
			// agree only when this skin is the current one.
			gm.flatPlaneBackground.renderer.material.SetColor( "_MainColor", gm.skinCurrent.colorGameBackground );		
		}
	}
	
	public void HandleGameStart()
	{
	}
	
	/// <summary>
	/// This reapplies the look whether or not the skin is active, and it leaves timeCurrent
	/// untouched.
	/// </summary>
	public void ForceSkinUpdate()
	{
		if(gm.tileGameIsActive)
		{
			DoSwapToGameMode();
		}
		else
		{
			DoSwapToMainMenuMode();
		}
	}
	
	public void MakeActive()
	{
		// The timer restarts on every call, but the look is only applied on the change from
		// inactive to active; calling this again on an active skin only rewinds the shader time.
		timeCurrent = 0.0f;
		if(!isActive)
		{
			if(gm.tileGameIsActive)
			{
				DoSwapToGameMode();
			}
			else
			{
				DoSwapToMainMenuMode();
			}
		}
		
		isActive = true;
	}
	
	/// <summary>
	/// The background material and colour stay as they are until another skin applies its own.
	/// </summary>
	public void MakeInactive()
	{
		isActive = false;
	}
	
}
