/*
 * Serializable bundle of one upgrade menu's look (title, colors, sprite, button, opening sound),
 * plus runtime positions hidden from the inspector and the list of upgrades currently active in
 * it, which ClearLists resets.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

[System.Serializable]
public class ActiveUpgradeData {

	public string titleString = "NAME HERE";
	public AudioClip audioOpeningMenu;

	public Color colorBackground = Color.blue;
	public Color colorTitle = Color.black;

	public Color colorBackgroundTitle = Color.cyan;

	public Color colorUpgradeButton = Color.cyan;
	public Color colorUpgradeText = Color.black;

	public Color colorFlashScoreTap = Color.green;

	public Sprite upgradeButtonSprite;
	public Button menuButton;

	[HideInInspector]
	public Vector3 positionInitial;
	[HideInInspector]
	public Vector2 positionInitial2;

	[HideInInspector]
	public Vector3 positionLast;
	[HideInInspector]
	public Vector2 positionLast2;

	[HideInInspector]
	public List<Upgrade> upgradesActive;

	public void ClearLists()
	{
		// return all upgrades in the list to normal state
		for (int i = 0; i < upgradesActive.Count; i++)
		{
			// Both flags are cleared before Clear runs, because once the list is emptied it no
			// longer reaches these upgrades.
			upgradesActive[i].isAlreadyInUnlockedList = false;
			upgradesActive[i].isUnlocked = false;
		}
		
		upgradesActive.Clear();
	}
}
