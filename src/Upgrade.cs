using System;
using UnityEngine;

using System.Collections;            // Access Lists.
using System.Collections.Generic;    // Access for Generic Collection Interfaces
using System.Collections.Specialized; // Access for specialized Collections.
using System.IO;

public class Upgrade : MonoBehaviour
{
	public enum UpgradeType
	{
		UNKNOWN = 0,
		
		GEN_ZAP_1 					= 1,
		GEN_ZAP_2					= 2,
		GEN_ZAP_3 					= 3,
		GEN_ZAP_4 					= 4,
		
		GEN_DIAMOND_RATE_INCREASE_1 = 5,
		GEN_DIAMOND_RATE_INCREASE_2 = 6,
		GEN_DIAMOND_RATE_INCREASE_3 = 7,
		GEN_DIAMOND_RATE_INCREASE_4 = 8,
		
		GEN_DIAGONALS 				= 9,
		
		GEN_START_BONUS_1 			= 10,
		GEN_START_BONUS_2 			= 11,
		GEN_START_BONUS_3 			= 12,
		
		SPECIAL_PURCHASE_DIAMONDS1 	= 30,
		SPECIAL_PURCHASE_DIAMONDS2 	= 31,
		SPECIAL_PURCHASE_DIAMONDS3 	= 32,
		SPECIAL_PURCHASE_DIAMONDS4 	= 33,
		
		SPECIAL_FREE_DIAMONDS 		= 34,

		SPECIAL_REVIEW_BUTTON		= 35,
		SPECIAL_AD_REMOVAL_TEXT 	= 36,
		SPECIAL_PURCHASE_10DAY			= 37,
				
		SKIN_TYPE 					= 38,
	}

	public enum MenuType
	{
		GENERAL		= 0,
		SKINS		= 1,
		SHOP		= 2,
		UNKNOWN		= 3
	}

	public enum CostType
	{
		USES_DIAMONDS 		= 0,
		IAP					= 1,
		NO_COST		 		= 2,
		WATCH_AD	 		= 3,
		SEPARATOR_TEXT 		= 4,
	}

	public MenuType 		myMenuType;		// 0=general, 1 = skin, 2=shop
	public CostType 		myCostType;		// 0=uses diamond, 1=iap, 2=no cost, 3=watchAd, 4=not purchaseable (just text)
	private GameManager 	gm;				// reference
	public UpgradeType 		myType;			// unknown
	public Sprite 			iconSprite;		// optional

	public String 			preferenceSuffix = "SET_ME";

	// These are initial values, and can end up updated as they play the game
	public String 			displayNameBase = "Upgrade";
	public String 			displayDescBase = "More!";
	public String 			displayDescFirstString = String.Empty;

	public int				numSkinsPreUnlocked;
	public int				numSkinsPreFullyVisible;

	public Upgrade			preUpgradeDependency;

	// Derived values
	[HideInInspector]
	public String			displayNameCur = String.Empty;
	[HideInInspector]
	public String			displayDescCur = String.Empty;
	public String			displayRequiresText = String.Empty;

	public bool 			isGrayedOut;				// shows up on upgrade screen
	public bool 			isUnlocked;				// true if the user has earned enough diamonds and enough previous upgrades to unlock it
	[HideInInspector]
	public bool 			isNew = true;			// this is new and has never been visible to the user
	public bool 			isCapped;				// we can't upgrade it anymore
	public bool 			isShowCappedText;		// after completion, display
	public bool				isShowXXMult = true;
	
	public bool				isConsumableBehavior; // used for IAP's that give you stuff, as it'll always appear new
	public int				numTimesUpgraded;		// I was surprised there is no 'reset to zero' in Unity prefs, so I have to do my own writes
	public int 				maxTimesUpgradable = 1;		// how many times you can upgrade this
	public int				tapsToUnlock = 100;			// how many times you have to tap something to unlock this

	public int 				analyticsIntSuffix = 1;	// used for analytics logging meaningful names, e.g ZAP_1, ZAP_2, etc for analytic-filter purposes

