/*
 * Fades the screen to a texture or flat colour, loads a scene, optionally plays an advert and
 * shows a loading tip, loads any additive level for the current quest, then fades back and
 * destroys itself. The static FadeAndLoadLevel overloads build a temporary fade object, store the
 * level, fade length and texture ownership in static fields, and start DoFade by message. DoFade
 * takes UI settings from GameStatus if present, else from LevelStatus. It runs FadeInOut in and
 * out and drives percents, which OnGUI reads to draw the loading label.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;

[System.Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Misc/Level Load Fade")]
public class LevelLoadFade : MonoBehaviour
{

	/// <summary>
	/// These are shared through statics: FadeAndLoadLevel writes them just before sending DoFade,
	/// which reads them across the scene load.
	/// </summary>
	[System.NonSerialized]
	public static string loadFadeLevel;
	[System.NonSerialized]
	public static float loadFadeLength;
	/// <summary>
	/// True when the texture was built here and must be destroyed once the fade ends.
	/// </summary>
	[System.NonSerialized]
	public static bool loadFadeTexture;
	private GameStatus gameStatus;
	private LevelStatus levelStatus;
	private GUITexture progressBarGUI;
	private Rect originalPixelRect;
	private float time;
	/// <summary>
	/// A value of -1 hides the loading label; 0 to 100 is the progress OnGUI shows.
	/// </summary>
	private int percents;
	/// <summary>
	/// Scale for the label's GUI matrix and for the tip text's offset and font size.
	/// </summary>
	private float guiMult;
	private GUISkin guiSkin;
	private Color guiColor;
	/// <summary>
	/// Placed between "Loading" and the percentage in the label.
	/// </summary>
	private string loadText;
	private string loadingTextGuiStyle;

	public LevelLoadFade()
	{
		percents = -1;
		guiMult = 1f;
		loadText = " ";
	}

	/// <summary>
	/// Without a texture, falls back to a black fade. Otherwise sizes the GUITexture to cover the
	/// whole screen while keeping the texture's aspect ratio.
	/// </summary>
	public static void FadeAndLoadLevel( string level, Texture2D fadeTexture, float fadeLength )
	{
		if ( fadeTexture == null )
			FadeAndLoadLevel( level, Color.black, fadeLength );
		else {
			GameObject fadeObject = new GameObject( "Fade" );
			// GUITexture position is in viewport units, so 0.5,0.5 centres it. Zero scale lets
			// pixelInset alone set its size. The high z draws it in front of other GUI elements.
			fadeObject.transform.position = new Vector3( 0.5f, 0.5f, 1000.0f );
			fadeObject.transform.localScale = new Vector3( 0.0f, 0.0f, 1.0f );
			fadeObject.AddComponent< LevelLoadFade >();
			GUITexture fadeTextureGUI = fadeObject.AddComponent< GUITexture >();
			fadeTextureGUI.texture = fadeTexture;
			fadeTextureGUI.pixelInset = new Rect( fadeTextureGUI.pixelInset.x, fadeTextureGUI.pixelInset.y,
			                                      fadeTexture.width, fadeTexture.height );
			// Example: a 2048x1024 texture (ratio 2) on a 1280x800 screen (ratio 1.6). Since 2 >
			// 1.6, the height fills 800 px and the width becomes 1600, overflowing both sides
			// evenly through the negative half offsets. A narrower texture fills the width
			// instead.
			var textureRatio = fadeTextureGUI.pixelInset.width / fadeTextureGUI.pixelInset.height;
			var screenRatio = ( float )Screen.width / Screen.height;
			fadeTextureGUI.pixelInset = textureRatio <= screenRatio
			                            ? new Rect( -Screen.width * 0.5f, -( Screen.width / textureRatio ) * 0.5f, Screen.width,
			                                        Screen.width / textureRatio )
			                            : new Rect( -Screen.height * textureRatio * 0.5f, -Screen.height * 0.5f,
			                                        Screen.height * textureRatio, Screen.height );
			loadFadeLevel = level;
			loadFadeLength = fadeLength;
			// The caller owns this texture, so DoFade must not destroy it.
			loadFadeTexture = false;
			fadeObject.GetComponent<LevelLoadFade>().SendMessage( "DoFade" );
		}
	}

	public static void FadeAndLoadLevel( string level, Color color, float fadeLength )
	{
		// A 1x1 texture of the colour. The fade object keeps scale 1, so the GUITexture stretches
		// it across the viewport.
		Texture2D texture = new Texture2D( 1, 1 );
		texture.SetPixel( 0, 0, color );
		texture.Apply();
		GameObject fadeObject = new GameObject( "Fade" );
		fadeObject.AddComponent< LevelLoadFade >();
		fadeObject.AddComponent< GUITexture >();
		fadeObject.transform.position = new Vector3( 0.5f, 0.5f, 1000.0f );
		fadeObject.GetComponent< GUITexture >().texture = texture;
		loadFadeLevel = level;
		loadFadeLength = fadeLength;
		// Marks the generated texture for destruction at the end of DoFade.
		loadFadeTexture = true;
		DontDestroyOnLoad( texture ); //because it's destroyed after fade
		// Sending DoFade by message starts the IEnumerator as a coroutine on the new component.
		fadeObject.GetComponent< LevelLoadFade >().SendMessage( "DoFade" );
	}

	public virtual IEnumerator DoFade()
	{
		// Kept alive across the scene load so the coroutine can fade back in the new scene.
		DontDestroyOnLoad( gameObject );
		gameStatus = (GameStatus)FindObjectOfType( typeof(GameStatus) );
		levelStatus = (LevelStatus)FindObjectOfType( typeof(LevelStatus) );
		progressBarGUI = gameStatus != null ? gameStatus.mainMenu.progressBarGUI : levelStatus.intro.progressBarGUI;
		originalPixelRect = gameStatus != null ? gameStatus.mainMenu.originalPixelRect : levelStatus.intro.originalPixelRect;
		guiMult = gameStatus != null ? GameStatus.guiMult : levelStatus.intro.guiMult;
		guiSkin = gameStatus != null ? gameStatus.mainMenu.guiSkin : levelStatus.intro.introGuiSkin;
		guiColor = gameStatus != null ? gameStatus.mainMenu.guiColor : levelStatus.intro.introGuiColor;
		loadingTextGuiStyle = gameStatus != null ? gameStatus.mainMenu.loadingTextGuiStyle : levelStatus.intro.loadingTextGuiStyle;
		GameStatus.fade = true;
		// Holds the index of loadFadeLevel in gameStatus.levels, with the last match winning. It
		// stays -1 when the level is unlisted or there is no GameStatus. It gates the advert, the
		// tips and the additive load.
		int additionalLevel = -1;
		if ( gameStatus != null ) {
			for ( int i = 0; i < gameStatus.levels.Length; i++ ) {
				if ( gameStatus.levels[ i ].level == loadFadeLevel )
					additionalLevel = i;
			}
		}

		int currQuestIndex;

		// Start fully transparent before fading in.
		Color f1 = GetComponent< GUITexture >().color;
		f1.a = 0;
		GetComponent< GUITexture >().color = f1;

		yield return StartCoroutine( FadeInOut( true ) );

		// An advert is offered only for listed levels. The loop below holds here until isAdShown
		// is cleared elsewhere.
		if ( additionalLevel >= 0 && Vungle.isAdvertAvailable() ) {
			GameStatus.isAdShown = true;
			Vungle.playAdWithOptions();
		}
		while ( GameStatus.isAdShown )
			yield return null;

		// Spawns the tip text, scales its offset and font by guiMult, and picks one tip not yet
		// shown.
		if ( additionalLevel >= 0 && gameStatus != null && gameStatus.mainMenu.tipsPrefab != null ) {
			//tips
			gameStatus.mainMenu.tips = ( GameObject )Instantiate( gameStatus.mainMenu.tipsPrefab,
			                                                      new Vector3( 0.5f, 0.25f, 2000.0f ),
			                                                      Quaternion.identity );
			gameStatus.mainMenu.tipsGUI = gameStatus.mainMenu.tips.GetComponent< GUIText >();
			var tipsOffsetX = gameStatus.mainMenu.tipsGUI.pixelOffset.x * guiMult;
			gameStatus.mainMenu.tipsGUI.pixelOffset = new Vector2( tipsOffsetX, gameStatus.mainMenu.tipsGUI.pixelOffset.y );
			var tipsOffsetY = gameStatus.mainMenu.tipsGUI.pixelOffset.y * guiMult;
			gameStatus.mainMenu.tipsGUI.pixelOffset = new Vector2( gameStatus.mainMenu.tipsGUI.pixelOffset.x, tipsOffsetY );
			// A font size of zero or less falls back to defaultFontSize. For example, 20 with
			// guiMult 1.5 rounds to 30.
			var fontSize = ( gameStatus.mainMenu.tipsGUI.fontSize <= 0
			                 ? gameStatus.mainMenu.defaultFontSize
			                 : gameStatus.mainMenu.tipsGUI.fontSize ) * guiMult;
			gameStatus.mainMenu.tipsGUI.fontSize = Mathf.RoundToInt( fontSize );
			DontDestroyOnLoad( gameStatus.mainMenu.tips );
			// When the pool is empty, usedTips becomes the new pool and is cleared, so tips cycle
			// without repeats until all are shown.
			if ( gameStatus.mainMenu.loadingTips.Length == 0 ) {
				gameStatus.mainMenu.loadingTips = new string[gameStatus.mainMenu.usedTips.Count];
				for ( int index = 0, loadingTipsLength = gameStatus.mainMenu.loadingTips.Length; index < loadingTipsLength; index++ ) {
					gameStatus.mainMenu.loadingTips[ index ] = gameStatus.mainMenu.usedTips[ index ];
				}
				gameStatus.mainMenu.usedTips.Clear();
			}
			List< string > tips = new List< string >();
			for ( int index = 0, loadingTipsLength = gameStatus.mainMenu.loadingTips.Length; index < loadingTipsLength; index++ ) {
				tips.Add( gameStatus.mainMenu.loadingTips[ index ] );
			}
			// Picks a random tip, moves it from the pool to usedTips, and writes back the pool one
			// shorter, e.g. 5 becomes 4.
			int tipIndex = UnityEngine.Random.Range( 0, tips.Count );
			gameStatus.mainMenu.tipsGUI.text = tips[ tipIndex ];
			gameStatus.mainMenu.usedTips.Add( tips[ tipIndex ] );
			tips.RemoveAt( tipIndex );
			gameStatus.mainMenu.loadingTips = new string[tips.Count];
			for ( int index = 0, loadingTipsLength = gameStatus.mainMenu.loadingTips.Length; index < loadingTipsLength; index++ ) {
				gameStatus.mainMenu.loadingTips[ index ] = tips[ index ];
			}
		}

		if ( !Application.HasProLicense() ) { //no async loading in free version
			percents = 0;
			// Setting percents to 0 lets OnGUI draw the plain label around this blocking load.
			Application.LoadLevel( loadFadeLevel );
		} else {
			// With an additive level to follow, the label reads e.g. "Loading level 40%".
			loadText = ( additionalLevel >= 0 && gameStatus.levels[ additionalLevel ].additionalLevel != string.Empty )
			           ? " level "
			           : " ";
			AsyncOperation async = Application.LoadLevelAsync( loadFadeLevel );
			while ( !async.isDone ) {
				percents = Mathf.RoundToInt( async.progress * 100f );
				if ( progressBarGUI != null ) {
					progressBarGUI.enabled = true;
					// Grows the bar's right edge from xMin. For example, xMin 100, width 400 and
					// progress 0.5 give xMax 300.
					var asyncProgress = originalPixelRect.xMin + async.progress * originalPixelRect.width;
					Rect pixelInset = progressBarGUI.pixelInset;
					pixelInset.xMax = asyncProgress;
					progressBarGUI.pixelInset = pixelInset;
				}
				yield return null;
			}
			if ( progressBarGUI != null )
				progressBarGUI.enabled = false;
		}
		// Hides the label before any additive load.
		percents = -1;
		if ( additionalLevel >= 0 && gameStatus.levels[ additionalLevel ].additionalLevel != string.Empty ) {
			// With no current quest (-1) and runFirstQuestOnStart set, quest 0 is used; otherwise
			// the stored index stands.
			currQuestIndex = GameStatus.currQuestIndex == -1 && gameStatus.levels[ additionalLevel ].runFirstQuestOnStart
			                 ? 0
			                 : GameStatus.currQuestIndex;
			// No stored level is looked up in arcade mode. Resuming checks resumeAddLevel;
			// otherwise the per-quest key is checked, e.g. "2-3AddLevel", but never for quest 0.
			bool hasStoredAddLevel = false;
			if ( !gameStatus.arcadeMode ) {
				if ( gameStatus.resumeGame && gameStatus.resume )
					hasStoredAddLevel = PlayerPrefs.HasKey( "resumeAddLevel" );
				else
					hasStoredAddLevel = currQuestIndex != 0 &&
					                    PlayerPrefs.HasKey( additionalLevel + "-" + currQuestIndex + "AddLevel" );
			}
			if ( hasStoredAddLevel ) {
				// When resuming, the resumed quest's own additional level is used if it has one
				// and its saved state is 1; otherwise resumeAddLevel is used. Outside resume, a
				// non-endless game uses the quest's own level or, if that is empty, the per-quest
				// saved key. Endless mode uses endlessAddLevel.
				GameStatus.addLevel = gameStatus.resumeGame && gameStatus.resume
				                      ? !( gameStatus.levels[ PlayerPrefs.GetInt( "resumeLevelIndex" ) ]
						.quests[ PlayerPrefs.GetInt( "resumeQuestIndex" ) ]
						.additionalLevel != string.Empty &&
				           PlayerPrefs.GetInt( "resumeQuestState" ) == 1 )
					                  ? PlayerPrefs.GetString( "resumeAddLevel", string.Empty )
					                  : gameStatus.levels[ PlayerPrefs.GetInt( "resumeLevelIndex" ) ]
						                  .quests[ PlayerPrefs.GetInt( "resumeQuestIndex" ) ]
						                  .additionalLevel
				                      : !gameStatus.endless
					                        ? gameStatus.levels[ additionalLevel ]
						                          .quests[ currQuestIndex ]
						                          .additionalLevel != string.Empty
						                          ? gameStatus.levels[ additionalLevel ]
							                          .quests[ currQuestIndex ]
							                          .additionalLevel
						                          : PlayerPrefs.GetString(
						                          additionalLevel + "-" + currQuestIndex + "AddLevel", string.Empty )
					                        : PlayerPrefs.GetString( "endlessAddLevel", string.Empty );
				// currAddLevel is empty when the resumed quest's own level was chosen, and
				// resumeAddLevel for any other resume. Otherwise it is the per-quest saved key for
				// a non-endless quest that has its own level, and empty in every other case.
				GameStatus.currAddLevel = gameStatus.resumeGame && gameStatus.resume
				                          ? !( gameStatus.levels[ PlayerPrefs.GetInt( "resumeLevelIndex" ) ]
						.quests[ PlayerPrefs.GetInt( "resumeQuestIndex" ) ]
						.additionalLevel != string.Empty &&
				               PlayerPrefs.GetInt( "resumeQuestState" ) == 1 )
					                      ? string.Empty
					                      : PlayerPrefs.GetString( "resumeAddLevel", string.Empty )
				                          : !gameStatus.endless
					                            ? gameStatus.levels[ additionalLevel ]
						                              .quests[ currQuestIndex ]
						                              .additionalLevel != string.Empty
						                              ? PlayerPrefs.GetString(
						                              additionalLevel + "-" + currQuestIndex + "AddLevel",
						                              string.Empty )
						                              : string.Empty
					                            : string.Empty;
			} else
				GameStatus.addLevel = gameStatus.levels[ additionalLevel ].additionalLevel;
			// Waits for GameStatus to finish the additive load before fading back.
			yield return StartCoroutine( gameStatus.LoadLevelAdditive( GameStatus.addLevel ) );
		}
		// The tip object survived the load through DontDestroyOnLoad, so it must be removed here.
		if ( gameStatus != null && gameStatus.mainMenu.tips != null )
			Destroy( gameStatus.mainMenu.tips );
		yield return StartCoroutine( FadeInOut( false ) );
		// The global fade flag is cleared only after the fade back has run.
		GameStatus.fade = false;
		// Destroy takes effect at the end of the frame, so the texture can still be read on the
		// next line.
		Destroy( gameObject );
		if ( loadFadeTexture )
			Destroy( GetComponent< GUITexture >().texture );
	}

	/// <summary>
	/// Animates the GUITexture alpha over loadFadeLength, from 0 to 1 when fade is true and from 1
	/// to 0 otherwise. During an advert or while time is paused it jumps straight to the end value.
	/// For example, at 0.25 s of a 1 s fade the alpha is 0.25 fading in and 0.75 fading out.
	/// </summary>
	public virtual IEnumerator FadeInOut( bool fade )
	{
		// The timer is a field, reset on each call.
		time = 0;
		while ( time < loadFadeLength ) {
			if ( GameStatus.isAdShown || Time.timeScale == 0 ) {
				Color f2 = GetComponent< GUITexture >().color;
				f2.a = !fade ? 0 : 1;
				GetComponent< GUITexture >().color = f2;
				yield break;
			}
			time += Time.deltaTime;
			var t = !fade
			        ? Mathf.InverseLerp( loadFadeLength, 0, time )
			        : Mathf.InverseLerp( 0, loadFadeLength, time );
			Color f = GetComponent< GUITexture >().color;
			f.a = t;
			GetComponent< GUITexture >().color = f;
			yield return null;
		}
		// Sets the exact end value, since the last step can overshoot and the loop is skipped when
		// loadFadeLength is 0 or less.
		Color f1 = GetComponent< GUITexture >().color;
		f1.a = !fade ? 0 : 1;
		GetComponent< GUITexture >().color = f1;
	}

	public virtual void OnGUI()
	{
		if ( percents >= 0 ) {
			GUI.skin = guiSkin;
			GUI.color = guiColor;
			// Scaling by guiMult means the label rect is given in unscaled units, covering the
			// full width and bottom tenth of the screen.
			GUI.matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.identity, new Vector3( guiMult, guiMult, 1f ) );
			GUI.Label( new Rect( 0, ( Screen.height / guiMult ) * 0.9f, Screen.width / guiMult,
			                     ( Screen.height / guiMult ) * 0.1f ),
			           !Application.HasProLicense() ? "Loading..." : "Loading" + loadText + percents + "%",
			           loadingTextGuiStyle );
		}
	}

	public virtual void Main()
	{
	}
}
