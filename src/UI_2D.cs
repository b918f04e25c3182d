using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnionAssets.FLE;

public class UI_2D : MonoBehaviour
{
	// pointer to the game object parent
	private GameManager gm;
	public static readonly string IAP_DIAMONDS1 = "diamonds1";
	public static readonly string IAP_DIAMONDS2 = "diamonds2";
	public static readonly string IAP_DIAMONDS3 = "diamonds3";
	public static readonly string IAP_DIAMONDS_10DAY = "diamonds10day";
	
	// set in inspector for updating ball game start display
	public Button ballFullScreenBackground;
	public RectTransform ballEndGameWindow;
	public Text ballEndGameScoreHigh;
	public Text ballEndGameScoreCurrent;
	public Text ballStartBtnText;
	public Button menuStartBtn;
	public Button menuShopBtn;
	public Transform menuShopBtnRoot;
	public Button menuRateBtn;
	public Button menuMoreBtn;
	public Button menuLeaderboardBtn;
	public Button menuAchievementBtn;
	
	public Image menuStartBtnOverlay;
	public Image menuShopBtnOverlay;
	public Image menuRateBtnOverlay;
	public Image menuMoreBtnOverlay;
	public Image menuLeaderboardBtnOverlay;
	public Image menuAchievementBtnOverlay;
	
	private float menuHidePlayCountdown = 0.0f;
	public float ballTimeToHidePlayWhileWaitingForAd = 5.0f;
	
	public RectTransform menuShopBtnFlyImageCopy;
	public float tweenShopButtonFlyAnimTime = 1.2f;
	private GardavioUITweener tweenShopButtonFly;
	
	public Text debugString1;
	public Text debugString2;
	
	public float tweenBallStartAnimTime = 0.5f;
	public float tweenBallStartAnimAmplitude = 0.4f;
	private GardavioUITweener tweenBallStartButtonAppear;
	
	public float tweenBallEndMenuAnimTime = 1f;
	public float tweenBallEndMenuAnimTimeIn = 0.7f;
	private GardavioUITweener tweenBallEndMenuIn;
	private GardavioUITweener tweenBallEndMenuOut;
	public RectTransform ballMenuTweenFromRightPosition;
	public RectTransform ballMenuTweenCenterPosition;
	public RectTransform ballMenuTweenToLeftEndPosition;
	
	public GameObject backdrop;

	// audio sound
	public AudioClip audioSoundWhenCantAfford;
	public AudioClip audioSoundDefaultWhenUpgraded;
	public AudioClip audioClosingUpgradeMenus;
	public AudioClip audioGenericButtonPressed;

	// update of score properties
	[HideInInspector] public float countDownToUpdateScores;
	public float timeBetweenScoreUpdates = 0.2f;

	// set in inspector for updating title displays
	public Canvas canvas;
	public Canvas canvasEmptyHidden;
	public GameObject upgradesHiddenParent;  // holds the upgrades UI pages

	public GameObject upgradesMainParent;   // holds everything to do with score
	public Text scoreTextNew;
	public Text scoreInGameHighScore;
	public RectTransform scoreTextAnimTransform;
	public Image scoreInGameIcon;	
	private Color scoreTextOriginalColor;
	
	public ScrollRect scrollRect;
	public RectTransform scrollRectTweenStartPosition;
	public RectTransform scrollContentArea;
	public float unitsPerScrollItem = 170f;
	public Color menuIconColor = new Color(1f, 1f, 1f, 1f);
	public Color menuIconGrayedOutColor = new Color(1f, 1f, 1f, 0.5f);
	
	public Image backdropScore;
	public Color curBackdropColor;
	public Color curFlashScoreColor;
	public Color curFlashScoreCantAffordColor;

	public Image diamondIcon;
	public Image diamondIconOverlay;
	public Image diamondStoreBannerIcon;
	public Text diamondText;
	[HideInInspector] public float delayUpdateDiamondsCountdown;
	public float diamondsFlyTime = 0.8f;
	public float diamondAnimTime = 0.7f;
	public float diamondAnimAmplitude = 0.4f;
	private GardavioUITweener tweenDiamondText;
	[HideInInspector] public float delayPulseShopButtonCountdown;
	public float tweenShopButtonScaleInScaleAmplitude = 0.4f;
	public float tweenShopButtonScaleInAnimTime = 0.6f;
	public float tweenShopButtonDelayBetween = 1.2f;
	private GardavioUITweener tweenShopButtonScaleIn;

	// block destroy button images
	public Image blockDestroyButtonRoot;
	public Image blockDestroyThreeImage;
	public Image blockDestroyTwoImage;
	public Image blockDestroyOneImage;
	public RectTransform blockDestroyRoot;
	public float tweenBlockDestroyAnimTime = 0.7f;
	public float tweenBlockDestroyAnimAmplitude = 0.4f;
	public float tweenBlockDestroyRandIntervalMult = 2f;
	public Image blockDestroyNumRoot;
	public Text blockDestroyNum;
	public Image blockDestroyX;
	[HideInInspector] public bool blockDestroyActive;
	private float countdownUntilNextBlockDestroyCanStart;
	private GardavioUITweener tweenBlockDestroy; // animation to pulse
	private float tweenBlockDestroyRestartCountdown;
	
	// animation of pulsing in upgrade panels
	public float tweenPulseInUpgradePanelAnimTime = 0.8f;
	public float tweenPulseInUpgradePanelAnimAmplitude = 0.5f;
	
	// animations for score
	public float scoreTappingAnimTime = 0.5f;
	public float scoreTappingAnimAmplitude = 0.4f;
	private GardavioUITweener tweenScoreTapping; // animation to scale score
	public float scoreUpgradingAnimTime = 0.7f;
	public float scoreUpgradingAnimAmplitude = 0.4f;
	private GardavioUITweener tweenScoreUpgrading;
	private bool isScoreShowing;
	public float showScoreAnimTime = 1f;
	private GardavioUITweener tweenerScore;
	// audio for showing score
	public AudioClip audioShowScoreSound;

	// delay properties
	public float delayUpdateScoreCountdown;

	private bool isTutorialTextShowing;
	private GardavioUITweener tweenerTutorialText;
	// audio for showing tutorial text
	public AudioClip audioShowTutorialTextSound;
	
	// update of bonus score textbox
	public Text bonusTotalText;
	public float showBonusTotalAnimTime = 1f;
	public float showBonusTotalDisplayMaxTime = 6f;
	public float fadeOutBonusTotalMaxTime = 0.4f;
	private bool isBonusTotalShowing;
	private GardavioUITweener tweenerBonusTotal;
	public AudioClip audioShowBonusTotalSound;
	
	// update the audio buttons
	public Button musicButtonOn;
	public Button musicButtonOff;
	public Button audioButtonOn;
	public Button audioButtonOff;
	public Image musicButtonOnOverlay;
	public Image musicButtonOffOverlay;
	public Image audioButtonOnOverlay;
	public Image audioButtonOffOverlay;
	public AudioClip audioTurnedOptionOn;
	public AudioClip audioTurnedOptionOff;

	// hack!
	private float countdownAudioButtonHack;
	
	// update the menu buttons (upgrades)
	public Button menuUpgradeGeneralButton;
	public Button menuUpgradeSkinsButton;
	public Button menuUpgradeShopButton;
	public Button tabsState1UpgradesButton;
	public Button tabsState1SkinsButton;
	public Button tabsState1ShopButton;
	public Button tabsState2UpgradesButton;
	public Button tabsState2SkinsButton;
	public Button tabsState2ShopButton;
	public Button tabsState3UpgradesButton;
	public Button tabsState3SkinsButton;
	public Button tabsState3ShopButton;
	// a list of all the upgrade panels that pool in the frame
	public UI_UpgradePanel[] upgradePanels;
	// set at runtime
	public enum ActiveUpgradePanel
	{
		NONE,
		GENERAL,
		SKINS,
		SHOP
	}
	public ActiveUpgradePanel activePanelType = ActiveUpgradePanel.NONE;
	public ActiveUpgradeData upgradeGeneral;
	public ActiveUpgradeData upgradeSkins;
	public ActiveUpgradeData upgradeShop;
	
	// upgrade unlock particle holders
	public ParticleSystem[] upgradeUnlockParticles;
	public Vector3 upgradeUnlockParticlesOffset = new Vector3(321, -125, -15); // the scrollView.pivot.y*683 + -125

	// update the menu buttons (upgrades)
	public RectTransform upgradePanelRootNew;
	public RectTransform upgradePanelTweenStartPosition;
	public Text upgradeTitleText;
	public Text upgradeDiamondTitleText;
	public Button upgradeClickOffMenuButton;
	public Sprite menuUpgradeGrayedOutSprite;
	public string menuUpgradeGrayedOutDesc = "??????????";
	public Color menuUpgradeButtonTextColor = Color.black;
	public Color menuUpgradeMainTextColor = Color.white;
	public Color menuUpgradeButtonTextGrayedOut = Color.gray;
	public Color menuUpgradeMainTextGrayedOut = Color.gray;
	private float countdownToHideUpgradeMenu = 0.0f;
	public float countdownToHideUpgradeMenuMaxTime = 0.15f;
	public Upgrade.MenuType lastUpgradedMenuType = Upgrade.MenuType.UNKNOWN;
	
	// animation of upgrade menu
	public float tweenUpgradeMenuAnimTime = 0.8f;
	private GardavioUITweener tweenUpgradeMenu;
	private Vector3 upgradeMenuInitialPosition;
	private Vector3 upgradeMenu2ndPosition;
	
	// animation of store content
	public float tweenStoreContentAnimTime = 0.8f;
	public float tweenStoreContentAnimAmplitude = 0.5f;
	private GardavioUITweener tweenStoreContent;
	private Vector3 upgradeStoreContentInitialPosition;
	private Vector3 upgradeStoreContentFinalPosition;
		
	// tab button animation tweening stuff
	public float tweenTabBounceAnimTime = 0.7f;
	public float tweenTabBounceAmplitude = 0.5f;
	private GardavioUITweener tweenTabBounceGeneral;
	private GardavioUITweener tweenTabBounceSkins;
	private GardavioUITweener tweenTabBounceShop;
	
	// animation of upgrade menu new icons
	public float tweenNewUpgradeSkinsFlyToMenuAnimTime = 1.2f;
	public Vector3 lastKnownPressedUpgradeButtonPos = Vector2.zero;
	public Image tweenNewUpgradeSkinsImage; // image for the new flying upgrade indicator skins
	private GardavioUITweener tweenNewUpgradeSkinsFlyToMenu;
	private Vector3 tweenNewUpgradeSkinsEndPosition;
	
	public Image tweenNewUpgradeGeneralImage; // image for the new flying upgrade indicator general
	public float tweenNewUpgradeGeneralFlyToMenuAnimTime = 1.2f;
	private GardavioUITweener tweenNewUpgradeGeneralFlyToMenu;
	private Vector3 tweenNewUpgradeGeneralEndPosition;
	