	// these fields are used for time-based upgrade activities
	public bool 			isTimeControlledActivity;		// if true, requires a countdown to elapse before it can be done again
	public float			timeUntilActiveCountdown = -1f; // how long we have to wait until can do this again. -1 means ignore
	public float			timeUntilActiveMaxTime = 14400f; // how long until we can use this (usually set to 3 hours)
	
	// these fields are used to consume a skin and find if its unlocked
	[HideInInspector]
	public bool				isTheCurrentSkin;
	public bool				isAFreeSkin;		// some of the default skins do not cost anything
	public SkinData			mySkinData;			// this is null if it is not a skin type upgrade

	[HideInInspector]
	public float 			curValue;				// currently 'computed' value. e.g., num seconds before ZAP
	[HideInInspector]
	public float			nextValue;				// e.g., num seconds before ZAP
	public float[]			values;					// values in curValue. e.g. 10, 5, 2

	[HideInInspector]
	public float 			nextUpgradeCost;		// how much to upgrade next time (or initial value to first upgrade)
	public float[]			upgradeCosts;			// list of all upgrades; max i

	public AudioClip		audioUniqueUpgradeSound;

	[HideInInspector]
	public bool				isAlreadyInUnlockedList;

	// we need to attempt to order these as close to display name as possible (A, B, C, etc)
	[HideInInspector]
	public string			IAP_currencyCode;
	[HideInInspector]
	public string			IAP_currencySymbol;
	[HideInInspector]
	public string 			IAP_id;
	[HideInInspector]
	public string			IAP_price;
	[HideInInspector]
	public string			IAP_localizedPrice;
	[HideInInspector]
	public string			IAP_title;

	[HideInInspector]
	public Vector3			lastKnownButtonPos;


	// Use this for initialization
	void Start () {
		gm = GameManager.Inst();
	}

	public void InitializeCostsAndValues()
	{
		ComputeNextCost();
		ComputeDisplayStrings();
		ComputeCurrentValue();
	}


	public void DEBUG_DoCompleteReset()
	{
		numTimesUpgraded = 0;
		isUnlocked = false;
		isNew = true;
		isCapped = false;
		
		isAlreadyInUnlockedList = false;
		
		// have to force back to unlocked
		if(isAFreeSkin)
		{
			numTimesUpgraded = 1;
		}
		
		ComputeCurrentValue();
		ComputeNextCost();
		ComputeDisplayStrings();

		CheckUnlockAndVisibilityState(false);
	}


	public void DoAttemptUserUpgrade(UI_UpgradePanel thePanel, AudioClip audioSoundDefaultWhenUpgraded, AudioClip audioSoundWhenCantAfford)
	{
		bool hasEnough = false;
		// Upgrade path for one shop entry. Only USES_DIAMONDS can fail for lack of funds; IAP,
		// WATCH_AD and NO_COST always proceed, and SEPARATOR_TEXT never does.
		gm.ResetTimeSinceUserAction(); // we must reset timer otherwise we'll ask for ratings after they have made purchases, which is bad
		
		switch(myCostType)
		{
			case CostType.USES_DIAMONDS:
			{
				// Diamonds are taken before DoUserUpgraded runs, so a capped entry that still gets
				// tapped spends its cost even though DoUserUpgraded then returns false.
				if(gm.diamondsCurrent >= nextUpgradeCost)
				{
					gm.theUI.FlashDiamondPulse();
					gm.DoDecrementDiamonds((int) nextUpgradeCost, 0f);
					hasEnough = true;
				}			
				break;
			}
			
			case CostType.IAP:
			{
				hasEnough = true;
				break;
			}
			
			case CostType.WATCH_AD:
			{
				hasEnough = true;
				break;
			}
			
			case CostType.NO_COST:
			{
				hasEnough = true;
				break;			
			}
			
			case CostType.SEPARATOR_TEXT:
			{
				hasEnough = false;
				break;
			}
		}	

		if(hasEnough)
		{
			bool useSound = DoUserUpgraded(thePanel.uiButton.transform.position);
			
			// Consumables use their own unique logic
			if(useSound == true && myType != UpgradeType.SPECIAL_PURCHASE_DIAMONDS1 && 
				myType != UpgradeType.SPECIAL_PURCHASE_DIAMONDS2 &&
				myType != UpgradeType.SPECIAL_PURCHASE_DIAMONDS3 &&
				myType != UpgradeType.SPECIAL_PURCHASE_DIAMONDS4 &&
				myType != UpgradeType.SPECIAL_PURCHASE_10DAY)
			{
				if(audioUniqueUpgradeSound != null)
				{
					gm.audioManager.PlayOneShot(audioUniqueUpgradeSound);
				}
				else
				{
					gm.audioManager.PlayOneShot(audioSoundDefaultWhenUpgraded);
				}
			}
			
			thePanel.UpdateFields(true);
		}
		else
		{
			if(audioSoundWhenCantAfford != null)
			{
				gm.audioManager.PlayOneShot(audioSoundWhenCantAfford);
			}
			
			// flash only main menu panel
			if(myCostType == CostType.USES_DIAMONDS)
			{
				gm.theUI.FlashUpgradeMenuDiamondCantAfford();
			}
		}
	}

