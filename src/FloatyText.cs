/*
 * Shows a pooled UI text that fades out over its lifetime. The manager sets originalColor,
 * originalPosition and lifeTime, then calls CloneAndReset or PlaySpawnAnim to put the Text back at
 * that position with unit scale and full color. Each DoUpdate call adds to timeAlive and lowers
 * the alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatyText : MonoBehaviour 
{
    private bool m_isEnabled;
    [HideInInspector]
    public float timeAlive;
    public Text myTextNew;
    public GUIText myText;
    public Vector2 originalPosition;
    public Color originalColor;
    [HideInInspector]
    public Color curColor;
    public string displayNameBase = "FloatyTextabcdef";
    [HideInInspector]
    public float lifeTime = 1.0f;

    public bool isEnabled
    {
        get { return m_isEnabled; }
        set { SetIsEnabled(value); }
    }

    void Start () 
    {

	}

    public void CloneAndReset(FloatyText fromObj)
    {
        // The Text is fetched again from this object, so the position and color below go to this
        // instance's own component.
        myTextNew = this.GetComponent<Text>();
        myTextNew.rectTransform.anchoredPosition = originalPosition;
        this.transform.localScale = Vector3.one;

        this.SetIsEnabled(true);
        myTextNew.color = originalColor;
    }

    /// <summary>
    /// Resets rotation on every call, and enabling restarts timeAlive at zero; the object name
    /// shows the current state.
    /// </summary>
    public void SetIsEnabled(bool value)
    {
        m_isEnabled = value;
        this.transform.rotation = Quaternion.identity;
        if (value)
        {
            timeAlive = 0f;
        }

        if (value)
        {
            this.gameObject.name = displayNameBase + " - ON";
        }
        else
        {
            this.gameObject.name = displayNameBase + " - off";
        }
    }

    public void DoUpdate(float deltaTime)
    {
        if (!m_isEnabled)
            return;

        timeAlive += deltaTime;

        // --- Color Stuff ---
        var lerpValA = Mathf.Clamp(1.0f - timeAlive / lifeTime, 0.0f, 1.0f);

        // The square root keeps the text nearly opaque for longer and then fades it faster. For
        // example, lifeTime 1 and timeAlive 0.75 give 0.25, then an alpha of 0.5; past lifeTime
        // the clamp holds the alpha at 0.
        lerpValA = Mathf.Pow(lerpValA, 0.5f);
        
        curColor = new Color(originalColor.r, originalColor.g, originalColor.b, lerpValA);
        myTextNew.color = curColor;
    }

    public void PlaySpawnAnim()
    {
        myTextNew.color = originalColor;
        this.transform.localScale = Vector3.one;

        myTextNew.rectTransform.anchoredPosition = originalPosition;
    }
}
