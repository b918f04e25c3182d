/*
 * Manages two kinds of floating feedback, and both advance only through DoUpdate. Plain FloatyText
 * items move between the active list objFloatyTexts and the pool poolFloatyTexts:
 * CreateNewFloatyText takes one from the pool or instantiates one, and DoUpdate returns expired
 * ones to the pool. FloatyUpgradeText items come from the fixed myUpgradeTexts array, and
 * Initialize must run before any of them is updated or started. When an upgrade text finishes its
 * tween, it calls HandleUpgradeTextFinished, which flashes parts of GameManager's UI.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class FloatyTextManager : MonoBehaviour 
{
    public Transform poolParentFloatyTexts;

    public FloatyText prefabFloatyText;


    [HideInInspector]
    public List<FloatyText> objFloatyTexts = new List<FloatyText>();
    [HideInInspector]
    private List<FloatyText> poolFloatyTexts = new List<FloatyText>();

    public int poolInitialCount = 40;


    public float lengthOfFloatyText = 1.0f;
    public string displayNameBase = "FloatyText ";
    [HideInInspector]
    public GameObject tempActive;

    public Color floatyUpgradeColor = Color.green;
    public float floatyUpgradeAnimTime = 1.0f;

    public FloatyUpgradeText[] myUpgradeTexts;



    void Awake()
    {

       
    }


    public void Initialize()
    {
        for (int i = 0; i < this.myUpgradeTexts.Length; i++)
        {
            this.myUpgradeTexts[i].DoInitialSetup(this);
        }
    }

    public void LoadPrefsAndConfigure()
    {
      
    }

    public void DoUpdate(float deltaTime)
    {
        // Expired items are collected here and moved after the loop, because removing from
        // objFloatyTexts during its foreach would throw an InvalidOperationException.
        List<FloatyText> objectsToRemove = new List<FloatyText>();


        foreach (FloatyText curObj in objFloatyTexts)
        {
            curObj.DoUpdate(deltaTime);
            // CreateNewFloatyText sets each item's lifeTime to lengthOfFloatyText, so an item is
            // faded to alpha 0 by the time it expires here.
            if (curObj.timeAlive > lengthOfFloatyText)
            {
                // Remove from here...
                curObj.isEnabled = false;
                // The text is cleared and the object deactivated, so a pooled item stays blank and
                // hidden until CreateNewFloatyText reuses it.
                curObj.myTextNew.text = string.Empty;
                curObj.gameObject.SetActive(false);
                objectsToRemove.Add(curObj);
            }
        }


        // Move items back to the pool...
        foreach (var removeObj in objectsToRemove)
        {
            objFloatyTexts.Remove(removeObj);
            poolFloatyTexts.Add(removeObj);
        }




        // Every upgrade text is updated each frame; disabled ones return at once from their own
        // DoUpdate.
        for (int i = 0; i < this.myUpgradeTexts.Length; i++)
        {
            this.myUpgradeTexts[i].DoUpdate(deltaTime);
        }
    }


    /// <summary>
    /// Reached from FloatyUpgradeText.TweenerDone after the text has cleaned itself up. Only SCORE
    /// and TOKENS trigger flashes; the other types do nothing here.
    /// </summary>
    public void HandleUpgradeTextFinished(FloatyUpgradeText whichText)
    {
        switch(whichText.myType)
        {
            case FloatyUpgradeText.WhichType.SCORE:
                GameManager.Inst().theUI.FlashScoreTapping();
                break;

            case FloatyUpgradeText.WhichType.TOKENS:
                GameManager.Inst().theUI.FlashUpgradeMenuDiamonds();
                GameManager.Inst().theUI.FlashDiamondPulse();
                break;
        }

    }
    
    public void ShowFloatyText(string text, Vector2 suggestedLoc)
    {
        // The x offset is random in [-150, 150] from the prefab's anchored position, and y stays
        // unchanged.
        var newFloatyText = CreateNewFloatyText(this.prefabFloatyText, text, Random.Range(-150f, 150f), 0.0f);

        newFloatyText.PlaySpawnAnim();
    }

    public void ShowUpgradeText(string text, Vector3 startLoc, Vector3 endLoc, Sprite newSprite, FloatyUpgradeText.WhichType type)
    {
        // If every upgrade text is busy, this takes over the oldest one, and DoStart restarts it.
        var nextUpgradeText = GetNextUpgradeText();

        nextUpgradeText.DoStart(startLoc, endLoc, newSprite, text, this.floatyUpgradeColor, this.floatyUpgradeAnimTime, type);
    }


    public void StartMotionOnExistingText(FloatyUpgradeText theFloatyText, string text, Vector3 startLoc, Vector3 endLoc, Sprite newSprite, FloatyUpgradeText.WhichType type)
    {
        if (theFloatyText != null)
        {
            theFloatyText.DoStart(startLoc, endLoc, newSprite, text, this.floatyUpgradeColor, this.floatyUpgradeAnimTime, type);
        }
    }

    public void StartPunchOnExistingText(FloatyUpgradeText theFloatyText, string text, Vector3 startLoc, Sprite newSprite, FloatyUpgradeText.WhichType type, bool killWhenFinished)
    {
        if (theFloatyText != null)
        {
            theFloatyText.DoStartAsQuickPunch(startLoc, newSprite, text, this.floatyUpgradeColor, this.floatyUpgradeAnimTime, type, killWhenFinished);
        }
    }

    /// <summary>
    /// Returns the first disabled text in array order. If all are enabled, it returns the one with
    /// the largest timeAlive, and a tie keeps the earlier index because the comparison is strict.
    /// For example, timeAlive values 0.2, 0.9, 0.9 with all enabled give index 1. The result is
    /// null only when the array is empty.
    /// </summary>
    public FloatyUpgradeText GetNextUpgradeText()
    {
        FloatyUpgradeText longestActive = null;
        FloatyUpgradeText returnObj = null;

        // The loop stops as soon as a disabled text is found, so later entries are not examined.
        for (int i = 0; i < this.myUpgradeTexts.Length && (returnObj == null); i++)
        {
            var curObj = this.myUpgradeTexts[i];
            if (!curObj.isEnabled)
            {
				// Found an inactive one, so sweet!
                returnObj = curObj;
            }
            else if (longestActive == null || (longestActive.timeAlive < curObj.timeAlive))
            {
				// We partially look for the longest active one, in case we don't find one that isn't active
                longestActive = curObj;
            }
        }

        if ((returnObj == null) && (longestActive != null))
        {
			
			// If we don't find an inactive one, we grab the longest active one
            returnObj = longestActive;
        }
        else if (returnObj == null)
        {
			// Should be totally impossible...but means there wasn't an inactive one, and the longest active one didn't exist 
            // (because the length of the array was zero wthaaat?)
            Debug.LogError("ERROR - No Upgrade Texts available ");
            return null;
        }

        return returnObj;
    }

    public FloatyText CreateNewFloatyText(FloatyText prototype, string text, float xOffset, float yOffset)
    {
        // Offsets are applied to the prototype's current anchored position; for example, a
        // prototype at (0, 100) with xOffset -40 gives (-40, 100).
        Vector2 originalPosition = new Vector2(prototype.myTextNew.rectTransform.anchoredPosition.x + xOffset, prototype.myTextNew.rectTransform.anchoredPosition.y + yOffset);

        FloatyText newText;

        // Takes the first pooled item, which is inactive, so it must be reactivated here.
        if (poolFloatyTexts.Count > 0)
        {
            newText = poolFloatyTexts[0];
            poolFloatyTexts.Remove(newText);
            newText.myTextNew.rectTransform.anchoredPosition = originalPosition;
            newText.gameObject.SetActive(true);
        }
        else
        {
            newText = InstantiateNewPoolObject();
        }
        // originalColor and originalPosition are set before CloneAndReset because that call
        // applies them to the Text.
        newText.originalColor = Color.white;
        newText.originalPosition = originalPosition;
        newText.isEnabled = true;
        newText.CloneAndReset(prototype);
        newText.isEnabled = true;

        newText.myTextNew.text = text;

        newText.gameObject.name = newText.displayNameBase + " - ON";

        // Matching lifeTime to lengthOfFloatyText makes the fade end at the moment DoUpdate
        // expires the item.
        newText.lifeTime = lengthOfFloatyText;
        objFloatyTexts.Add(newText);
        return newText;
    }

    private FloatyText InstantiateNewPoolObject()
    {
        FloatyText newText = Instantiate(this.prefabFloatyText, prefabFloatyText.transform.position, Quaternion.identity) as FloatyText;
        newText.CloneAndReset(this.prefabFloatyText);
        // Suffixes the name with the total count of active and pooled items. For example, with 3
        // active and 2 pooled this gives "FloatyText  5", with two spaces because the base already
        // ends in one.
        newText.displayNameBase = this.displayNameBase + " " + (objFloatyTexts.Count + poolFloatyTexts.Count);
        newText.transform.parent = this.poolParentFloatyTexts;
        newText.originalColor = Color.white;
        newText.originalPosition = newText.myTextNew.rectTransform.anchoredPosition;
        newText.myTextNew.color = newText.originalColor;
        // Scale is reset after reparenting, because assigning transform.parent keeps the world
        // transform and can change localScale.
        newText.transform.localScale = Vector3.one;

        return newText;
    }
}