	public Image tweenNewUpgradeShopImage; // image for the new flying upgrade indicator shop
	public float tweenNewUpgradeShopFlyToMenuAnimTime = 1.2f;
	private GardavioUITweener tweenNewUpgradeShopFlyToMenu;
	private Vector3 tweenNewUpgradeShopEndPosition;
	
	public float tweenUpgradeDiamondTextAnimTime = 1f;
	public float tweenUpgradeDiamondTextAnimAmplitude = 0.5f;
	private GardavioUITweener tweenUpgradeDiamondText;
	
	public Text endGameCountdownText;
	public Text endGameCountdownHighlight1;
	public Text endGameCountdownHighlight2;
	[HideInInspector] public bool endGameCountdownPulserIsActive;
	private float endGameCountdownTimer;

	public Button devHACK_PLUS_DIAMONDS;
	
	private bool isStoreInitialized;
	private float countDownToInitStore = 2f;
	private float iapCountdownTimer;
	private string iapConsumeID = string.Empty;
	
	// **********************************************************************
	// Standard monobehavior funcs
	// **********************************************************************
	// init the current displays
	private void Start()
	{
		gm = GameManager.Inst();
		
		// scores
		countDownToUpdateScores = timeBetweenScoreUpdates;
		bonusTotalText.text = string.Empty;
		
		// tween score
		tweenerScore = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenerScore.Setup(backdropScore.transform, audioShowScoreSound, gm.audioSourceDefault);
		
		// tween bonus total
		tweenerBonusTotal = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenerBonusTotal.Setup(bonusTotalText.transform, audioShowBonusTotalSound, gm.audioSourceDefault);
		
		// tween tutorial text
		tweenerTutorialText = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenerTutorialText.Setup(bonusTotalText.transform, audioShowTutorialTextSound, gm.audioSourceDefault);
		tweenScoreTapping = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenScoreTapping.myEasingType = MeEasingType.PulseSmall;
		tweenScoreTapping.isAPunch = true;
		tweenScoreTapping.Setup(scoreTextNew.transform, null, null);
		tweenScoreTapping.amplitudeMultiplier = scoreTappingAnimAmplitude;
		tweenScoreTapping.endedTweenDelegate += FlashScoreEndedDelegate;
		tweenScoreUpgrading = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenScoreUpgrading.myEasingType = MeEasingType.PulseSmall;
		tweenScoreUpgrading.isAPunch = true;
		tweenScoreUpgrading.Setup(scoreTextNew.transform, null, null);
		tweenScoreUpgrading.amplitudeMultiplier = scoreUpgradingAnimAmplitude;
		tweenScoreUpgrading.endedTweenDelegate += FlashScoreEndedDelegate;
		scoreTextOriginalColor = scoreTextNew.color;
		
		// tween new diamonds
		tweenDiamondText = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenDiamondText.myEasingType = MeEasingType.PulseSmall;
		tweenDiamondText.isAPunch = true;
		tweenDiamondText.Setup(diamondText.transform, null, null);
		tweenDiamondText.amplitudeMultiplier = diamondAnimAmplitude;
		tweenDiamondText.endedTweenDelegate += FlashDiamondEndedDelegate;
		
		// tween shop button scale animation
		tweenShopButtonScaleIn = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenShopButtonScaleIn.myEasingType = MeEasingType.PulseSmall;
		tweenShopButtonScaleIn.isAPunch = true;
		tweenShopButtonScaleIn.Setup(menuShopBtnRoot.transform, null, null);
		tweenShopButtonScaleIn.amplitudeMultiplier = tweenShopButtonScaleInScaleAmplitude;
		tweenShopButtonScaleIn.endedTweenDelegate += ShopButtonEndedDelegate;
		
		// tween tab buttons scale bouncing
		tweenTabBounceGeneral = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenTabBounceGeneral.myEasingType = MeEasingType.PulseSmall;
		tweenTabBounceGeneral.isAPunch = true;
		tweenTabBounceGeneral.Setup(tabsState1UpgradesButton.transform, null, null);
		tweenTabBounceGeneral.amplitudeMultiplier = tweenTabBounceAmplitude;

		tweenTabBounceSkins = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenTabBounceSkins.myEasingType = MeEasingType.PulseSmall;
		tweenTabBounceSkins.isAPunch = true;
		tweenTabBounceSkins.Setup(tabsState1SkinsButton.transform, null, null);
		tweenTabBounceSkins.amplitudeMultiplier = tweenTabBounceAmplitude;
	
		tweenTabBounceShop = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenTabBounceShop.myEasingType = MeEasingType.PulseSmall;
		tweenTabBounceShop.isAPunch = true;
		tweenTabBounceShop.Setup(tabsState1ShopButton.transform, null, null);
		tweenTabBounceShop.amplitudeMultiplier = tweenTabBounceAmplitude;
		
		// tween block destroy bouncing
		tweenBlockDestroy = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenBlockDestroy.myEasingType = MeEasingType.PulseSmall;
		tweenBlockDestroy.isAPunch = true;
		tweenBlockDestroy.Setup(blockDestroyRoot.transform, null, null);
		tweenBlockDestroy.amplitudeMultiplier = tweenBlockDestroyAnimAmplitude;
		tweenBlockDestroy.endedTweenDelegate += PulseBlockDestroyEndedDelegate;
		
		// ball end
		tweenBallEndMenuIn = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenBallEndMenuIn.Setup(ballEndGameWindow.gameObject.transform, null, null);
		tweenBallEndMenuIn.myEasingType = MeEasingType.Cubic;
		tweenBallEndMenuIn.isPositionTween = true;
		tweenBallEndMenuIn.isAPunch = false;
		tweenBallEndMenuIn.endedTweenDelegate = BallEndMenuFlewInEnded;

		// shop button fly
		tweenShopButtonFly = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenShopButtonFly.Setup(menuShopBtnFlyImageCopy.gameObject.transform, null, null);
		tweenShopButtonFly.myEasingType = MeEasingType.Cubic;
		tweenShopButtonFly.isPositionTween = true;
		tweenShopButtonFly.isAPunch = false;
		tweenShopButtonFly.endedTweenDelegate = ShopButtonFlyEnded;
		menuShopBtnFlyImageCopy.gameObject.SetActive(false);
		
		tweenBallEndMenuOut = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenBallEndMenuOut.Setup(ballEndGameWindow.gameObject.transform, null, null);
		tweenBallEndMenuOut.myEasingType = MeEasingType.Cubic;
		tweenBallEndMenuOut.isPositionTween = true;
		tweenBallEndMenuOut.isAPunch = false;
		tweenBallEndMenuOut.endedTweenDelegate = BallEndMenuFlewOutEnded;
		
		tweenBallStartButtonAppear = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenBallStartButtonAppear.myEasingType = MeEasingType.PulseSmall;
		tweenBallStartButtonAppear.isAPunch = true;
		tweenBallStartButtonAppear.Setup(menuStartBtn.transform, null, null);
		tweenBallStartButtonAppear.amplitudeMultiplier = tweenBallStartAnimAmplitude;
		tweenBallStartButtonAppear.endedTweenDelegate += BounceStartButtonEndedDelegate;
		
		// default to set state
		ballFullScreenBackground.gameObject.SetActive(true);
		ballEndGameWindow.gameObject.SetActive(true);
		ballEndGameScoreCurrent.enabled = false;
		ballEndGameScoreCurrent.text = string.Empty;
		ballEndGameScoreHigh.enabled = false;
		ballEndGameScoreHigh.text = string.Empty;
		
		// upgrade tweening
		tweenUpgradeMenu = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenUpgradeMenu.Setup(upgradePanelRootNew.gameObject.transform, null, null);
		tweenUpgradeMenu.myEasingType = MeEasingType.Cubic;
		tweenUpgradeMenu.isPositionTween = true;
		tweenUpgradeMenu.isAPunch = false;
		tweenUpgradeMenu.endedTweenDelegate += UpgradeMenuEndedDelegate;
		
		// store content
		tweenStoreContent = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenStoreContent.Setup(scrollRect.gameObject.transform, null, null);
		tweenStoreContent.myEasingType = MeEasingType.Cubic;
		tweenStoreContent.isPositionTween = true;
		tweenStoreContent.isAPunch = false;
		
		// new upgrade flying indicators
		tweenNewUpgradeSkinsFlyToMenu = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenNewUpgradeSkinsFlyToMenu.Setup(tweenNewUpgradeSkinsImage.gameObject.transform, null, null);
		tweenNewUpgradeSkinsFlyToMenu.myEasingType = MeEasingType.Cubic;
		tweenNewUpgradeSkinsFlyToMenu.isPositionTween = true;
		tweenNewUpgradeSkinsFlyToMenu.isPositionTweenAlsoWithScale = true;
		tweenNewUpgradeSkinsFlyToMenu.posTweenWithScaleStart = 0.3f;
		tweenNewUpgradeSkinsFlyToMenu.isAPunch = false;
		tweenNewUpgradeSkinsFlyToMenu.endedTweenDelegate += NewUpgradeSkinsFlyEndedDelegate;
		tweenNewUpgradeSkinsImage.enabled = false;
		tweenNewUpgradeSkinsEndPosition = menuUpgradeSkinsButton.gameObject.transform.position;

		tweenNewUpgradeGeneralFlyToMenu = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenNewUpgradeGeneralFlyToMenu.Setup(tweenNewUpgradeGeneralImage.gameObject.transform, null, null);
		tweenNewUpgradeGeneralFlyToMenu.myEasingType = MeEasingType.Cubic;
		tweenNewUpgradeGeneralFlyToMenu.isPositionTween = true;
		tweenNewUpgradeGeneralFlyToMenu.isPositionTweenAlsoWithScale = true;
		tweenNewUpgradeGeneralFlyToMenu.posTweenWithScaleStart = 0.3f;
		tweenNewUpgradeGeneralFlyToMenu.isAPunch = false;
		tweenNewUpgradeGeneralFlyToMenu.endedTweenDelegate += NewUpgradeGeneralFlyEndedDelegate;
		tweenNewUpgradeGeneralImage.enabled = false;
		tweenNewUpgradeGeneralEndPosition = menuUpgradeGeneralButton.gameObject.transform.position;

		tweenNewUpgradeShopFlyToMenu = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenNewUpgradeShopFlyToMenu.Setup(tweenNewUpgradeShopImage.gameObject.transform, null, null);
		tweenNewUpgradeShopFlyToMenu.myEasingType = MeEasingType.Cubic;
		tweenNewUpgradeShopFlyToMenu.isPositionTween = true;
		tweenNewUpgradeShopFlyToMenu.isPositionTweenAlsoWithScale = true;
		tweenNewUpgradeShopFlyToMenu.posTweenWithScaleStart = 0.3f;
		tweenNewUpgradeShopFlyToMenu.isAPunch = false;
		tweenNewUpgradeShopFlyToMenu.endedTweenDelegate += NewUpgradeShopFlyEndedDelegate;
		tweenNewUpgradeShopImage.enabled = false;
		tweenNewUpgradeShopEndPosition = menuUpgradeShopButton.gameObject.transform.position;
		
		// upgrade diamond text
		tweenUpgradeDiamondText = ScriptableObject.CreateInstance<GardavioUITweener>();
		tweenUpgradeDiamondText.myEasingType = MeEasingType.PulseSmall;
		tweenUpgradeDiamondText.isAPunch = true;
		tweenUpgradeDiamondText.Setup(upgradeDiamondTitleText.transform, null, null);
		tweenUpgradeDiamondText.amplitudeMultiplier = tweenUpgradeDiamondTextAnimAmplitude;
		tweenUpgradeDiamondText.endedTweenDelegate += FlashUpgradeMenuDiamondEndedDelegate;
		
		upgradeMenuInitialPosition = upgradePanelRootNew.gameObject.transform.position;
		upgradeMenu2ndPosition = upgradePanelTweenStartPosition.gameObject.transform.position;
		upgradeStoreContentFinalPosition = scrollRect.gameObject.transform.position;
		upgradeStoreContentInitialPosition = scrollRectTweenStartPosition.gameObject.transform.position;
		upgradeClickOffMenuButton.gameObject.SetActive(false);
		DoStopEndGameCountdownPulser();
		
		// clear out
		scoreTextNew.text = string.Empty;
		
		// init store stuff
		isStoreInitialized = false;
		InitIAP();
	}

