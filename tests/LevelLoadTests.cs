/*
 * Checks LevelLoadFade.FadeAndLoadLevel: a fade object covers the screen over the given time, the
 * level loads, a loading tip is taken from the main menu's list, an additional level chosen by
 * GameStatus's mode is loaded additively, and the fade clears and removes itself. Game builds a
 * GameStatus with one level, Level2, and its tips.
 */
using UnityEngine;
using Xunit;

public class LevelLoadTests {
	// a game whose level "Level2" has the additional level "Extras" and two quests, with its tips
	static GameStatus Game(Scene s, params string[] tips) {
		GameStatus game = s.Add("Game").AddComponent<GameStatus>();
		game.mainMenu.tipsPrefab = s.Add("Tip", Vector3.zero, game.transform);
		game.mainMenu.tipsPrefab.AddComponent<GUIText>();
		game.mainMenu.loadingTips = tips;
		game.levels = new[] { new GameLevel { level = "Level2", additionalLevel = "Extras", quests = new[] { new Quest(), new Quest() } } };
		return game;
	}

	/// <summary>
	/// Takes the first fade object; each test starts only one fade.
	/// </summary>
	static GameObject Fade() => GameObject.FindObjectsOfType<LevelLoadFade>()[0].gameObject;

	[Fact]
	public void FadeShowsATipLoadsTheLevelAndItsAdditionalLevelThenClears() {
		var s = new Scene();
		GameStatus game = Game(s, "Duck", "Reload");
		GameObject crate = s.Add("Crate");
		s.Load();
		// With a 1 s fade the alpha is about halfway at 0.5 s and the level has loaded by 1.1 s.
		LevelLoadFade.FadeAndLoadLevel("Level2", Color.black, 1);
		GameObject fade = Fade();
		GUITexture screen = fade.GetComponent<GUITexture>();
		Texture colour = screen.texture;
		Assert.True(GameStatus.fade);
		PlayerLoop.Run(0.5f);
		Assert.Equal(0.5f, screen.color.a, 0.1f);
		Assert.False(GameStatus.isAdShown);
		PlayerLoop.Run(0.6f);
		Assert.Equal("Level2", Application.loadedLevelName);
		// The old level's objects go, while the game and the fade object outlive the load.
		Assert.True(crate == null && game != null && fade != null);
		string tip = game.mainMenu.tipsGUI.text;
		Assert.Contains(tip, new[] { "Duck", "Reload" });
		Assert.Equal(new[] { tip }, game.mainMenu.usedTips);
		Assert.DoesNotContain(tip, game.mainMenu.loadingTips);
		Assert.Equal("Extras", GameStatus.addLevel);
		Assert.Contains("Extras", Application.additiveLevels);
		// The fade back out takes another second: at 0.5 s the alpha is about 0.5 again and the
		// tip is gone.
		PlayerLoop.Run(0.5f);
		Assert.True(game.mainMenu.tips == null && GameStatus.fade);
		Assert.Equal(0.5f, screen.color.a, 0.1f);
		PlayerLoop.Run(0.6f);
		Assert.True(!GameStatus.fade && fade == null && colour == null);
	}

	[Fact]
	public void UsedTipsComeBackOnceAllWereShown() {
		var s = new Scene();
		GameStatus game = Game(s, "Duck");
		s.Load();
		// With one tip, the second load can show Duck only if the used tip went back into
		// loadingTips.
		for (int load = 0; load < 2; load++) {
			LevelLoadFade.FadeAndLoadLevel("Level2", Color.black, 0.1f);
			PlayerLoop.Run(0.3f);
			Assert.Equal("Duck", game.mainMenu.tipsGUI.text);
			Assert.Empty(game.mainMenu.loadingTips);
			Assert.Equal(new[] { "Duck" }, game.mainMenu.usedTips);
		}
	}

	[Theory]
	[InlineData(false, false, false, "", "Stored")]
	[InlineData(false, false, false, "Quest", "Quest")]
	[InlineData(false, false, true, "", "Endless")]
	[InlineData(false, true, false, "", "Resumed")]
	[InlineData(true, false, false, "", "Extras")]
	public void TheAdditionalLevelComesFromTheQuestOrWhatWasStored(bool arcade, bool resume, bool endless, string questLevel, string expected) {
		var s = new Scene();
		GameStatus game = Game(s, "Duck");
		game.arcadeMode = arcade;
		game.resumeGame = game.resume = resume;
		game.endless = endless;
		game.levels[0].quests[1].additionalLevel = questLevel;
		// Arcade takes the level's own Extras, resume the Resumed value, endless the Endless
		// value, a quest level that level, and otherwise the Stored value; currAddLevel is Stored
		// only when the quest names a level.
		GameStatus.currQuestIndex = 1;
		PlayerPrefs.SetString("0-1AddLevel", "Stored");
		PlayerPrefs.SetString("endlessAddLevel", "Endless");
		PlayerPrefs.SetString("resumeAddLevel", "Resumed");
		s.Load();
		LevelLoadFade.FadeAndLoadLevel("Level2", Color.black, 0.1f);
		PlayerLoop.Run(0.2f);
		Assert.Equal(expected, GameStatus.addLevel);
		Assert.Equal(questLevel == "" ? "" : "Stored", GameStatus.currAddLevel);
		Assert.Contains(expected, Application.additiveLevels);
	}

	[Fact]
	public void WithoutAGameTheLevelsIntroSettingsServe() {
		var s = new Scene();
		GameObject level = s.Add("Level");
		level.AddComponent<LevelStatus>();
		s.Load();
		// With only a LevelStatus and no GameStatus, just the level loads and no additional level
		// follows.
		LevelLoadFade.FadeAndLoadLevel("Menu", Color.white, 0.5f);
		GameObject fade = Fade();
		PlayerLoop.Run(0.6f);
		Assert.True(Application.loadedLevelName == "Menu" && level == null && fade != null);
		Assert.Empty(Application.additiveLevels);
		PlayerLoop.Run(0.6f);
		Assert.True(fade == null && !GameStatus.fade);
	}

	[Fact]
	public void AFadeTextureFillsTheScreenAndIsKept() {
		var s = new Scene();
		s.Add("Level").AddComponent<LevelStatus>();
		s.Load();
		var picture = new Texture2D(2, 1);
		LevelLoadFade.FadeAndLoadLevel("Menu", picture, 0.2f);
		Rect inset = Fade().GetComponent<GUITexture>().pixelInset;
		// The inset is centred on the screen: its origin is minus half its 1536 by 768 size. The
		// picture passed in outlives the fade.
		Assert.Equal(new Rect(-768, -384, 1536, 768), inset);
		PlayerLoop.Run(1);
		Assert.True(Application.loadedLevelName == "Menu" && picture != null);
		Assert.Empty(GameObject.FindObjectsOfType<LevelLoadFade>());
	}
}
