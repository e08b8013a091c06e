/*
 * Keeps game-wide settings and level data across level loads: static fields hold shared flags, and
 * Awake marks the component's object DontDestroyOnLoad. LoadLevelAdditive runs as a coroutine that
 * adds a named level on top of the current one, then resumes one frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class MainMenu {
	public GUITexture progressBarGUI;
	public Rect originalPixelRect;
	public GUISkin guiSkin;
	public Color guiColor = Color.white;
	public string loadingTextGuiStyle;
	public GameObject tipsPrefab;
	public int defaultFontSize = 16;
	public string[] loadingTips;
	[HideInInspector] public GameObject tips;
	[HideInInspector] public GUIText tipsGUI;
	[HideInInspector] public List<string> usedTips;
}

[System.Serializable]
public class Quest {
	public string additionalLevel = "";
}

[System.Serializable]
public class GameLevel {
	public string level = "";
	public string additionalLevel = "";
	public bool runFirstQuestOnStart;
	/// <summary>
	/// Starts as an empty array, so loops over quests need no null check.
	/// </summary>
	public Quest[] quests = new Quest[0];
}

[AddComponentMenu("Shooter Engine/Misc/Game Status")]
public class GameStatus : MonoBehaviour {
	public static float guiMult = 1f;
	public static bool fade;
	public static bool isAdShown;
	public static int currQuestIndex = -1;
	public static string addLevel = "";
	public static string currAddLevel = "";
	public static bool enableWaterEffects = true;
	public static bool enableEffects = true;
	public MainMenu mainMenu;
	public GameLevel[] levels;
	public bool arcadeMode;
	public bool resumeGame;
	public bool resume;
	public bool endless;

	//	The game outlives its levels
	public void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	public IEnumerator LoadLevelAdditive(string level) {
		// An empty name ends the coroutine without loading, so the blank default of
		// additionalLevel is harmless.
		if (level == string.Empty) yield break;
		Application.LoadLevelAdditive(level);
		yield return null;
	}
}