	// do the bulk of the upgrades, do not perform stuff like gold upgrading
	bool DoUserUpgraded(Vector3 buttonPos)
	{
		// Returns false only when a non-consumable upgrade was already at maxTimesUpgradable.
		// Review, IAP and every other path return true.
		bool hasUpgraded = true;
		
		gm.theUI.lastKnownPressedUpgradeButtonPos = buttonPos;
		lastKnownButtonPos = buttonPos;
		gm.theUI.lastUpgradedMenuType = myMenuType;
		
		if(this.myType == UpgradeType.SPECIAL_REVIEW_BUTTON)
		{
			gm.DoRateButton();
		}
		else
		{
			// Consumables never increase numTimesUpgraded here, so they never cap and stay
			// purchasable.
			if(isConsumableBehavior)
			{
				switch(myType)
				{
					case UpgradeType.SPECIAL_PURCHASE_DIAMONDS1:
					case UpgradeType.SPECIAL_PURCHASE_DIAMONDS2:
					case UpgradeType.SPECIAL_PURCHASE_DIAMONDS3:
					case UpgradeType.SPECIAL_PURCHASE_DIAMONDS4:
					case UpgradeType.SPECIAL_PURCHASE_10DAY:   // we merely log 'attempted' for all IAPs
					{
						GardavioUtils.AnalyticsLog("IAP:ANY_ATTEMPTED");
						
						// A null IAP_id means the store never supplied product data, so no
						// purchase is attempted.
						if(this.IAP_id == null)
						{
							AndroidMessage.Create("Store Unavailable", "Please check your network or try again later.");
						}
						else
						{
							gm.theUI.DoAttemptIAPPurchase(this);
						}
						break;
					}
					
					default:
					{
						break;
					}
				}
			}
			else
			{
				// DIAGONALS, ZAPS, DIAMONDRATE, STARTBONUS
				numTimesUpgraded++;
				
				// Example: with maxTimesUpgradable = 3, the third upgrade sets isCapped. A fourth
				// tap would go to 4, get clamped back to 3 and report failure.
				if(numTimesUpgraded > maxTimesUpgradable)
				{
					// reset to be capped to the max
					numTimesUpgraded = maxTimesUpgradable;
					isCapped = true;
					hasUpgraded = false; // failed to upgrade!
				}
				else if(numTimesUpgraded == maxTimesUpgradable)
				{
					isCapped = true;
				}
			}

			// Value must be computed before cost and strings, and all three after the count
			// changes, so the panel refreshed by the caller shows the new level.
			ComputeCurrentValue();
			ComputeNextCost();
			ComputeDisplayStrings();
			
			if(myType == UpgradeType.GEN_ZAP_1 ||
				myType == UpgradeType.GEN_ZAP_2 ||
				myType == UpgradeType.GEN_ZAP_3 ||
				myType == UpgradeType.GEN_ZAP_4)
			{
				gm.DoUpgradedDestroyBlock();
				GardavioUtils.AnalyticsLog("ZAP:ANY"); // all?
				GardavioUtils.AnalyticsLog("ZAP:"+analyticsIntSuffix);
			}
			else if(myType == UpgradeType.GEN_DIAMOND_RATE_INCREASE_1 ||
					myType == UpgradeType.GEN_DIAMOND_RATE_INCREASE_2 ||
					myType == UpgradeType.GEN_DIAMOND_RATE_INCREASE_3 ||
					myType == UpgradeType.GEN_DIAMOND_RATE_INCREASE_4)
			{
				gm.DoUpgradedDiamondIncrease();
				GardavioUtils.AnalyticsLog("Diamond_Rate:ANY"); // all?
				GardavioUtils.AnalyticsLog("Diamond_Rate:"+analyticsIntSuffix);	
			}
			else if(myType == UpgradeType.GEN_DIAGONALS)
			{
				GardavioUtils.AnalyticsLog("Diagonals");
				gm.DoUnlockedDiagonals();
			}
			else if(myType == UpgradeType.GEN_START_BONUS_1 ||
				myType == UpgradeType.GEN_START_BONUS_2 ||
				myType == UpgradeType.GEN_START_BONUS_3)
			{
				GardavioUtils.AnalyticsLog("StartBonus:ANY");
				GardavioUtils.AnalyticsLog("StartBonus:"+analyticsIntSuffix);
				gm.DoUnlockStartBonus();
			}
			else if(myType == UpgradeType.SPECIAL_FREE_DIAMONDS)
			{
				gm.ShowAdIncentivized();
			}
			else if(myMenuType == MenuType.SKINS)
			{
				gm.UpdateSkinCount();
				gm.ChangeToSkin(mySkinData);
			}
		}
		
		return hasUpgraded; // could be auto upgraded, or they are capped, depending on the circumstances
	}