	public void DEBUG_EndGameAndReset()
	{
		upgradeGeneral.ClearLists();
		upgradeSkins.ClearLists();
		upgradeShop.ClearLists();
	}
	public void DEBUG_HackPlusDiamonds()
	{
	}
	
	public void DebugTestAddDiamond()
	{
		gm.diamondsCurrent += 2;
		delayUpdateDiamondsCountdown = diamondsFlyTime;
		StopBlockDestroyMode();
	}

	// called by the game manager during normal initialization time on startup
	public void Initialize()
	{
		EventSystem system = EventSystem.current;
		system.pixelDragThreshold = 50;
	
		// do the things
		for (int i = 0; i < upgradePanels.Length; i++)
			upgradePanels[i].Initialize();

		SetScoreValues();
		EnableAndDisableAudioButtons();
		EnableAndDisableMenuButtons();
		EnableAndDisableGameModeButtons();
		EnableAndDisableDiamondIndicators();
		DoShowOrHideUpgradePanel(ActiveUpgradePanel.NONE);
	}
	// called by the game manager to fully set the state after a load occured
	public void ResumeGameFromSave()
	{
		// restore the end-game menu
		ballEndGameWindow.gameObject.SetActive(false);
		ballFullScreenBackground.gameObject.SetActive(false);
		SetScoreValues();
		EnableAndDisableAudioButtons();
		EnableAndDisableGameModeButtons();
		EnableAndDisableDiamondIndicators();
	}
	public void HandleBallGameStart()
	{
		// end game menu
		ballEndGameWindow.gameObject.SetActive(false);
		
		EnableAndDisableAudioButtons();
		EnableAndDisableGameModeButtons();
		EnableAndDisableMenuButtons();
		EnableAndDisableDiamondIndicators();
	}
	public void HandleBallGameStop()
	{
		ballFullScreenBackground.gameObject.SetActive(true);
		
		// visual assets
		EnableAndDisableAudioButtons();
		EnableAndDisableGameModeButtons();
		EnableAndDisableMenuButtons();
		EnableAndDisableDiamondIndicators();
	}
	
	// utilities
	public void AnimateBallMenuFlyingIn()
	{
		// ensure upgrades are hidden
		DoShowOrHideUpgradePanel(ActiveUpgradePanel.NONE);
		
		// update number of games played
		gm.tileGameNumGamesPlayed += 1;
		gm.SavePlayerPrefs();
		GardavioUtils.AnalyticsLog("Finished Game", gm.tileGameNumGamesPlayed);
		if (gm.tileGameNumGamesPlayed == 8)
		{
			// show the rate dialogue
			AndroidRateUsPopUp.Create("Did you know?", "Only only 1 in 100 leave Gardavio a review. I hope you'll be the 1 percent!", 
				"market://details?id=com.talrivio.block64");
			this.menuHidePlayCountdown = 1.0f;
		}
		else if (gm.tileGameNumGamesPlayed == 20)
		{
			// show the rate dialogue
			AndroidRateUsPopUp.Create("What do you like best?", "Reviews keep me going. And this is my last request.", 
				"market://details?id=com.talrivio.block64");
			this.menuHidePlayCountdown = 1.0f;
		}
		else
		{
			// show the ad, if appropriate
			bool adWasShown = gm.ShowAdIfAppropriate();
			if (adWasShown)
				this.menuHidePlayCountdown = this.ballTimeToHidePlayWhileWaitingForAd;
			else
				this.menuHidePlayCountdown = 1.0f;
		}		
		
		menuStartBtn.gameObject.SetActive(false);
		
		menuMoreBtn.gameObject.SetActive(false);
		menuRateBtn.gameObject.SetActive(false);
		menuShopBtn.gameObject.SetActive(false);
		menuLeaderboardBtn.gameObject.SetActive(false);
		menuAchievementBtn.gameObject.SetActive(false);
		
		tweenBallEndMenuIn.startValue = ballMenuTweenFromRightPosition.gameObject.transform.position;
		tweenBallEndMenuIn.endValue = ballMenuTweenCenterPosition.gameObject.transform.position;
		tweenBallEndMenuIn.isAPunch = false;
		tweenBallEndMenuIn.isPositionTween = true;
		tweenBallEndMenuIn.DoStart(0f, tweenBallEndMenuAnimTimeIn);
	
		backdropScore.enabled = false;
		backdropScore.gameObject.SetActive(false);
		
		EnableAndDisableAudioButtons();
		EnableAndDisableMenuButtons();
		EnableAndDisableGameModeButtons();
		// force state
		ballEndGameWindow.anchoredPosition = ballMenuTweenFromRightPosition.anchoredPosition;
		ballEndGameWindow.gameObject.SetActive(true);
		
		// set the scores
		SetScoreValues();
		
		// play sound
		gm.audioManager.PlayOneShot(gm.audioShowMenuWhoosh);
	}

	// note that the play menu is still hidden
	public void HandleAdFinished()
	{
		if (this.menuHidePlayCountdown > 1.0f)
			this.menuHidePlayCountdown = 0.5f;
	}
	
	// called whenever the score is updated
	public void SetScoreValues()
	{
		ballEndGameScoreCurrent.enabled = true;
		if (gm.tileManager.gameScore > 0.1f)
		{
			ballEndGameScoreCurrent.text = "SCORE  " + (int) gm.tileManager.gameScore;
		}
		else
			ballEndGameScoreCurrent.text = string.Empty;
		
		ballEndGameScoreHigh.enabled = true;
		if (gm.scoreHigh > 0.0f)
		{
			ballEndGameScoreHigh.text = "HIGH  " + (int) gm.scoreHigh;
		}
		else
			ballEndGameScoreHigh.text = string.Empty;
	}
	
	public void AnimateBallMenuFlyingOut()
	{
		tweenBallEndMenuOut.startValue = ballMenuTweenCenterPosition.gameObject.transform.position;
		tweenBallEndMenuOut.endValue = ballMenuTweenToLeftEndPosition.gameObject.transform.position;
		tweenBallEndMenuOut.isAPunch = false;
		tweenBallEndMenuOut.isPositionTween = true;
		tweenBallEndMenuOut.DoStart(0f, tweenBallEndMenuAnimTime);
	
		ballFullScreenBackground.gameObject.SetActive(false);
 		gm.audioManager.PlayOneShot(gm.audioShowMenuWhoosh);
 		
		// the animation to the shop button
		if (gm.diamondsCurrent > 0 && gm.diamondsAreNowSupported)
		{
			menuShopBtnFlyImageCopy.gameObject.SetActive(true);
			tweenShopButtonFly.startValue = menuShopBtn.GetComponent<RectTransform>().position;
			tweenShopButtonFly.endValue = diamondIcon.GetComponent<RectTransform>().position;
			tweenShopButtonFly.isAPunch = false;
			tweenShopButtonFly.isPositionTween = true;
			tweenShopButtonFly.DoStart(0f, tweenShopButtonFlyAnimTime);
			
			menuShopBtn.gameObject.SetActive(false);
			diamondIcon.enabled = false;
			diamondIcon.gameObject.SetActive(false);
		}
	}
	// just notes for reset
	public void BallEndMenuFlewInEnded()
	{
		ballEndGameWindow.anchoredPosition = ballMenuTweenCenterPosition.anchoredPosition;
		HandleBallGameStop();
		
		backdropScore.enabled = false;
		backdropScore.gameObject.SetActive(false);
		isScoreShowing = false;
	}
	public void BallEndMenuFlewOutEnded()
	{
		ballEndGameWindow.anchoredPosition = ballMenuTweenToLeftEndPosition.anchoredPosition;
 		HandleBallGameStart();

		ballFullScreenBackground.gameObject.SetActive(false);
	}

	public void ShopButtonFlyEnded()
	{
		menuShopBtnFlyImageCopy.gameObject.SetActive(false);	
		diamondIcon.enabled = true;
		diamondIcon.gameObject.SetActive(true);
	}
	public void BounceStartButtonEndedDelegate()
	{
	}
	public void ShopButtonEndedDelegate()
	{
		if (!gm.tileGameIsActive && gm.shouldBounceShopButtonNewStuff)
		{
			this.delayPulseShopButtonCountdown = this.tweenShopButtonDelayBetween;
		}
	}
	public void StopBouncingShopButton()
	{
		if (this.delayPulseShopButtonCountdown > 0.0f)
		{
			this.delayPulseShopButtonCountdown = 0.0f;
		}
		if (this.tweenShopButtonScaleIn.isInProgress)
		{
			this.tweenShopButtonScaleIn.DoStop();
		}
	}
	public void EnableAndDisableDiamondIndicators()
	{
		if (gm.tileGameIsActive)
		{
			if (this.delayUpdateDiamondsCountdown <= 0.0f)
			{
				bool isEnabled = (gm.diamondsMaxEverEarned > 0) && gm.diamondsAreNowSupported;
				this.diamondIcon.enabled = isEnabled;
				this.diamondIcon.gameObject.SetActive(isEnabled);
				this.diamondText.gameObject.SetActive(isEnabled);
				if (gm.diamondsCurrent > 0.0f || gm.diamondsMaxEverEarned > 0.0f)
				{
					this.diamondText.text = string.Empty + gm.diamondsCurrent;
				}
				else
					this.diamondText.text = string.Empty;
			}
		}
		else
		{
			diamondIcon.enabled = false;
			diamondIcon.gameObject.SetActive(false);
			diamondText.gameObject.SetActive(false);
		}
	}
	
