/*
 * A UI element that shows a sprite, a text, or both, and is animated by its own GardavioUITweener.
 * It either moves from a start to an end position (DoStart) or punches in place
 * (DoStartAsQuickPunch). DoInitialSetup must run first: it creates the tweener, hooks TweenerDone
 * to it and hides the element. DoUpdate advances timeAlive and the tween while the text is
 * enabled. When the tween ends, TweenerDone cleans up and notifies the manager unless
 * killAtPunchEnd is false.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatyUpgradeText : MonoBehaviour 
{
    private bool m_isEnabled;

    [HideInInspector]
    public float timeAlive;


    public RectTransform myBaseTransform;
    public Text myComboTextControl;
    public Image myComboImage;
    public Image mySoloImage;
    public Text mySoloText;

    public Vector3 startPosition;
    public Vector3 endPosition;

    public Color myColor;

    public Sprite mySprite;

    private FloatyTextManager myManager;

    [HideInInspector]
    public GardavioUITweener myTweener;

    public string displayNameBase = "FloatyUpText";
    [HideInInspector]
    public float lifeTime = 1.0f;

    public string myText = string.Empty;

    public float myAnimTime = 1.0f;
    public MeEasingType myEasingType = MeEasingType.Cubic;


    private bool killAtPunchEnd = true;

    public float punchAmplitudeMultiplier = 1.0f;
    /// <summary>
    /// The type is passed on to FloatyTextManager.HandleUpgradeTextFinished, which reacts only to
    /// SCORE and TOKENS.
    /// </summary>
    public enum WhichType
    {
        SCORE = 0,
        PER_SEC,
        TOKENS,
        POTIONS,
        FREEBIE_TOKEN,
        DOUBLE_SCORE,
        INFUSION
    };

    public WhichType myType = WhichType.PER_SEC;

    public bool isEnabled
    {
        get { return m_isEnabled; }
        set { SetIsEnabled(value); }
    }

    // Use this for initialization
    public void DoInitialSetup (FloatyTextManager newMyManager) 
    {
        // A new tweener is created and subscribed on each call, so calling this twice would run
        // TweenerDone twice per tween.
        myTweener = ScriptableObject.CreateInstance<GardavioUITweener>();

        myManager = newMyManager;

        myTweener.myTransform = myBaseTransform;
        myTweener.myEasingType = myEasingType;
        myTweener.isPositionTween = true;
        myTweener.isAPunch = false;

        myTweener.endedTweenDelegate += TweenerDone;

        if (myComboTextControl != null)
        {
            myComboTextControl.text = string.Empty;
        }

        if (mySoloText != null)
        {
            mySoloText.text = string.Empty;
        }

        if (myComboImage != null)
        {
            myComboImage.enabled = false;
        }

        if (mySoloImage != null)
        {
            mySoloImage.enabled = false;
        }

        // The element starts hidden and disabled, so GetNextUpgradeText treats it as free.
        myBaseTransform.gameObject.SetActive(false);
    }

    public void SetIsEnabled(bool value)
    {
        m_isEnabled = value;
       

        if (value)
        {
            timeAlive = 0f;

            this.gameObject.name = displayNameBase + " - ON";
        }
        else
        {
            this.gameObject.name = displayNameBase + " - off";
            // Disabling also drops the sprite reference, so the next start must supply its own.
            this.mySprite = null;
        }
    }

    public void DoUpdate(float deltaTime)
    {
        if (!m_isEnabled)
            return;

        timeAlive += deltaTime;

        // The tween advances only while the text is enabled, so a disabled text freezes its tween.
        myTweener.DoUpdate(deltaTime);
    }


    /// <summary>
    /// Unlike TweenerDone, this hides the text without notifying the manager, and it does nothing
    /// if the text is already disabled.
    /// </summary>
    public void AbortAndCleanup()
    {
        if (m_isEnabled)
        {
            Cleanup();
        }
    }


    private void Cleanup()
    {
        // Disabling first makes this text the first choice for GetNextUpgradeText.
        isEnabled = false;
        this.myText = string.Empty;
        this.myComboTextControl.text = string.Empty;
        this.mySoloText.text = string.Empty;
        myComboImage.enabled = false;
        mySoloImage.enabled = false;
        myBaseTransform.gameObject.SetActive(false);

    }

    public void TweenerDone()
    {
        // With killAtPunchEnd false, the text stays visible and enabled after its tween. It
        // remains until AbortAndCleanup runs or GetNextUpgradeText reclaims it as the oldest
        // active text.
        if (!killAtPunchEnd)
        {
            // Don't remove or reset if it's not supposed to end...
            return;
        }

        Cleanup();
        myManager.HandleUpgradeTextFinished(this);
    }

    public void DoStartAsQuickPunch(Vector3 startLoc, Sprite newSprite, string newText, Color newColor, float animTime, WhichType newType, bool killAtPunchEndNew)
    {
        this.isEnabled = true;
        this.killAtPunchEnd = killAtPunchEndNew;

        this.startPosition = startLoc;
        // Start and end are the same point, so the punch happens in place.
        this.endPosition = startLoc;

        this.mySprite = newSprite;

        this.myText = newText;
        this.myAnimTime = animTime;
        this.myColor = newColor;
        this.myType = newType;
        myBaseTransform.gameObject.SetActive(true);
        this.myBaseTransform.localScale = Vector3.one;


        // Chooses a layout. A sprite with non-empty text uses the combo image and text; a sprite
        // alone uses the solo image; anything else uses the solo text, even when that text is
        // empty.
        if (this.mySprite != null && newText != null && newText != string.Empty)
        {
            myComboImage.overrideSprite = mySprite;
            myComboImage.enabled = true;
            myComboTextControl.text = newText;
            myComboTextControl.color = myColor;

            mySoloText.text = string.Empty;
            mySoloImage.enabled = false;
        }
        else if (this.mySprite != null)
        {
            mySoloImage.enabled = true;
            mySoloImage.overrideSprite = mySprite;
            mySoloText.text = string.Empty;

            myComboImage.enabled = false;
            myComboTextControl.text = string.Empty;

        }
        else
        {
            mySoloText.text = newText;
            mySoloText.color = myColor;

            mySoloImage.enabled = false;
            myComboImage.enabled = false;
            myComboTextControl.text = string.Empty;
        }

        this.myBaseTransform.position = startLoc;
        

        // Punch mode turns off the position tween and applies punchAmplitudeMultiplier, running
        // the tween from 0 to myAnimTime.
        myTweener.isAPunch = true;
        myTweener.isPositionTween = false;
        myTweener.amplitudeMultiplier = this.punchAmplitudeMultiplier;
        myTweener.DoStart(0.0f, myAnimTime);
    }

    public void DoStart(Vector3 startLoc, Vector3 endLoc, Sprite newSprite, string newText, Color newColor, float animTime, WhichType newType)
    {
        this.isEnabled = true;
        // A regular move always cleans up at its end, which overrides any earlier punch setting of
        // killAtPunchEnd.
        this.killAtPunchEnd = true;

        this.startPosition = startLoc;
        this.endPosition = endLoc;

        this.mySprite = newSprite;

        this.myText = newText;
        this.myAnimTime = animTime;
        this.myColor = newColor;
        this.myType = newType;

        this.myBaseTransform.localScale = Vector3.one;

        myBaseTransform.gameObject.SetActive(true);
        if (this.mySprite != null && newText != null && newText != string.Empty)
        {
            myComboImage.overrideSprite = mySprite;
            myComboImage.enabled = true;
            myComboTextControl.text = newText;
            myComboTextControl.color = myColor;

            mySoloText.text = string.Empty;
            mySoloImage.enabled = false;
        }
        else if (this.mySprite != null)
        {
            mySoloImage.enabled = true;
            mySoloImage.overrideSprite = mySprite;
            mySoloText.text = string.Empty;

            myComboImage.enabled = false;
            myComboTextControl.text = string.Empty;

        }
        else
        {
            mySoloText.text = newText;
            mySoloText.color = myColor;

            mySoloImage.enabled = false;
            myComboImage.enabled = false;
            myComboTextControl.text = string.Empty;
        }

        this.myBaseTransform.position = startLoc;
        // The tweener interpolates between these positions. The amplitude is reset to 1 and punch
        // mode turned off, because a previous punch may have changed them.
        myTweener.startValue = startPosition;
        myTweener.endValue = endPosition;

        myTweener.isAPunch = false;
        myTweener.amplitudeMultiplier = 1.0f;
       
        myTweener.isPositionTween = true;
        myTweener.DoStart(0.0f, myAnimTime);
    }
}