	// 10 day
	public void DoComplete10DayPurchase()
	{
		gm.adHasMadeRealPurchaseBefore = true;
		gm.purchase10DayNumDaysRemaining += 10;
		
		if(gm.tileGameIsActive)
		{
			gm.tileManager.Start10DayDiamondAnimation(0.1f); // cheap long press, just auto fire after a short delay
		}
		else
		{
			// start accumulating rewards
			gm.purchased10DaySecsSinceLastReward = (60f * 60f * 48f); // 2 days worth of waiting
		}
		
		GardavioUtils.AnalyticsLog("IAP:ANY_COMPLETED"); 
		GardavioUtils.AnalyticsLog("IAP:10_DAY_COMPLETED");	
	}
	
	// sounds need to be passed in so we can show flying text, feedback sound, etc.
	public void DoCompleteDiamondPurchase(AudioClip audioSoundDefaultWhenUpgraded)
	{
		gm.adHasMadeRealPurchaseBefore = true;
				
		gm.DoIncrementDiamonds((int) this.curValue, gm.floatyManager.floatyUpgradeAnimTime);

		if(this.audioUniqueUpgradeSound != null)
		{
			gm.audioManager.PlayOneShot(this.audioUniqueUpgradeSound);
		}
		else
		{
			gm.audioManager.PlayOneShot(audioSoundDefaultWhenUpgraded);
		}
		
		GardavioUtils.AnalyticsLog("IAP:ANY_COMPLETED"); // all diamonds?? or all
		GardavioUtils.AnalyticsLog("IAP:"+analyticsIntSuffix);

		DoShowDiamondsEarnedFlyingText();
	}

	public void DoCompleteDiamondFreebie()
	{
		gm.DoIncrementDiamonds((int) this.curValue, gm.floatyManager.floatyUpgradeAnimTime);
		// PlayOneShot ignores a null clip, so a freebie with no unique sound is silent and does
		// not fall back to a default.
		gm.audioManager.PlayOneShot(this.audioUniqueUpgradeSound);

		DoShowDiamondsEarnedFlyingText();
	}