	public void EnableAndDisableGameModeButtons()
	{
		if (gm.tileGameIsActive && gm.numZapsMax > 0)
		{
			blockDestroyButtonRoot.enabled = (gm.numZapsCurrent > 0);
			blockDestroyButtonRoot.gameObject.SetActive(gm.numZapsCurrent > 0);
			blockDestroyThreeImage.enabled = (gm.numZapsCurrent == 3);
			blockDestroyTwoImage.enabled = (gm.numZapsCurrent == 2);
			blockDestroyOneImage.enabled = (gm.numZapsCurrent == 1);
		}
		else
		{
			blockDestroyButtonRoot.enabled = false;
			blockDestroyButtonRoot.gameObject.SetActive(false);
			blockDestroyThreeImage.enabled = false;
			blockDestroyTwoImage.enabled = false;
			blockDestroyOneImage.enabled = false;
		}
	}
	public void DoDestroyBlockPushed()
	{
		if (gm.tileGameIsActive && this.countdownUntilNextBlockDestroyCanStart <= 0.0f)
		{
			if (gm.numZapsCurrent <= 0)
			{
				gm.audioManager.PlayOneShot(this.audioSoundWhenCantAfford);
			}
			else if (!blockDestroyActive)
			{
				blockDestroyActive = true;
				// start the animation
				RestartBlockDestroyPulse();
				gm.tileManager.StartBlockDestroyMode();
				this.EnableAndDisableGameModeButtons();
			}
			else
				StopBlockDestroyMode();
		}
	}
	
	// make sure animations can all fire for this still
	public void StopBlockDestroyMode()
	{
		if (blockDestroyActive)
		{
			this.countdownUntilNextBlockDestroyCanStart = 0.15f;
			blockDestroyActive = false;
			
			// if in progress, stop the animation
			if (tweenBlockDestroy.isInProgress && gm.tileManager.isAllPiecesLegal)
			{
				tweenBlockDestroy.DoStop();
			}
			
			gm.tileManager.StopBlockDestroyMode();
			this.EnableAndDisableGameModeButtons();
		}
	}
	public void EnableAndDisableAudioButtons()
	{
		if (gm.audioManager.isMusicEnabled)
		{
			//vHACK  - we have a bug - hide the "on" button completely when we're off the main menu
			this.musicButtonOn.enabled = true && gm.tileGameIsActive;
			this.musicButtonOn.gameObject.SetActive(this.musicButtonOn.enabled);

			this.musicButtonOff.enabled = false;
			this.musicButtonOff.gameObject.SetActive(false);
		}
		else
		{
			//vHACK  - we have a bug - hide the "on" button completely when we're off the main menu
			this.musicButtonOn.enabled = false;
			this.musicButtonOn.gameObject.SetActive(false);
			
			this.musicButtonOff.enabled = true && gm.tileGameIsActive;
			this.musicButtonOff.gameObject.SetActive(this.musicButtonOff.enabled);
		}
		
		if (gm.audioManager.isAudioEnabled)
		{
			//vHACK  - we have a bug - hide the "on" button completely when we're off the main menu
			this.audioButtonOn.enabled = true && gm.tileGameIsActive;
			this.audioButtonOn.gameObject.SetActive(this.audioButtonOn.enabled);
			
			this.audioButtonOff.enabled = false;
			this.audioButtonOff.gameObject.SetActive(false);
		}
		else
		{
			//vHACK  - we have a bug - hide the "on" button completely when we're off the main menu
			this.audioButtonOn.enabled = false;
			this.audioButtonOn.gameObject.SetActive(false);
			
			this.audioButtonOff.enabled = true && gm.tileGameIsActive;
			this.audioButtonOff.gameObject.SetActive(this.audioButtonOff.enabled);
		}
		
		// hack
		this.countdownAudioButtonHack = 0.3f;
	}

	// played when in edit mode (not in game)
	public void EnableAndDisableMenuButtons()
	{
		bool startButtonIsEnabled = true;
		bool rateButtonIsEnabled = false;
		if (this.menuHidePlayCountdown > 0.0f)
		{
			rateButtonIsEnabled = true;
			startButtonIsEnabled = false;
		}
		else if (gm.tileGameIsActive)
		{
			startButtonIsEnabled = false;
			rateButtonIsEnabled = false;
		}
		else
		{
			startButtonIsEnabled = true;
			if (gm.scoreHigh > 0.1f)
				rateButtonIsEnabled = true;
		}
		// update buttons
		menuStartBtn.gameObject.SetActive(startButtonIsEnabled);
		
		menuMoreBtn.gameObject.SetActive(rateButtonIsEnabled);
		menuRateBtn.gameObject.SetActive(rateButtonIsEnabled);
		
		bool isAchievementsWorthAccess = gm.scoreHigh > GardavioUtils.ACHIEVEMENT_SCORE_1;
		menuLeaderboardBtn.gameObject.SetActive(rateButtonIsEnabled && isAchievementsWorthAccess);
		menuAchievementBtn.gameObject.SetActive(rateButtonIsEnabled && isAchievementsWorthAccess);
		
		// diamond buttons
		bool isShopButtonEnabled = (startButtonIsEnabled && gm.diamondsAreNowSupported && gm.diamondsMaxEverEarned > 0);
		menuShopBtn.gameObject.SetActive(isShopButtonEnabled);

		if (!this.tweenShopButtonScaleIn.isInProgress && isShopButtonEnabled && gm.shouldBounceShopButtonNewStuff)
		{
			tweenShopButtonScaleIn.DoStart(0, tweenShopButtonScaleInAnimTime);
		}
	}
		  
	public void HandleAudioONButtonPressed()
	{
		gm.audioManager.TurnAudioOff();
		EnableAndDisableAudioButtons();
		StopBlockDestroyMode();
	}
	
	public void HandleAudioOFFButtonPressed()
	{
		gm.audioManager.TurnAudioOn();
		gm.audioManager.PlayOneShot(this.audioTurnedOptionOn);
		EnableAndDisableAudioButtons();
		StopBlockDestroyMode();
	}
	public void HandleMusicONButtonPressed()
	{
		gm.audioManager.TurnMusicOff();

		// ensure we always play sound to indicate it was pushed, else we may never get the chance again!
		gm.audioManager.PlayOneShot(this.audioTurnedOptionOff);
		
		// always update the visuals
		EnableAndDisableAudioButtons();
		StopBlockDestroyMode();
	}
	public void HandleMusicOFFButtonPressed()
	{
		gm.audioManager.TurnMusicOn();
		EnableAndDisableAudioButtons();
		gm.audioManager.PlayOneShot(this.audioTurnedOptionOn);
		if (gm.tileGameIsActive)
			gm.audioManager.PlayNextGameMusic();
		else
			gm.audioManager.PlayMainMenuMusic();
		StopBlockDestroyMode();
	}

