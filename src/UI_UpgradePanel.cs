/*
 * Shows one Upgrade as a row in the upgrade menu. SetUpgrade stores the upgrade and the button's
 * sprite and colors, moves the panel under the main or hidden parent held by GameManager's UI, and
 * then calls UpdateFields. UpdateFields rebuilds the upgrade's display strings and chooses one
 * visual state: separator, capped, grayed-out requirement, buyable by cost type, or locked. A null
 * upgrade clears and deactivates the panel. Each update first restores the button look stored by
 * SetUpgrade, and the state-specific branches then override it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_UpgradePanel : MonoBehaviour 
{
    public int indexOfPanel = 1;    //for things that show a bunch of panels in a scroll rect, which one this panel is
    public Image uiIcon;
    public Text uiDescText;
    public Button uiButton;
    public Button uiChangeSkinButton;
    /// <summary>
    /// Filled lazily from uiButton in SetUpgrade, and UpdateFields uses it without a check, so
    /// SetUpgrade has to run before the first UpdateFields.
    /// </summary>
    [HideInInspector] public Image uiButtonImage;
    public Text uiButtonText;
    public Image uiBorderBar;
    public Image uiCheckMark;
    public Image uiTokenImage;
    public Image uiPreReqImage;
    /// <summary>
    /// This and the three fields below are written only by SetUpgrade, and UpdateFields reapplies
    /// them on every call.
    /// </summary>
    [HideInInspector] public Upgrade myUpgrade;
    [HideInInspector] public Sprite buttonSprite;
    [HideInInspector] public Color buttonColor;
    [HideInInspector] public Color buttonTextColor;
    /// <summary>
    /// While true, UpdateFields leaves the panel untouched unless it is called with forceUpdate.
    /// </summary>
    public bool isRendererChangesHeld = false;

	void Start () 
    {
	}

    public void Initialize()
    {
    }

    /// <summary>
    /// Calculates frequently changeable strings for this panel, based on details in the assigned upgrade
    /// </summary>
    /// <param name="forceUpdate"></param>
    public void UpdateFields(bool forceUpdate)
    {
        GameManager GM = GameManager.Inst();
        string strTokens = string.Empty;

        if (isRendererChangesHeld && (!forceUpdate))
        {
            return;
        }

        if (myUpgrade != null)
        {
            // Re-activates the panel, because the null-upgrade path at the end deactivates it.
            gameObject.SetActive(true);
            uiIcon.enabled = true;
            // Assigns the icon only when it differs. A null iconSprite keeps whatever override
            // sprite was there before, including the generic grayed-out sprite.
            if (myUpgrade.iconSprite != null && uiIcon.overrideSprite != myUpgrade.iconSprite)
            {
                uiIcon.overrideSprite = myUpgrade.iconSprite;
            }
            // Resets the icon tint on every call, because the grayed-out branch tints it.
            uiIcon.color = GM.theUI.menuIconColor;

            // Has to run before displayDescCur is read on the next line.
            myUpgrade.ComputeDisplayStrings();
            
            uiDescText.text = myUpgrade.displayDescCur;
            uiDescText.color = GM.theUI.menuUpgradeMainTextColor;
            // The prerequisite icon is hidden by default, and only the grayed-out branch shows it
            // again.
            if (uiPreReqImage != null)
            {
                uiPreReqImage.enabled = false;
            }

            //the color of the text (and sprite) on the button should always be what's prepped by the UI manager and passed to this panel at birth
            uiButtonText.color = buttonTextColor;
            // Restores the button look from SetUpgrade, because earlier calls or the branches
            // below may have disabled or recolored it.
            uiButtonImage.sprite = buttonSprite;
            uiButtonImage.color = buttonColor;



            // The token icon starts hidden, and only the diamond cost case turns it back on.
            if (uiTokenImage != null)
            {
                if (uiTokenImage.enabled)
                {
                    uiTokenImage.enabled = false;
                }
            }

            if (uiBorderBar != null)
            {
                if (!uiBorderBar.enabled)
                {
                    uiBorderBar.enabled = true;
                }
            }

            // Hidden by default, and only an owned skin that is not the current one shows it.
            uiChangeSkinButton.gameObject.SetActive(false);



            //cases to deal with:
            //separator text
            if (myUpgrade.myCostType == Upgrade.CostType.SEPARATOR_TEXT)
            {
                uiIcon.enabled = false;
                uiButtonImage.enabled = false;
                uiButton.enabled = false;
                uiButtonText.text = string.Empty;
                uiCheckMark.enabled = false;
            }
            //capped, having been bought, done, completed
            else if (myUpgrade.isCapped)
            {
                //an owned skin that is not the current one offers the change skin button
                if(myUpgrade.myMenuType == Upgrade.MenuType.SKINS && (!myUpgrade.isTheCurrentSkin))
                {
                    uiButtonImage.enabled = false;
                    uiButton.enabled = false;
                    uiButtonText.text = string.Empty;
                    uiCheckMark.enabled = false;
                    uiChangeSkinButton.gameObject.SetActive(true);
                }
                else
                {
                    uiButtonImage.enabled = false;
                    uiButton.enabled = false;
                    uiButtonText.text = string.Empty;

                    if (uiCheckMark != null)
                    {
                        if (!uiCheckMark.enabled)
                        {
                            uiCheckMark.enabled = true;
                        }
                    }
                }
            }
            else if (myUpgrade.isGrayedOut && myUpgrade.isUnlocked)
            {
                //unlocked but grayed out: shows what it still requires
                uiCheckMark.enabled = false;
                uiButton.enabled = false;
                uiButtonText.text = "?";
                uiIcon.color = GM.theUI.menuIconGrayedOutColor;
                uiButtonImage.enabled = true;
                uiButtonImage.color = GM.theUI.menuIconGrayedOutColor;

                if (uiTokenImage != null)
                {
                    uiTokenImage.enabled = false;
                }

                uiDescText.text = "Requires";

                // A prerequisite with an icon is shown as that icon next to "Requires". Otherwise
                // a skin shows how many more skins it needs, and anything else shows only
                // "Requires".
                if (uiPreReqImage != null && myUpgrade.preUpgradeDependency != null && myUpgrade.preUpgradeDependency.iconSprite != null)
                {
                    uiPreReqImage.enabled = true;
                    uiPreReqImage.overrideSprite = myUpgrade.preUpgradeDependency.iconSprite;
                    uiPreReqImage.color = GM.theUI.menuIconGrayedOutColor;
                }
                else if(myUpgrade.myMenuType == Upgrade.MenuType.SKINS)
                {
                    // Worked example: numSkinsPreFullyVisible 5 with 3 skins unlocked gives 2, so
                    // the text reads "Requires 2 More Skins". With 6 unlocked the result is -1,
                    // Max raises it to 1, and the text reads "Requires 1 More Skin".
                    int skinsLeft = Mathf.Max(1, myUpgrade.numSkinsPreFullyVisible - GM.numSkinsUnlocked);
                    if (skinsLeft > 1)
                    {
                        uiDescText.text += " " + skinsLeft + " More Skins";
                    }
                    else
                    {
                        uiDescText.text += " 1 More Skin";
                    }
                }

                uiButtonText.text = GM.theUI.menuUpgradeGrayedOutDesc + "\n";
                uiIcon.overrideSprite = GM.theUI.menuUpgradeGrayedOutSprite;
                uiDescText.color = GM.theUI.menuUpgradeMainTextGrayedOut;
                uiButtonText.color = GM.theUI.menuUpgradeButtonTextGrayedOut;
            }
            //is buyable
            else if (myUpgrade.isUnlocked)
            {
                uiCheckMark.enabled = false;
                uiButtonImage.enabled = true;
                uiButton.enabled = true;
                switch (myUpgrade.myCostType)
                {
                    case Upgrade.CostType.USES_DIAMONDS:
                        uiTokenImage.enabled = true;
                        strTokens = GardavioUtils.FormatLongNumberString(myUpgrade.nextUpgradeCost, false, true);
                        uiButtonText.text = strTokens;   
                        break;
                    case Upgrade.CostType.WATCH_AD:
                        // A countdown of zero or less means the ad can be watched. Any positive
                        // value shows a cooldown label and disables the button.
                        if (myUpgrade.timeUntilActiveCountdown <= 0)
                        {
                            strTokens = "View\nAd\n";
                        }
                        else
                        {
                            //now we're on "Done" cooldown
                            if(myUpgrade.timeUntilActiveCountdown > 4000f)
                            {
                                strTokens = "Ready in a\nfew hours    \n";
                            }
                            else if(myUpgrade.timeUntilActiveCountdown > (60f * 40f))
                            {
                                strTokens = "Ready in\nan hour\n";
                            }
                            else if(myUpgrade.timeUntilActiveCountdown > 99f)
                            {
                                // Adding 21 before the truncating division rounds part of a minute
                                // upward. For example, 100 gives 121 / 60 = 2 mins, and 2400 gives
                                // 2421 / 60 = 40 mins.
                                strTokens = "Ready in\n" + (int)((myUpgrade.timeUntilActiveCountdown + 21) / 60) + " mins\n";
                            }
                            else
                            {
                                // Adding 1 before the cast keeps a small remainder from showing as
                                // zero. For example, 0.3 shows "1 secs" and 99 shows "100 secs".
                                strTokens = "Ready in\n" + (int)(myUpgrade.timeUntilActiveCountdown + 1) + " secs\n";
                            }
                            uiButton.enabled = false;
                            uiButtonImage.enabled = false;
                            uiButtonText.color = GM.theUI.menuUpgradeMainTextGrayedOut;
                        }
                        uiButtonText.text = strTokens;
                        break;
                    case Upgrade.CostType.IAP:
                        // With a null or empty localized price the store is treated as
                        // unavailable, and the button is disabled and grayed.
                        if (myUpgrade.IAP_localizedPrice != null && myUpgrade.IAP_localizedPrice != string.Empty)
                        {
                            strTokens = myUpgrade.IAP_localizedPrice + "\n";
                        }
                        else
                        {
                            strTokens = "Store\nNot\nAvailable\n";
                            uiButton.enabled = false;
                            uiButtonImage.enabled = false;
                            uiButtonText.color = GM.theUI.menuUpgradeMainTextGrayedOut;
                        }
                        uiButtonText.text = strTokens;
                        break;
                    // The button stays enabled but shows no text.
                    case Upgrade.CostType.NO_COST:
                        uiButtonText.text = string.Empty;
                        break;
                    default:
                        break;
                }               
            }
            //it is not unlocked yet, so it is cloaked to the user
            else
            {
                // A locked upgrade shows no button and no check mark.
                uiButtonImage.enabled = false;
                uiButton.enabled = false;
                uiButtonText.text = string.Empty;

                // Only switches the check mark off when it is present and currently on.
                if (uiCheckMark != null)
                {
                    if (uiCheckMark.enabled)
                    {
                        uiCheckMark.enabled = false;
                    }
                }
            }
        }
        else
        {
            // With no upgrade, every visible part is cleared before the panel hides itself.
            uiIcon.enabled = false;
            uiButtonText.text = string.Empty;
            uiButtonImage.enabled = false;
            uiButton.enabled = false;

            if (uiBorderBar != null)
            {
                if (uiBorderBar.enabled)
                {
                    uiBorderBar.enabled = false;
                }
            }

            if (uiCheckMark != null)
            {
                if (uiCheckMark.enabled)
                {
                    uiCheckMark.enabled = false;
                }
            }

            if (uiTokenImage != null)
            {
                if (uiTokenImage.enabled)
                {
                    uiTokenImage.enabled = false;
                }
            }

            // Deactivates the panel last, after its child elements have been reset.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Changes the upgrade this panel represents and the button's sprite and colors
    /// </summary>
    /// <param name="newUpgrade"></param>
    public void SetUpgrade(Upgrade newUpgrade, Sprite newButtonSprite, Color newButtonColor, Color newButtonTextColor)
    {
        // Caches the Image on uiButton on the first call, and UpdateFields later colors it.
        if (uiButtonImage == null)
        {
            uiButtonImage = uiButton.GetComponent<Image>();
        }
        myUpgrade = newUpgrade;
        buttonColor = newButtonColor;
        buttonSprite = newButtonSprite;
        buttonTextColor = newButtonTextColor;

        // With a null upgrade the panel is parked under the hidden parent and deactivated.
        // UpdateFields is not called, so the old text and images stay until the next assignment.
        if (newUpgrade == null)
        {
            gameObject.transform.SetParent(GameManager.Inst().theUI.upgradesHiddenParent.transform);
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            gameObject.transform.SetParent(GameManager.Inst().theUI.upgradesMainParent.transform);
            // The call is not forced, so a panel with isRendererChangesHeld set keeps its old look
            // even though myUpgrade has just changed.
            UpdateFields(false);
        }
    }

    public void PulsePanelEndedDelegate()
    {

    }
}