	public void ResetTimerCountdown()
	{
		if(isTimeControlledActivity)
		{
			timeUntilActiveCountdown = timeUntilActiveMaxTime;
		}
	}

	public void DoShowDiamondsEarnedFlyingText()
	{
		String txt = GardavioUtils.FormatLongNumberString(this.curValue, false, true);
		
		// The flying text can appear twice, once toward the in-game counter and once toward the
		// open panel's title, when both are showing.
		if(gm.tileGameIsActive)
		{
			Vector3 targetPos = (gm.theUI.diamondText.transform.position + gm.theUI.diamondIcon.transform.position) / 2f;
			gm.floatyManager.ShowUpgradeText(txt, lastKnownButtonPos, targetPos, gm.theUI.diamondIcon.sprite, FloatyUpgradeText.WhichType.TOKENS);
		}

		// also add in token count, but in open panel
		if(gm.theUI.IsUpgradePanelShowing() == true)
		{
			gm.floatyManager.ShowUpgradeText(txt, lastKnownButtonPos, gm.theUI.upgradeDiamondTitleText.transform.position, gm.theUI.diamondIcon.sprite, FloatyUpgradeText.WhichType.TOKENS);
		
		}

	}

	public void UpdateUIValues()
	{
	}
	

	// derive strings, based on subclass
	public void ComputeDisplayStrings()
	{
		displayNameCur = this.displayNameBase;
		
		switch(myType)
		{
			case UpgradeType.GEN_ZAP_1:
			{
				if(numTimesUpgraded == 0)
				{
					displayDescCur = "Unlock ZAP! (Destroy any block, once per game)";
				}
				else
				{
					displayDescCur = "ZAP any block, ONCE per game!";
				}
				break;
			}
			
			case UpgradeType.GEN_ZAP_2:
			{
				displayDescCur = "Additional +1 ZAP per game";
				break;
			}
			
			case UpgradeType.GEN_ZAP_3:
			{
				displayDescCur = "Additional +1 ZAP per game";
				break;
			}
			
			case UpgradeType.GEN_ZAP_4:
			{
				displayDescCur = "Additional +1 ZAP per game";
				break;
			}

			case UpgradeType.SPECIAL_AD_REMOVAL_TEXT:
			{
				// Once a real purchase has been made, the ad-removal entry switches to its
				// alternate text.
				if(gm.adHasMadeRealPurchaseBefore == false)
				{
					displayDescCur = displayDescBase;
				}
				else
				{
					displayDescCur = displayDescFirstString;
				}
				break;
			}

			case UpgradeType.SPECIAL_PURCHASE_10DAY:
			{
				if(gm.purchase10DayNumDaysRemaining > 0)
				{
					displayDescCur = displayDescBase + "\n(" + gm.purchase10DayNumDaysRemaining + " days remaining)";
				}
				else
				{
					displayDescCur = displayDescBase;
				}
				break;
			}

			default:
			{
				if(numTimesUpgraded == 0  && displayDescFirstString != String.Empty)
				{
					displayDescCur = displayDescFirstString;
				}
				else
				{
					displayDescCur = displayDescBase;
				}
				break;
			}
		}
	}


	// call this when you want to update curValue	
	public float ComputeCurrentValueInternal(int upgradeCount)
	{
		float retVal = 0f;
		int numIndexes = values.Length;

		if(upgradeCount < numIndexes)
		{
			retVal = values[upgradeCount];
		}
		else 
		{
			if(values.Length == 1) // 1 is fully capped
			{
				retVal = values[0];
			}
			else
			{
				Debug.LogError("ERROR - index[" + upgradeCount + "] exceeds the number of possible values. Defaulting to 0");
			}
		}
	
		return retVal;
	}