	// Debug UI #1
	public void HandleDebugGeneralButtonPressed()
	{
		StopBlockDestroyMode();
		gm.audioManager.PlayOneShot(this.audioGenericButtonPressed);
		if (upgradeGeneral.upgradesActive.Count > 0)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.GENERAL);
	}

	// Debug UI #2
	public void HandleDebugSkinsButtonPressed()
	{
		StopBlockDestroyMode();
		gm.audioManager.PlayOneShot(this.audioGenericButtonPressed);
		if (upgradeSkins.upgradesActive.Count > 0)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.SKINS);
	}

	// Debug UI #3
	public void HandleDebugShopButtonPressed()
	{
		StopBlockDestroyMode();
		gm.audioManager.PlayOneShot(this.audioGenericButtonPressed);
		if (upgradeShop.upgradesActive.Count > 0)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.SHOP);
	}

	// force the score to display properly
	public void ForceScoreUpdate()
	{
		if (!this.isScoreShowing)
		{
			this.isScoreShowing = true;
			backdropScore.gameObject.SetActive(true);
			backdropScore.enabled = true;
			tweenerScore.DoStart(0.1f, showScoreAnimTime);
		}
		
		// update immediately
		this.countDownToUpdateScores = 0f;
	}

	// called at startup to set the red color, and whenever a new skin needs a new res
	public void HandleSkinChange()
	{
		// update the score colors
		scoreTextOriginalColor = gm.skinCurrent.colorScoreText;
		curFlashScoreColor = gm.skinCurrent.colorScoreFlash;
		curFlashScoreCantAffordColor = gm.skinCurrent.colorCantAfford;
		scoreTextNew.color = this.scoreTextOriginalColor;
		scoreInGameIcon.color = this.scoreTextOriginalColor;
		diamondText.color = gm.skinCurrent.colorNumDiamondsText;
		scoreInGameHighScore.color = this.scoreTextOriginalColor;
		ballEndGameScoreHigh.color = gm.skinCurrent.colorNumDiamondsText;
		ballEndGameScoreCurrent.color = gm.skinCurrent.colorNumDiamondsText;
		menuStartBtn.GetComponent<Image>().color = gm.skinCurrent.colorUI_PlayAndScore_Orange;
		menuStartBtnOverlay.color = gm.skinCurrent.colorUI_DiamondModifier;
		menuMoreBtn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		menuMoreBtnOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		menuRateBtn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		menuRateBtnOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		menuShopBtn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		menuShopBtnOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		menuLeaderboardBtn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		menuLeaderboardBtnOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		menuAchievementBtn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		menuAchievementBtnOverlay.color = gm.skinCurrent.colorUI_Icons_White;		
		audioButtonOn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		audioButtonOnOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		audioButtonOff.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		audioButtonOffOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		musicButtonOn.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		musicButtonOnOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		musicButtonOff.GetComponent<Image>().color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		musicButtonOffOverlay.color = gm.skinCurrent.colorUI_Icons_White;
		diamondIcon.color = gm.skinCurrent.colorUI_Buttons_GreenGray;
		
		// also change the shadow effect colors
		Shadow theShadow = scoreTextNew.GetComponent<Shadow>();
		if (theShadow != null)
			theShadow.effectColor = gm.skinCurrent.colorScoreShadow;
		theShadow = scoreInGameHighScore.GetComponent<Shadow>();
		if (theShadow != null)
			theShadow.effectColor = gm.skinCurrent.colorScoreShadow;
		theShadow = diamondText.GetComponent<Shadow>();
		if (theShadow != null)
			theShadow.effectColor = gm.skinCurrent.colorScoreShadow;

		if (this.activePanelType != ActiveUpgradePanel.NONE)
		{
			countdownToHideUpgradeMenu = countdownToHideUpgradeMenuMaxTime;
		}
	}
	
	// animate things
	public void DoFixedUpdate(float deltaTime)
	{
		// process the tweeners
		if (this.tweenBallEndMenuIn.isInProgress)
		{
			this.tweenBallEndMenuIn.DoUpdate(deltaTime);
		}
		if (this.tweenBallEndMenuOut.isInProgress)
		{
			this.tweenBallEndMenuOut.DoUpdate(deltaTime);
		}
		if (this.tweenBallStartButtonAppear.isInProgress)
		{
			this.tweenBallStartButtonAppear.DoUpdate(deltaTime);
		}

		if (this.menuHidePlayCountdown > 0.0f)
		{
			this.menuHidePlayCountdown -= deltaTime;
			if (this.menuHidePlayCountdown <= 0.0f)
			{
				menuHidePlayCountdown = 0.0f;
				this.EnableAndDisableMenuButtons();
				
				// also bounce the start button
				tweenBallStartButtonAppear.DoStart(0.01f, tweenBallStartAnimTime);
				
				gm.audioManager.PlayOneShot(gm.audioShowBtns);
			}
		}

		// check if we're ready to update the score
		countDownToUpdateScores -= deltaTime;
		delayUpdateScoreCountdown -= deltaTime;
		if (countDownToUpdateScores <= 0.0f && delayUpdateScoreCountdown <= 0.0f)
		{
			this.countDownToUpdateScores = this.timeBetweenScoreUpdates;
			
			// no artificial delays
			if (this.delayUpdateScoreCountdown <= 0.0f)
			{
				this.delayUpdateScoreCountdown = 0.0f;
				if (gm.tileManager.gameScore > 0.1f)
				{
					string theString = string.Empty + (int)gm.tileManager.gameScore;
					this.scoreTextNew.text = theString;
				}
				else
				{
					this.scoreTextNew.text = string.Empty;
				}
				
				// also update the high score at the top of the game if it exists
				if (gm.scoreHigh > 0.0f)
				{
					this.scoreInGameHighScore.text = string.Empty + GardavioUtils.FormatLongNumberString(gm.scoreHigh, false, true);
				}
				else
					this.scoreInGameHighScore.text = string.Empty;
				
			}
		}
		
		if (tweenScoreTapping.isInProgress)
		{
			tweenScoreTapping.DoUpdate(deltaTime);
		}
		if (tweenScoreUpgrading.isInProgress)
		{
			tweenScoreUpgrading.DoUpdate(deltaTime);
		}
		
		// if we haven't yet shown the score, but it's worth showing, then do it
		if (!isScoreShowing && gm.tileManager.gameScore > 0.1f && gm.tileGameIsActive)
		{
			this.isScoreShowing = true;
			backdropScore.gameObject.SetActive(true);
			backdropScore.enabled = true;
			tweenerScore.DoStart(1f, showScoreAnimTime);
		}
		else if (tweenerScore.isInProgress)
		{
			tweenerScore.DoUpdate(deltaTime);
		}
		
		// update the shop button fly animation
		if (tweenShopButtonFly.isInProgress)
		{
			tweenShopButtonFly.DoUpdate(deltaTime);
		}
		
		// update the ui diamond texts tween
		if (tweenDiamondText.isInProgress)
		{
			tweenDiamondText.DoUpdate(deltaTime);
		}
		if (this.delayUpdateDiamondsCountdown > 0.0f)
		{
			this.delayUpdateDiamondsCountdown -= deltaTime;
			if (this.delayUpdateDiamondsCountdown <= 0.0f)
			{
				this.EnableAndDisableDiamondIndicators();
				
				// show the nice animation instead
				this.FlashDiamondPulse();
			}
		}
		else
		{
			string diamondString = string.Empty + gm.diamondsCurrent;
			if (this.activePanelType != ActiveUpgradePanel.NONE && diamondString != this.upgradeDiamondTitleText.text)
			{
				this.upgradeDiamondTitleText.text = diamondString;
			}
			if (diamondString != this.diamondText.text)
			{
				this.diamondText.text = diamondString;
			}
		}
		
		// tween the shop button scale to draw attention to it
		if (tweenShopButtonScaleIn.isInProgress)
		{
			tweenShopButtonScaleIn.DoUpdate(deltaTime);
		}
		else if (delayPulseShopButtonCountdown > 0.0f)
		{
			delayPulseShopButtonCountdown -= deltaTime;
			if (delayPulseShopButtonCountdown <= 0.0f)
			{
				delayPulseShopButtonCountdown = 0.0f;
				tweenShopButtonScaleIn.DoStart(0, tweenShopButtonScaleInAnimTime);
			}
		}
		
		// update pulser if block destroy mode is ON, else set to identity transform
		if (blockDestroyActive || !gm.tileManager.isAllPiecesLegal)
		{
			if (tweenBlockDestroyRestartCountdown > 0.0f)
			{
				tweenBlockDestroyRestartCountdown -= deltaTime;
				if (tweenBlockDestroyRestartCountdown <= 0.0f)
				{
					RestartBlockDestroyPulse();
					tweenBlockDestroyRestartCountdown = 0.0f;
				}
			}
			else if (tweenBlockDestroy.isInProgress)
			{
				tweenBlockDestroy.DoUpdate(deltaTime);
			}
		}
		else if (tweenBlockDestroy.isInProgress)
		{
			tweenBlockDestroy.DoStop();
		}
		
		if (isBonusTotalShowing && tweenerBonusTotal.isInProgress)
		{
			tweenerBonusTotal.DoUpdate(deltaTime);
		}
		else
			this.isBonusTotalShowing = false;
		
		// handle the tutorial display
		if (isTutorialTextShowing && tweenerTutorialText.isInProgress)
		{
			tweenerTutorialText.DoUpdate(deltaTime);
		}
		else
			this.isTutorialTextShowing = false;
		
		// update the upgrade tween
		if (tweenUpgradeMenu.isInProgress)
		{
			tweenUpgradeMenu.DoUpdate(deltaTime);
		}
		if (tweenStoreContent.isInProgress)
		{
			tweenStoreContent.DoUpdate(deltaTime);
		}
		if (tweenUpgradeDiamondText.isInProgress)
		{
			tweenUpgradeDiamondText.DoUpdate(deltaTime);
		}
		
		// update the extra upgrade flying animations
		if (tweenNewUpgradeSkinsFlyToMenu.isInProgress)
		{
			tweenNewUpgradeSkinsFlyToMenu.DoUpdate(deltaTime);
		}
		if (tweenNewUpgradeGeneralFlyToMenu.isInProgress)
		{
			tweenNewUpgradeGeneralFlyToMenu.DoUpdate(deltaTime);
		}
		if (tweenNewUpgradeShopFlyToMenu.isInProgress)
		{
			tweenNewUpgradeShopFlyToMenu.DoUpdate(deltaTime);
		}
		
		// tween tab bounces
		if (tweenTabBounceGeneral.isInProgress)
		{
			tweenTabBounceGeneral.DoUpdate(deltaTime);
		}
		if (tweenTabBounceSkins.isInProgress)
		{
			tweenTabBounceSkins.DoUpdate(deltaTime);
		}
		if (tweenTabBounceShop.isInProgress)
		{
			tweenTabBounceShop.DoUpdate(deltaTime);
		}
		
		// update the animating color of the back score panel
		backdropScore.color = curBackdropColor;
		
		// hack
		if (countdownAudioButtonHack > 0.0f)
		{
			countdownAudioButtonHack -= deltaTime;
			if (countdownAudioButtonHack <= 0.0f)
			{
				musicButtonOn.transform.localScale = Vector3.one;
				musicButtonOff.transform.localScale = Vector3.one;
				audioButtonOn.transform.localScale = Vector3.one;
				audioButtonOff.transform.localScale = Vector3.one;
			}
		}
		if (countdownToHideUpgradeMenu > 0.0f && activePanelType != ActiveUpgradePanel.NONE)
		{
			countdownToHideUpgradeMenu -= deltaTime;
			if (countdownToHideUpgradeMenu <= 0.0f)
			{
				countdownToHideUpgradeMenu = 0.0f;
				DoShowOrHideUpgradePanel(ActiveUpgradePanel.NONE);
			}
		}
		
		// cannot zap immediately
		if (countdownUntilNextBlockDestroyCanStart > 0.0f)
		{
			countdownUntilNextBlockDestroyCanStart -= deltaTime;
		}
		
		// update the countdown
		DoUpdateEndGameCountdownPulser(deltaTime);
		
		// always need to do this, else we never get iap success events
		if (iapConsumeID != string.Empty && iapCountdownTimer > 0)
		{
			iapCountdownTimer -= deltaTime;
			if (iapCountdownTimer <= 0)
			{
				SA_Singleton< AndroidInAppPurchaseManager>.instance.consume(iapConsumeID);	
				this.iapConsumeID = string.Empty;
				iapCountdownTimer = 0;
			}
		}
		if (!this.isStoreInitialized)
		{
			this.countDownToInitStore -= deltaTime;
			if (countDownToInitStore < 0)
			{
				countDownToInitStore = 30f;
				#if UNITY_ANDROID
					SA_Singleton< AndroidInAppPurchaseManager >.instance.loadStore();
				#elif UNITY_IPHONE
					IOSInAppPurchaseManager.instance.loadStore();
				#endif
			}
		}
	}

	// countdown hud display
	public void DoStopEndGameCountdownPulser()
	{
		this.endGameCountdownPulserIsActive = false;
		this.endGameCountdownText.enabled = false;
		this.endGameCountdownText.text = string.Empty;
		this.endGameCountdownTimer = 0f;
	}
	public void DoStartEndGameCountdownPulser()
	{
		this.endGameCountdownTimer = gm.tileManager.endPlayerZapAllowedReactionTime;
		this.endGameCountdownPulserIsActive = true;
		this.endGameCountdownText.enabled = true;
		
		// also change the display
		this.endGameCountdownText.text = string.Empty + ((int) endGameCountdownTimer);
	}
	public void DoUpdateEndGameCountdownPulser(float deltaTime)
	{
		if (this.endGameCountdownPulserIsActive)
		{
			this.endGameCountdownTimer -= deltaTime;
			if (this.endGameCountdownTimer > 0.0f)
			{
				this.endGameCountdownText.text = string.Empty + ((int) endGameCountdownTimer);
			}
			else
			{
				this.endGameCountdownText.text = string.Empty;
			}
		}
	}
	
	// move to a general scoring popup for when we get special event points (like particle explosions)
	public void ShowEndSpecialEventCumScore(double score, string label)
	{
		this.isBonusTotalShowing = true;
		bonusTotalText.text = label + "\n" + GardavioUtils.FormatLongNumberString(score, false, true);
		tweenerBonusTotal.DoStartWithFadeOut(1f, this.showBonusTotalAnimTime, this.fadeOutBonusTotalMaxTime, this.showBonusTotalDisplayMaxTime);
	}
	
	public void ShowEndGamePopupText(string label, float preDelay, float animInTime, float animOutTime, float displayTime)
	{
		this.isBonusTotalShowing = true;
		bonusTotalText.text = label;
		tweenerBonusTotal.DoStartWithFadeOut(preDelay, animInTime, animOutTime, displayTime);
	}
	
	public void ShowTutorialPopupText(string label, float preDelay, float animInTime, float animOutTime, float displayTime)
	{
		this.isTutorialTextShowing = true;
		bonusTotalText.text = label;
		tweenerTutorialText.DoStartWithFadeOut(preDelay, animInTime, animOutTime, displayTime);
	}
	
	public void ClearTutorialText()
	{
		this.tweenerTutorialText.DoStop();
	}
	
	// extra animations
	public void FlashShopButtonPulse(float delayTime)
	{
	}
	public void FlashDiamondPulse()
	{
		// anytime when in game?
		if (gm.tileGameIsActive)
		{
			if (!tweenDiamondText.isInProgress)
			{
				this.diamondText.color = curFlashScoreColor;
				tweenDiamondText.DoStart(0f, diamondAnimTime);
		 	}
		}
	}
	public void FlashDiamondEndedDelegate()
	{
		this.diamondText.color = gm.skinCurrent.colorNumDiamondsText;
	}

	public void FlashUpgradeMenuDiamondCantAfford()
	{
		if (tweenUpgradeDiamondText.isInProgress)
			tweenUpgradeDiamondText.DoStop();
		
		this.upgradeDiamondTitleText.color = curFlashScoreCantAffordColor;
		tweenUpgradeDiamondText.DoStart(0f, tweenUpgradeDiamondTextAnimTime);
	}	
	public void FlashUpgradeMenuDiamonds()
	{
		// only animate is the menu is up
		if (IsUpgradePanelShowing())
		{
			if (tweenUpgradeDiamondText.isInProgress)
				tweenUpgradeDiamondText.DoStop();
			
			this.upgradeDiamondTitleText.color = curFlashScoreColor;
			tweenUpgradeDiamondText.DoStart(0f, tweenUpgradeDiamondTextAnimTime);
		}
	}
	public void FlashUpgradeMenuDiamondEndedDelegate()
	{
		// restore color to white
		this.upgradeDiamondTitleText.color = Color.white;
	}
	
	public void DoToggleZapBouncing()
	{
		if (gm.tileManager.isAllPiecesLegal)
		{
			if (!blockDestroyActive)
			{
				StopBlockDestroyMode();
			}
		}
		else if (!tweenBlockDestroy.isInProgress &&
			this.tweenBlockDestroyRestartCountdown <= 0.0f)
		{
			RestartBlockDestroyPulse();
		}
	}
	
	public void PulseBlockDestroyEndedDelegate()
	{
		if (blockDestroyActive || !gm.tileManager.isAllPiecesLegal)
		{
			this.tweenBlockDestroyRestartCountdown = 0.1f;
		}
	}
	public void RestartBlockDestroyPulse()
	{
		float startDelay = Random.Range(0.6f, 1.2f) * this.tweenBlockDestroyRandIntervalMult * this.tweenBlockDestroyAnimTime;
		tweenBlockDestroy.DoStart(startDelay, tweenBlockDestroyAnimTime);
	}
	public void FlashScoreEndedDelegate()
	{
		this.scoreTextNew.color = scoreTextOriginalColor;
	}
	public void FlashScoreTapping()
	{
		// only if the score banner is already up
		if (isScoreShowing)
		{
			// don't stack if score is updating
			if (!tweenerScore.isInProgress)
			{
				this.scoreTextNew.color = curFlashScoreColor;
				tweenScoreTapping.DoStart(0f, this.scoreTappingAnimTime);
			}
		}
	}
	public void FlashScoreUpgrading()
	{
		// don't check progress - want to dance around if still in progress
		this.scoreTextNew.color = curFlashScoreColor;
		tweenScoreUpgrading.DoStart(0f, this.scoreUpgradingAnimTime);
	}

	public void DoResetAll()
	{
		// undo scale
		this.backdropScore.transform.localScale = Vector3.zero;
		this.bonusTotalText.transform.localScale = Vector3.zero;
		this.isScoreShowing = false;
		this.isBonusTotalShowing = false;
		
		this.StopBlockDestroyMode();
	}
	
	public void DoHideAllMenus()
	{
		// if an upgrade menu is showing, hide it
		if (this.activePanelType != ActiveUpgradePanel.NONE)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.NONE);
	}

	public void HandlePlayerLoggedIntoGooglePlay()
	{
		EnableAndDisableMenuButtons();
	}
	
	public void HandlePlayerLoggedOutOfGooglePlay()
	{
		EnableAndDisableMenuButtons();
	}

	// all the code below this line is the new upgrade structure in UI_2D
	// upgrade methods called by the scroll renderer - find the upgrade, and do it!
	public void DoUpgradeBtnPressed(UI_UpgradePanel thePanel)
	{
		StopBlockDestroyMode();
		gm.audioManager.PlayOneShot(audioGenericButtonPressed);
		
		// update whatever the upgrade is
		thePanel.myUpgrade.DoAttemptUserUpgrade(thePanel, this.audioSoundDefaultWhenUpgraded, this.audioSoundWhenCantAfford);
		
		UpdateUpgradeFields();
	}
	public void DoChangeSkinBtnPressed(UI_UpgradePanel thePanel)
	{
		StopBlockDestroyMode();
		if (thePanel != null && thePanel.myUpgrade != null)
		{
			gm.audioManager.PlayOneShot(audioGenericButtonPressed);
			Debug.Log("Changing to skin " + thePanel.myUpgrade.mySkinData.name);
			gm.ChangeToSkin(thePanel.myUpgrade.mySkinData);
		}
	}
	public void UpdateUpgradeFields()
	{
		// just update all the upgrade fields at once
		for (int i = 0; i < upgradePanels.Length; i++)
			upgradePanels[i].UpdateFields(false);
	}
	public void UpdateForceForUpgrade(Upgrade theUpgrade)
	{
		for (int i = 0; i < upgradePanels.Length; i++)
		{
			if (upgradePanels[i].myUpgrade == theUpgrade)
				upgradePanels[i].UpdateFields(true);
		}
	}
	
	// called when "player is in editor mode" (not playing level) and player presses fullscreen dismiss pane
	public void DoUserPressedFullScreenFadePanel()
	{
		DoHideAllMenus();
		
		// in case we're in block destroy mode, set it off
		StopBlockDestroyMode();
	}
	
	// replaces the legacy getter activeMainPanelRootNew.gameObject.activeSelf   (activeMainPanelRootNew was get rid of)
	public bool IsUpgradePanelShowing()
	{
		return (activePanelType != ActiveUpgradePanel.NONE);
	}
	
	// change views
	public void DoUpgradeMenuGeneral()
	{
		StopBlockDestroyMode();
		
		// clear
		gm.audioManager.PlayOneShot(audioGenericButtonPressed);
		
		// try to unlock something on the general tab
		gm.ProcessUpgrades(gm.upgradesGeneral);
		
		if (upgradeGeneral.upgradesActive.Count > 0)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.GENERAL);
	}
	
	public void DoUpgradeMenuSkins()
	{
		StopBlockDestroyMode();
		
		// clear
		gm.audioManager.PlayOneShot(audioGenericButtonPressed);
		
		// try to unlock something on the skins tab
		gm.ProcessUpgrades(gm.upgradesSkins);
		
		if (upgradeSkins.upgradesActive.Count > 0)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.SKINS);
	}
	
	public void DoUpgradeMenuShop()
	{		
		StopBlockDestroyMode();
		
		// clear
		gm.audioManager.PlayOneShot(audioGenericButtonPressed);
		
		// try to unlock something on the shop tab
		gm.ProcessUpgrades(gm.upgradesShop);
		
		if (upgradeShop.upgradesActive.Count > 0)
			DoShowOrHideUpgradePanel(ActiveUpgradePanel.SHOP);
	}
	
	// the flyIn is only shown if the camera is still fixed on the main view
	public void AnimateNewUpgradeSkins()
	{
		if (this.tweenUpgradeMenu.isInProgress || this.lastUpgradedMenuType != Upgrade.MenuType.UNKNOWN)
			return;
		
		RecalcEndPositionsForTabButtons();
		this.tweenNewUpgradeSkinsImage.enabled = true;
		this.tweenNewUpgradeSkinsFlyToMenu.startValue = this.lastKnownPressedUpgradeButtonPos;
		this.tweenNewUpgradeSkinsFlyToMenu.endValue = this.tweenNewUpgradeSkinsEndPosition;
		this.tweenNewUpgradeSkinsFlyToMenu.DoStart(0f, this.tweenNewUpgradeSkinsFlyToMenuAnimTime);
	}

	public void NewUpgradeSkinsFlyEndedDelegate()
	{
		this.tweenNewUpgradeSkinsImage.enabled = false;
		if (!this.tweenTabBounceSkins.isInProgress)
			this.tweenTabBounceSkins.DoStart(0, tweenTabBounceAnimTime);
		
		// if the panel is showing, resort!
		if (this.activePanelType == ActiveUpgradePanel.SKINS)
			this.ResortAndUpdateSkinsPanel();
	}
	
	// the flyIn is only shown if the camera is still fixed on the main view
	public void AnimateNewUpgradeGeneral()
	{
		if (this.tweenUpgradeMenu.isInProgress)
			return;
		
		RecalcEndPositionsForTabButtons();
		this.tweenNewUpgradeGeneralImage.enabled = true;
		this.tweenNewUpgradeGeneralFlyToMenu.startValue = this.lastKnownPressedUpgradeButtonPos;
		this.tweenNewUpgradeGeneralFlyToMenu.endValue = this.tweenNewUpgradeGeneralEndPosition;
		this.tweenNewUpgradeGeneralFlyToMenu.DoStart(0f, this.tweenNewUpgradeGeneralFlyToMenuAnimTime);
	}
	
	public void NewUpgradeGeneralFlyEndedDelegate()
	{
		this.tweenNewUpgradeGeneralImage.enabled = false;
		if (!this.tweenTabBounceGeneral.isInProgress)
			this.tweenTabBounceGeneral.DoStart(0, tweenTabBounceAnimTime);
		
		// if the panel is showing, resort!
		if (this.activePanelType == ActiveUpgradePanel.GENERAL)
			this.ResortAndUpdateGeneralPanel();
	}

	// the flyIn is only shown if the camera is still fixed on the main view
	public void AnimateNewUpgradeShop()
	{
		if (this.tweenUpgradeMenu.isInProgress || this.lastUpgradedMenuType != Upgrade.MenuType.UNKNOWN)
			return;
		
		RecalcEndPositionsForTabButtons();
		this.tweenNewUpgradeShopImage.enabled = true;
		this.tweenNewUpgradeShopFlyToMenu.startValue = this.lastKnownPressedUpgradeButtonPos;
		this.tweenNewUpgradeShopFlyToMenu.endValue = this.tweenNewUpgradeShopEndPosition;
		this.tweenNewUpgradeShopFlyToMenu.DoStart(0f, this.tweenNewUpgradeShopFlyToMenuAnimTime);
	}
	
	public void NewUpgradeShopFlyEndedDelegate()
	{
		this.tweenNewUpgradeShopImage.enabled = false;
		if (!this.tweenTabBounceShop.isInProgress)
			this.tweenTabBounceShop.DoStart(0, tweenTabBounceAnimTime);
		
		// if the panel is showing, resort!
		if (this.activePanelType == ActiveUpgradePanel.SHOP)
			this.ResortAndUpdateShopPanel();
	}
	
	// called whenever an upgrade unlocks
	public void AddUpgradeToGeneralPanel(Upgrade upgrade)
	{
		if (upgrade.isUnlocked && !upgrade.isAlreadyInUnlockedList)
		{
			upgrade.isAlreadyInUnlockedList = true;
			upgradeGeneral.upgradesActive.Add(upgrade);
			if (upgradePanelRootNew.gameObject.activeSelf)
				AnimateNewUpgradeGeneral();
		}
	}
	public void AddUpgradeToSkinsPanel(Upgrade upgrade)
	{
		if (upgrade.isUnlocked && !upgrade.isAlreadyInUnlockedList)
		{
			upgrade.isAlreadyInUnlockedList = true;
			upgradeSkins.upgradesActive.Add(upgrade);
			if (upgradePanelRootNew.gameObject.activeSelf)
				AnimateNewUpgradeSkins();
		}
	}
	public void AddUpgradeToShopPanel(Upgrade upgrade)
	{
		if (upgrade.isUnlocked && !upgrade.isAlreadyInUnlockedList)
		{
			upgrade.isAlreadyInUnlockedList = true;
			upgradeShop.upgradesActive.Add(upgrade);
			if (upgradePanelRootNew.gameObject.activeSelf)
				AnimateNewUpgradeShop();
		}
	}
	
	// called above, or by gm to update the state of the
	public void ResortAndUpdateGeneralPanel()
	{
		if (this.activePanelType == ActiveUpgradePanel.GENERAL)
		{
			upgradeGeneral.upgradesActive.Sort(GameManager.SortUpgrade);	
			ConfigureUpgradeData(upgradeGeneral);
		}
	}
	public void ResortAndUpdateSkinsPanel()
	{
		if (this.activePanelType == ActiveUpgradePanel.SKINS)
		{
			upgradeSkins.upgradesActive.Sort(GameManager.SortUpgrade);	
			ConfigureUpgradeData(upgradeSkins);
		}
	}
	public void ResortAndUpdateShopPanel()
	{
		if (this.activePanelType == ActiveUpgradePanel.SHOP)
		{
			upgradeShop.upgradesActive.Sort(GameManager.SortUpgrade);	
			ConfigureUpgradeData(upgradeShop);
		}
	}

	// called by the general menu, skin menu, and shop menu button callbacks
	// for each, they update CET themselves above
	private void ConfigureUpgradeData(ActiveUpgradeData upgradeData)
	{
		// set the scroll position
		scrollRect.content.anchoredPosition = upgradeData.positionLast2;
		
		// create the various upgrade stuff
		int numUnlockedParticles = 0;
		
		int numItems = upgradeData.upgradesActive.Count;
		float contentHeight = 0f;
		for (int i = 0; i < upgradePanels.Length; i++)
		{
			// default 
			upgradePanels[i].isRendererChangesHeld = false;
			
			if (numItems > i)
			{
				upgradePanels[i].SetUpgrade(upgradeData.upgradesActive[i], 
					upgradeData.upgradeButtonSprite, upgradeData.colorUpgradeButton, upgradeData.colorUpgradeText);
				upgradePanels[i].GetComponent<RectTransform>().anchoredPosition = 
					new Vector2(0f, 0.5f * unitsPerScrollItem - upgradePanels[i].indexOfPanel * unitsPerScrollItem);
				
				// also use to update the content area size
				contentHeight += unitsPerScrollItem;
				
				// check new - skins only animate in, not spawns, since you always start with a skin
				// try to pulse in wherever we're at now
				if (upgradeData.upgradesActive[i].isNew && !upgradeData.upgradesActive[i].isGrayedOut)
				{
					if (numUnlockedParticles < this.upgradeUnlockParticles.Length)
					{
						// get the actual position
						Vector3 theLocal = upgradePanels[i].transform.localPosition;
						Vector3 particlePosition = new Vector3(this.upgradeUnlockParticlesOffset.x, this.upgradeUnlockParticlesOffset.y + theLocal.y + 0.5f * unitsPerScrollItem, this.upgradeUnlockParticlesOffset.z);
						upgradeUnlockParticles[numUnlockedParticles].transform.localPosition = particlePosition;
						upgradeUnlockParticles[numUnlockedParticles].GetComponent<ParticleSystem>().Play();
						numUnlockedParticles++;
					}
					upgradeData.upgradesActive[i].isNew = false;
				}
			}
			else	// hide
			{
				upgradePanels[i].SetUpgrade(null, null, Color.black, Color.black);
			}
		}
		this.scrollContentArea.sizeDelta = new Vector2(this.scrollContentArea.sizeDelta.x, contentHeight);
		
		// always trailing
		this.upgradeTitleText.color = upgradeData.colorTitle;
		this.upgradeTitleText.text = upgradeData.titleString;
		
		gm.audioManager.PlayOneShot(upgradeData.audioOpeningMenu);

		// hack, since skins don't save score
		gm.SavePlayerPrefs();
	}

	// use the currect saved prefs to create new panels to the upgrades
	private void DoShowOrHideUpgradePanel(ActiveUpgradePanel type)
	{
		// save
		if (this.activePanelType == ActiveUpgradePanel.GENERAL)
		{
			upgradeGeneral.positionLast = scrollRect.content.position;
			upgradeGeneral.positionLast2 = scrollRect.content.anchoredPosition;
		}
		else if (this.activePanelType == ActiveUpgradePanel.SKINS)
		{
			upgradeSkins.positionLast = scrollRect.content.position;
			upgradeSkins.positionLast2 = scrollRect.content.anchoredPosition;
		}
		else if (this.activePanelType == ActiveUpgradePanel.SHOP)
		{
			upgradeShop.positionLast = scrollRect.content.position;
			upgradeShop.positionLast2 = scrollRect.content.anchoredPosition;
		}
		
		if (this.activePanelType == type && type == ActiveUpgradePanel.NONE)
		{
			// no anim!
			upgradeClickOffMenuButton.gameObject.SetActive(false);
			this.upgradePanelRootNew.gameObject.SetActive(false);
			if (tweenNewUpgradeGeneralFlyToMenu.isInProgress)
				this.tweenNewUpgradeGeneralFlyToMenu.DoStop();
			if (tweenNewUpgradeSkinsFlyToMenu.isInProgress)
				this.tweenNewUpgradeSkinsFlyToMenu.DoStop();
			if (tweenNewUpgradeShopFlyToMenu.isInProgress)
				this.tweenNewUpgradeShopFlyToMenu.DoStop();
			tweenNewUpgradeSkinsImage.enabled = false;
			tweenNewUpgradeGeneralImage.enabled = false;
			tweenNewUpgradeShopImage.enabled = false;
		}
		else if (this.activePanelType == type || type == ActiveUpgradePanel.NONE)
		{
			// close current
			this.activePanelType = ActiveUpgradePanel.NONE;
			upgradeClickOffMenuButton.gameObject.SetActive(false);
			
			// animate rising
			AnimateUpgradeMenuRising(true);
			
			//hack, so in game shows it
			if (this.audioClosingUpgradeMenus != null)
				gm.audioManager.PlayOneShot(this.audioClosingUpgradeMenus);
		}
		else
		{
			// make sure we're up to date!
			gm.UpdateSkinCount();
			
			// if not showing, animate appearing
			if (!this.upgradePanelRootNew.gameObject.activeSelf)
			{
				this.upgradePanelRootNew.gameObject.SetActive(true);
				AnimateUpgradeMenuRising(false);
			}
			
			// scroll to the right upgrade
			if (type == ActiveUpgradePanel.GENERAL)
			{
				// set the screen active
				this.activePanelType = ActiveUpgradePanel.GENERAL;
				upgradeGeneral.upgradesActive.Sort(GameManager.SortUpgrade);
				ConfigureUpgradeData(upgradeGeneral);
			}
			else if (type == ActiveUpgradePanel.SKINS)
			{
				// set the screen active
				this.activePanelType = ActiveUpgradePanel.SKINS;
				upgradeSkins.upgradesActive.Sort(GameManager.SortUpgrade);
				ConfigureUpgradeData(upgradeSkins);
			}
			else
			{
				// set the screen active
				this.activePanelType = ActiveUpgradePanel.SHOP;
				upgradeShop.upgradesActive.Sort(GameManager.SortUpgrade);
				ConfigureUpgradeData(upgradeShop);
			}
			
			EnableAndDisableTabButtons();
		
			// always run this to catch the tab button switch state early, since the new stuff will always appear behind the scroll pane
			upgradeClickOffMenuButton.gameObject.SetActive(true);
			AnimateStoreContentSlidingIn();
		}
	}
	
	// called whenever an upgrade is shown, or hidden
	public void EnableAndDisableTabButtons()
	{
		this.tabsState1UpgradesButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.GENERAL);
		this.tabsState1SkinsButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.GENERAL);
		this.tabsState1ShopButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.GENERAL);
		this.tabsState2UpgradesButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.SKINS);
		this.tabsState2SkinsButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.SKINS);
		this.tabsState2ShopButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.SKINS);
		this.tabsState3UpgradesButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.SHOP);
		this.tabsState3SkinsButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.SHOP);
		this.tabsState3ShopButton.gameObject.SetActive(this.activePanelType == ActiveUpgradePanel.SHOP);
		
		RecalcEndPositionsForTabButtons();
	}
	
	// called whenever an upgrade is shown, or hidden
	public void RecalcEndPositionsForTabButtons()
	{
		// always update, incase we switched panels since the flyer was issued
		if (this.activePanelType == ActiveUpgradePanel.GENERAL)
		{
			this.tweenNewUpgradeGeneralEndPosition = this.tabsState1UpgradesButton.gameObject.transform.position;
			this.tweenNewUpgradeSkinsEndPosition = this.tabsState1SkinsButton.gameObject.transform.position;
			this.tweenNewUpgradeShopEndPosition = this.tabsState1ShopButton.gameObject.transform.position;
		}
		else if (this.activePanelType == ActiveUpgradePanel.SKINS)
		{
			this.tweenNewUpgradeGeneralEndPosition = this.tabsState2UpgradesButton.gameObject.transform.position;
			this.tweenNewUpgradeSkinsEndPosition = this.tabsState2SkinsButton.gameObject.transform.position;
			this.tweenNewUpgradeShopEndPosition = this.tabsState2ShopButton.gameObject.transform.position;
		}
		else
		{
			this.tweenNewUpgradeGeneralEndPosition = this.tabsState3UpgradesButton.gameObject.transform.position;
			this.tweenNewUpgradeSkinsEndPosition = this.tabsState3SkinsButton.gameObject.transform.position;
			this.tweenNewUpgradeShopEndPosition = this.tabsState3ShopButton.gameObject.transform.position;
		}
	}

	// two variables specify where to start and end - used to do the sliding or reverse slicing of the menu up or down on the main view menu
	public void AnimateUpgradeMenuRising(bool reverse)
	{
		if (reverse)
		{
			tweenUpgradeMenu.startValue = this.upgradeMenuInitialPosition;
			tweenUpgradeMenu.endValue = this.upgradeMenu2ndPosition;
		}
		else
		{
			tweenUpgradeMenu.startValue = this.upgradeMenu2ndPosition;
			tweenUpgradeMenu.endValue = this.upgradeMenuInitialPosition;
		}
		tweenUpgradeMenu.isAPunch = false;
		tweenUpgradeMenu.isPositionTween = true;
		tweenUpgradeMenu.DoStart(0f, tweenUpgradeMenuAnimTime);
		
		// if reversed, need to stop content - check
		if (reverse && tweenStoreContent.isInProgress)
		{
			tweenStoreContent.DoStop();
		}
	}
	
	// two variables specify where to start and end - used to do the sliding or reverse slicing of the menu up or down on the main view menu
	public void AnimateStoreContentSlidingIn()
	{
		tweenStoreContent.startValue = this.upgradeStoreContentInitialPosition;
		tweenStoreContent.endValue = this.upgradeStoreContentFinalPosition;
		tweenStoreContent.isAPunch = false;
		tweenStoreContent.isPositionTween = true;
		tweenStoreContent.DoStart(0f, tweenStoreContentAnimTime);
	}
	
	// disable the upgrade menu when the open state is complete
	public void UpgradeMenuEndedDelegate()
	{
		if (activePanelType == ActiveUpgradePanel.NONE)
			this.upgradePanelRootNew.gameObject.SetActive(false);
	}
	
	// save fields
	public void SavePlayerPrefs()
	{
	}
	
	// load fields from prefs presaved
	public void LoadPrefsAndConfigure()
	{
		this.backdropScore.transform.localScale = Vector3.zero;
		this.bonusTotalText.transform.localScale = Vector3.zero;
		
		upgradeGeneral.positionInitial = Vector3.zero;
		upgradeGeneral.positionLast = upgradeGeneral.positionInitial;
		upgradeGeneral.positionInitial2 = scrollRect.content.anchoredPosition;
		upgradeGeneral.positionLast2 = upgradeGeneral.positionInitial2;
		
		upgradeSkins.positionInitial = Vector3.zero;
		upgradeSkins.positionLast = upgradeSkins.positionInitial;
		upgradeSkins.positionInitial2 = scrollRect.content.anchoredPosition;
		upgradeSkins.positionLast2 = upgradeSkins.positionInitial2;

		upgradeShop.positionInitial = Vector3.zero;
		upgradeShop.positionLast = upgradeShop.positionInitial;
		upgradeShop.positionInitial2 = scrollRect.content.anchoredPosition;
		upgradeShop.positionLast2 = upgradeShop.positionInitial2;
	}
	
	//vDiamond
	//********************************************************************
	//
	// IAP (INAPP PURCHASES) events for iOS
	//********************************************************************
	private void OnProductBought_iOS(CEvent e) {
		IOSStoreKitResponse response = e.data as IOSStoreKitResponse;
		DoHandleProductPurchase(response.productIdentifier);
	}
	
	//********************************************************************
	//
	// IAP (INAPP PURCHASES) events for Android
	//********************************************************************
	//Consumable products
	private void OnProductConsumedAndroid(CEvent e) {
		BillingResult result = e.data as BillingResult;
		if(result.isSuccess) {
			DoHandleProductPurchase(result.purchase.SKU);
		} else {
			AndroidMessage.Create("Consume Failed", "Please check your network or store settings or try again later.");
		}
	}
	
	private void OnProductPurchasedAndroid(CEvent e) {
		BillingResult result = e.data as BillingResult;
		if(result.isSuccess) {
			this.iapConsumeID = result.purchase.SKU;
			this.iapCountdownTimer = 5.0f;
		}else {
			AndroidMessage.Create("Purchase Failed", "Please check your network or store settings or try again later.");
		}
	}
	
	private void DoHandleProductPurchase(string theIAP)
	{
		if (theIAP == IAP_DIAMONDS1)
		{
			gm.upgradeIAPDiamonds1.DoCompleteDiamondPurchase(this.audioSoundDefaultWhenUpgraded);
		}
		else if (theIAP == IAP_DIAMONDS2)
		{
			gm.upgradeIAPDiamonds2.DoCompleteDiamondPurchase(this.audioSoundDefaultWhenUpgraded);
		}
		else if (theIAP == IAP_DIAMONDS3)
		{
			gm.upgradeIAPDiamonds3.DoCompleteDiamondPurchase(this.audioSoundDefaultWhenUpgraded);
		}
		else if (theIAP == IAP_DIAMONDS_10DAY)
		{
			gm.upgradeIAPDiamonds10Day.DoComplete10DayPurchase();
		}
		else
		{
			Debug.LogError("CRITICAL ERROR - Failed to find upgrade for purchased product[" + theIAP + "]");
			AndroidMessage.Create("Purchase Failed", "Please check your network or store settings or try again later.");
		}
	}
	
	//Non Consumable products
	private void OnRestoreTransactionFailed_iOS() {
	}
	
	private void OnTransactionFailed_iOS(CEvent e) {
	}
	
	
	private void OnVerificationResponse_iOS (CEvent e) {
	}
	
	private void OnStoreKitInited_iOS() {
		this.isStoreInitialized = true;
	}
	
	
	//********************************************************************
	//
	// IAP (INAPP PURCHASES) events for general Android/iOS
	//********************************************************************
	
	// billing setup
	private void OnBillingSetupAndroid (CEvent e) {
		BillingResult result = e.data as BillingResult;
		if(result.isSuccess) {
			SA_Singleton<AndroidInAppPurchaseManager>.instance.retrieveProducDetails();
		}
	}
	
	// billing setup
	private void OnRetriveProductsFinishedAndroid (CEvent e) {
		
		BillingResult result = e.data as BillingResult;
		SA_Singleton<AndroidInAppPurchaseManager>.instance.removeEventListener("on_retrieve_produc_finished", OnRetriveProductsFinishedAndroid);
		SA_Singleton<AndroidInAppPurchaseManager>.instance.removeEventListener("on_billing_setup_finished", OnBillingSetupAndroid);
		
		if (result.isSuccess) {
			if (SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.IsProductPurchased(IAP_DIAMONDS1))
			{
				SA_Singleton<AndroidInAppPurchaseManager>.instance.consume(IAP_DIAMONDS1);
			}
			if (SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.IsProductPurchased(IAP_DIAMONDS2))
			{
				SA_Singleton<AndroidInAppPurchaseManager>.instance.consume(IAP_DIAMONDS2);
			}
			if (SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.IsProductPurchased(IAP_DIAMONDS3))
			{
				SA_Singleton<AndroidInAppPurchaseManager>.instance.consume(IAP_DIAMONDS3);
			}
			if (SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.IsProductPurchased(IAP_DIAMONDS_10DAY))
			{
				SA_Singleton<AndroidInAppPurchaseManager>.instance.consume(IAP_DIAMONDS_10DAY);
			}
			
			// vip clears others - clear explicitly
			SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.purchases.Clear();
			
			List<GoogleProductTemplate> availableProducts = SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.products;
			int max = availableProducts.Count;
			
			Upgrade foundUpgrade = null;
			for (int i = 0; i < max; i++) {
				GoogleProductTemplate product = availableProducts[i];
				foundUpgrade = null;
				if (product.SKU == IAP_DIAMONDS1)
				{
					foundUpgrade = GameManager.Inst().upgradeIAPDiamonds1;
				}
				else if (product.SKU == IAP_DIAMONDS2)
				{
					foundUpgrade = GameManager.Inst().upgradeIAPDiamonds2;
				}
				else if (product.SKU == IAP_DIAMONDS3)
				{
					foundUpgrade = GameManager.Inst().upgradeIAPDiamonds3;
				}
				else if (product.SKU == IAP_DIAMONDS_10DAY)
				{
					foundUpgrade = GameManager.Inst().upgradeIAPDiamonds10Day;
				}
				else
				{
					Debug.LogWarning("ERROR - Found invalid product from GoogleStore[" + product.SKU + "]");
				}
				if (foundUpgrade != null)
				{
					foundUpgrade.IAP_currencyCode = product.priceCurrencyCode;
					foundUpgrade.IAP_currencySymbol = product.priceAmountMicros;
					foundUpgrade.IAP_id = product.SKU;
					foundUpgrade.IAP_price = product.price;
					foundUpgrade.IAP_localizedPrice = product.price;
					foundUpgrade.IAP_title = product.title;
				}
			}
		} else {
			AndroidMessage.Create("Store Connection Failed", "Please check your network or store settings or try again later.");
		}
	}
	
	private void InitIAP()
	{
		#if UNITY_ANDROID
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addProduct(IAP_DIAMONDS1);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addProduct(IAP_DIAMONDS2);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addProduct(IAP_DIAMONDS3);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addProduct(IAP_DIAMONDS_10DAY);
			
			//Conumable IAP events 
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_consumed", OnProductConsumedAndroid);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_purchased", OnProductPurchasedAndroid);
			
			// lets not forget beginning market initialization
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_billing_setup_finished", OnBillingSetupAndroid);
			//Retrieve Event
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_retrieve_produc_finished", OnRetriveProductsFinishedAndroid);
		#elif UNITY_IPHONE
			IOSInAppPurchaseManager.instance.addProduct(IAP_DIAMONDS1);
			IOSInAppPurchaseManager.instance.addProduct(IAP_DIAMONDS2);
			IOSInAppPurchaseManager.instance.addProduct(IAP_DIAMONDS3);
			IOSInAppPurchaseManager.instance.addProduct(IAP_DIAMONDS_10DAY);
			
			//Product Purchasing Event
			IOSInAppPurchaseManager.instance.addEventListener(IOSInAppPurchaseManager.ON_PRODUCT_BOUGHT, OnProductBought_iOS);
			//Restore iOS Event
			IOSInAppPurchaseManager.instance.addEventListener(IOSInAppPurchaseManager.ON_RESTORE_TRANSACTION_FAILED, OnRestoreTransactionFailed_iOS);
			//Transaction Faild iOS Event
			IOSInAppPurchaseManager.instance.addEventListener(IOSInAppPurchaseManager.ON_TRANSACTION_FAILED, OnTransactionFailed_iOS);
			//Veryfication Fail iOS event
			IOSInAppPurchaseManager.instance.addEventListener(IOSInAppPurchaseManager.ON_VERIFICATION_RESPONSE, OnVerificationResponse_iOS);
			//Store Kit Init Event
			IOSInAppPurchaseManager.instance.addEventListener(IOSInAppPurchaseManager.ON_STORE_KIT_INITIALIZED, OnStoreKitInited_iOS);
		#endif
	}
	
	//********************************************************************
	//
	// Utilities
	//********************************************************************
	
	public void DoAttemptIAPPurchase(Upgrade theUpgrade)
	{
		#if UNITY_ANDROID
			SA_Singleton<AndroidInAppPurchaseManager>.instance.purchase(theUpgrade.IAP_id);
		#elif UNITY_IPHONE
			IOSInAppPurchaseManager.instance.buyProduct(theUpgrade.IAP_id);
		#endif
	}
}