	public void ComputeCurrentValue()
	{
		// currently only used for display, or initializtion updates
		curValue = ComputeCurrentValueInternal(numTimesUpgraded);
		
		if(isCapped == false)
		{
			// get's min index if overflow, or next index
			nextValue = ComputeCurrentValueInternal(numTimesUpgraded + 1);
		}
		else
		{
			nextValue = curValue;
		}
	}


	/// <summary>
	/// Same indexing rule as ComputeCurrentValueInternal. The cost at index n is the price of going
	/// from n to n+1 upgrades.
	/// </summary>
	public float ComputeNextCostInternal(int upgradeCount)
	{
		float retVal = 0f;
		int numIndexes = upgradeCosts.Length;
		
		if(upgradeCount < numIndexes)
		{
			retVal = upgradeCosts[upgradeCount];
		}
		else 
		{
			if(upgradeCosts.Length == 1) // 1 is cost to get fully capped
			{
				retVal = upgradeCosts[0];
			}
			else
			{
				Debug.LogError("ERROR - index[" + upgradeCount + "] exceeds the number of values in upgradeCosts. Defaulting to 0");
			}
		}

		return retVal;
	}

	// call this when you want to update nextUpgradeCost
	public void ComputeNextCost()
	{
		// currently only used for display, or initializtion updates
		nextUpgradeCost = ComputeNextCostInternal(numTimesUpgraded);
	}

	// this is only useful for 'skin' based purchases
	public bool IsSkinAndPurchased()
	{
		bool retVal = false;
		if(this.myMenuType == MenuType.SKINS)
		{
			if(numTimesUpgraded > 0 || isAFreeSkin)
			{
				retVal = true;
			}
		}
		return retVal;
	}

	// TRUE if we're counting down for a time-based activity, e.g. wait 3 hours from now to use rocket in button
	public bool IsTimerStillCountingDown()
	{
		return this.isTimeControlledActivity && this.timeUntilActiveCountdown > 0f;
	}

	/// <summary>
	/// Counts down toward zero and may go below it. Non-positive deltas are ignored.
	/// </summary>
	public void DecrementTimer(float deltaTime)
	{
		if(IsTimerStillCountingDown() && deltaTime > 0f)
		{
			timeUntilActiveCountdown -= deltaTime;
		}
	}

	/// <summary>
	/// isInitializing keeps entries unlocked during load from being flagged new, so only unlocks
	/// that happen during play are highlighted.
	/// </summary>
	public void CheckUnlockAndVisibilityState(bool isInitializing)
	{
		//	NEED TO KNOW WHEN THIS IS INITIAL, OTHERWISE ALL THE UPGRADES WILL SHOW UP ACCORD TO TIMES/NUM
		bool isSkinPurchased = IsSkinAndPurchased();
		
		// isTheCurrentSkin is only ever set to true here, never back to false. A non-skin entry
		// with null mySkinData matches whenever skinCurrent is null.
		if(mySkinData == gm.skinCurrent)
		{
			this.isTheCurrentSkin = true;
		}
		
		// Unlocking happens once and is never undone here. The priority order is purchased skin,
		// then dependency, then skin count, then unconditional.
		if(isUnlocked == false)
		{
			// Handle Skins
			if(isSkinPurchased)
			{
				isUnlocked = true;
			}

			// want dependency and 'just became unlocked' purchase
			else if(preUpgradeDependency != null)
			{
				// Requires the dependency to be both unlocked and not grayed. If not, the
				// dependency is refreshed first and checked again, so a whole chain can open in
				// one pass.
				isUnlocked = preUpgradeDependency.isUnlocked && !preUpgradeDependency.isGrayedOut;
				
				if(isUnlocked == false)
				{
					// must be 'recursive' so ok to call twice
					preUpgradeDependency.CheckUnlockAndVisibilityState(isInitializing);
					isUnlocked = preUpgradeDependency.isUnlocked && !preUpgradeDependency.isGrayedOut;
				}
			}
			
			//skins required for unlock
			else if (numSkinsPreUnlocked > 0)
			{
				isUnlocked = gm.numSkinsUnlocked >= numSkinsPreUnlocked;
			}
			
			else
			{
				isUnlocked = true; // no requirements, show immediately
			}
			
			if(isUnlocked == true && isInitializing == false)
			{
				isNew = true;
			}
		}
		
		if(isUnlocked == true)
		{
			// if a skin has been purchased, we give special treatment (not grayed out)
			if(isSkinPurchased == true)
			{
				isGrayedOut = false;
			}
			else if(preUpgradeDependency != null)
			{
				// A dependent entry stays gray until its prerequisite has been bought at least
				// once. A consumable prerequisite cannot be bought that way, so it only needs to
				// be unlocked.
				isGrayedOut = preUpgradeDependency.numTimesUpgraded <= 0;
				
				// tweak so that consumables don't appear gray
				if(preUpgradeDependency.isConsumableBehavior && preUpgradeDependency.isUnlocked == true)
				{
					isGrayedOut = false;
				}
			}
			//skins require to see this one
			else if (numSkinsPreFullyVisible > 0)
			{
				isGrayedOut = numSkinsPreFullyVisible > gm.numSkinsUnlocked;
				// displayRequiresText is never cleared when the requirement is later met. Example:
				// if 5 skins are required and 2 are owned, it shows "(Requires 3 More)".
				if (isGrayedOut){
					int numStillNeeded = numSkinsPreFullyVisible - gm.numSkinsUnlocked;
					displayRequiresText = "(Requires " + numStillNeeded + " More)";
				}
			}
			else
			{
				isGrayedOut = false;
			}
		}
	}
	
	public void LoadPrefsAndReConfigure()
	{
		this.isNew = Gardavio.PlayerPrefsFast.GetBool(GardavioUtils.PLAYER_PREF_UPGRADES_ISNEW_PREFIX + preferenceSuffix, this.isNew);

		// -1 marks a missing key, and 0 is used in that case.
		this.numTimesUpgraded = Gardavio.PlayerPrefsFast.GetInt(GardavioUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED_PREFIX + preferenceSuffix, -1);
		if(this.numTimesUpgraded == -1)
		{
			this.numTimesUpgraded = 0;
		}
		
		// have to force back to be full upgrades
		if(isAFreeSkin)
		{
			this.numTimesUpgraded = 1;
		}
		
		if(isTimeControlledActivity)
		{
			this.timeUntilActiveCountdown = Gardavio.PlayerPrefsFast.GetFloat(GardavioUtils.PLAYER_PREF_UPGRADES_TIME_UNTIL_ACTIVE_PREFIX + preferenceSuffix, timeUntilActiveCountdown);
		}
		else
		{
			timeUntilActiveCountdown = -1f;
		}
		
		// Unlock state is checked before the capped clamp, using the count as it was saved.
		this.CheckUnlockAndVisibilityState(true);
		
		// correct old data
		if(numTimesUpgraded >= maxTimesUpgradable)
		{
			isCapped = true;
			numTimesUpgraded = maxTimesUpgradable;
		}
		
		ComputeCurrentValue();
		ComputeNextCost();
		ComputeDisplayStrings();
	}

	// this is essentially python pickling here
	public void SavePlayerPrefs()
	{
		// Keys are built from preferenceSuffix, so each entry needs its own unique suffix or
		// entries will overwrite each other's saved data.
		Gardavio.PlayerPrefsFast.SetBool(GardavioUtils.PLAYER_PREF_UPGRADES_ISNEW_PREFIX + preferenceSuffix, this.isNew);
		Gardavio.PlayerPrefsFast.SetInt(GardavioUtils.PLAYER_PREF_UPGRADES_NUMUPGRADED_PREFIX + preferenceSuffix, this.numTimesUpgraded);
		
		if(isTimeControlledActivity)
		{
			Gardavio.PlayerPrefsFast.SetFloat(GardavioUtils.PLAYER_PREF_UPGRADES_TIME_UNTIL_ACTIVE_PREFIX + preferenceSuffix, this.timeUntilActiveCountdown);
		}
	}
}
