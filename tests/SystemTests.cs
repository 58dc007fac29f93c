/*
 * Drives the game and reads the log, where ads, Android, Play Games and sounds appear as tagged
 * lines, along with the prefs, the game clock and the singletons. Count counts literal occurrences
 * in a text, and Shadows tells whether any die still shows its shadow. The reported scores are
 * static and outlive a driver, so the tests that read them clear them before launching.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// Pause, dark mode and background, share, leaderboard, ads, frame rate, reload, editor keys.
public class SystemTests
{
	static int Count(string text, string part)
	{
		// Regex.Escape makes the brackets in tags such as "[ads]" match literally.
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	static bool Shadows()
	{
		return Spawner.Instance.Dice.Any(d => d.shadow.gameObject.activeSelf);
	}

	[Fact]
	public void PauseSlowsTimeToAStopResumeBringsItBackAndQuitEndsTheGame()
	{
		using var game = new Driver(gamesPlayed: 3);
		game.Run("click Play");
		// Clicked directly so the 0.4 s is measured from the press: the time scale is easing down
		// and has not yet stopped.
		game.Click("Pause");
		game.Player.Wait(0.4f);
		Assert.InRange(Time.timeScale, 0.1f, 0.9f);
		string view = game.Run("wait 1");
		// A second later time has stopped, and a flick changes neither the game clock nor the die.
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("buttons: Resume, Quit", view);
		Assert.Contains("Paused: Paused", view);
		float time = Time.time;
		Vector2 start = Dice.Player.Position;
		game.Run("flick 1 1");
		Assert.Equal(time, Time.time);
		Assert.Equal(start, Dice.Player.Position);
		// Resume restores full speed at once, and the same flick now rolls the die one cell right.
		view = game.Run("click Resume", "flick 1 1");
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain("Paused", view);
		Assert.Equal(start + Vector2.right, Dice.Player.Position);
		// Quitting from pause also restores the time scale and counts game four.
		view = game.Run("click Pause", "click Quit");
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains("Header: Game Over", view);
		Assert.DoesNotContain("Paused", view);
		Assert.Equal(4, PlayerPrefs.GetInt("GamesPlayed"));
	}

	[Fact]
	public void DarkModeSwitchesAtOnceAndIsRememberedOffTheBackgroundMovesEvery45Seconds()
	{
		using var game = new Driver(gamesPlayed: 3);
		// The first colour still shows at 43 s and is gone by 47 s, one change at 45 s.
		Assert.Contains("background: #8ED1FC", game.Run("wait 43"));
		string view = game.Run("wait 4");
		Assert.DoesNotContain("background: #8ED1FC", view);
		Assert.DoesNotContain("background: #1B1B2F", view);
		Assert.Contains("Moon Icon", view);
		game.Click("Dark Mode");
		// The switch to dark shows 0.15 s after a direct click, with the gradient's bottom colour
		// turned black.
		game.Player.Wait(0.15f);
		view = game.Player.View();
		Assert.Contains("background: #1B1B2F", view);
		Assert.Equal(new Color(0, 0, 0, 1), Background.Instance.gradientPlane.sharedMaterial.GetColor("_BottomColor"));
		Assert.Contains("Sun Icon", view);
		Assert.DoesNotContain("Moon Icon", view);
		// Dark mode survives a relaunch and keeps its colour through 100 s, so the cycle does not
		// run.
		game.Launch();
		view = game.Run("wait 100");
		Assert.Contains("background: #1B1B2F", view);
		Assert.Contains("Sun Icon", view);
	}

	[Fact]
	public void TurningDarkModeOffGoesBackToTheThemesAndTheirCycle()
	{
		using var game = new Driver(gamesPlayed: 3);
		string[] themes = { "#8ED1FC", "#FFB199", "#A8E6CF" };
		// Two clicks turn dark mode on and off again, and the saved flag ends false.
		string view = game.Run("click Dark Mode", "click Dark Mode");
		Assert.Contains("Moon Icon", view);
		Assert.False(PlayerPrefsX.GetBool("DarkMode"));
		string first = view.Substring(view.IndexOf("background: ") + 12, 7);
		Assert.Contains(first, themes);
		// Samples every 4 s for 100 s, long enough for the 45 s cycle to reach another theme
		// colour.
		var seen = Enumerable.Range(0, 25).Select(i => game.Run("wait 4")).Select(v => v.Substring(v.IndexOf("background: ") + 12, 7)).ToList();
		Assert.Contains(seen, c => c != first && themes.Contains(c));
	}

	[Fact]
	public void ShareStartsAnAndroidIntentWithTheScoreAndTheCopiedImage()
	{
		using var game = new Driver(gamesPlayed: 3);
		// Share copies the image from streaming assets into the data folder and starts a send
		// intent with it; the score is 0 after quitting at once.
		game.Run("click Play", "click Pause", "click Quit", "click Share");
		string copy = Path.Combine(game.DataPath, "Share.png");
		Assert.Equal(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "Share.png")), File.ReadAllBytes(copy));
		Assert.Contains("File exists: True", game.Log.ToString());
		Assert.Contains("[android] share chooser", game.Log.ToString());
		var intent = AndroidJavaObject.LastStartedActivity;
		Assert.Equal("android.intent.action.SEND", intent["action"]);
		Assert.Equal("image/png", intent["type"]);
		Assert.Equal("Oh my, I got 0 in #DiceHarder... I bet you can't beat my score!", intent["text"]);
		Assert.Equal("file://" + copy, intent["stream"]);
	}

	[Fact]
	public void LeaderboardShowsEachReportedScoreBestFirst()
	{
		// Emptied before launch because the reported scores outlive each driver.
		PlayGamesPlatform.ReportedScores.Clear();
		using var game = new Driver(gamesPlayed: 3);
		Assert.Contains("[play games] signed in", game.Log.ToString());
		game.Run("click Play", "click Pause", "click Quit");
		Assert.Contains("[leaderboard] leaderboard_high_scores: reported 0", game.Log.ToString());
		// Seed 21 gives a start where one roll right and a tap clear for 4 points.
		game.Launch(seed: 21);
		game.Run("click Play", "key right", "key space", "wait 1");
		Assert.Equal(4, ScoreManager.Instance.score);
		game.Run("click Pause", "click Quit", "click Restart", "wait 2", "click Leaderboard");
		Assert.Contains("reported 4", game.Log.ToString());
		// The leaderboard lists both reported scores, best first.
		Assert.EndsWith("[leaderboard] leaderboard_high_scores: 4, 0", game.Log.ToString().Trim());
	}

	[Fact]
	public void AdsStartAfterOneGameAndTheInterstitialComesOnGameFour()
	{
		// With three games played, the banner and interstitial load at launch, and the
		// interstitial shows when game four ends.
		using var game = new Driver(gamesPlayed: 3);
		Assert.Contains("[ads] banner loaded", game.Log.ToString());
		Assert.Contains("[ads] banner shown (bottom)", game.Log.ToString());
		Assert.Contains("[ads] interstitial loaded", game.Log.ToString());
		game.Run("click Play", "click Pause", "click Quit");
		Assert.Equal(1, Count(game.Log.ToString(), "[ads] interstitial shown"));
		// Game five shows none.
		game.Run("click Restart", "wait 2", "click Play", "click Pause", "click Quit");
		Assert.Equal(5, PlayerPrefs.GetInt("GamesPlayed"));
		Assert.Equal(1, Count(game.Log.ToString(), "[ads] interstitial shown"));
		// A shown interstitial is replaced by a fresh one, so game nine shows another.
		PlayerPrefs.SetInt("GamesPlayed", 8);
		// The count is read from the prefs when the game ends, so storing 8 makes this game nine.
		game.Run("click Restart", "wait 2", "click Play", "click Pause", "click Quit");
		Assert.Equal(2, Count(game.Log.ToString(), "[ads] interstitial shown"));
	}

	[Fact]
	public void BeforeTheFirstGameNoBannerOrInterstitialStarts()
	{
		using var game = new Driver(gamesPlayed: 0);
		game.Run("wait 1");
		Assert.DoesNotContain("[ads] banner", game.Log.ToString());
		Assert.DoesNotContain("[ads] interstitial", game.Log.ToString());
		// With no game played, the ads manager is not even initialized.
		Assert.False(game.Find<AdsManager>().initialized);
	}

	[Fact]
	public void FpsTextShowsTheRateAndTenSlowSamplesTurnTheShadowsOff()
	{
		using var game = new Driver(gamesPlayed: 3);
		// With no frame time set, the player runs at 60 fps.
		Assert.Contains("FPS: 60 fps", game.Player.View());
		// A 0.1 s frame time gives 10 fps. Shadows are still on after one second and off after
		// seven, which also sets the increased-performance flag.
		game.Player.FrameSeconds = 0.1f;
		game.Player.Wait(1f);
		Assert.Contains("FPS: 10 fps", game.Player.View());
		Assert.True(Shadows());
		game.Player.Wait(6f);
		Assert.False(Shadows());
		Assert.True(GameManager.Instance.increasedPerformance);
		game.Player.FrameSeconds = null;
		// Dice spawned after the switch come without shadows, even back at full rate.
		game.Run("click Play", "key space", "wait 2");
		Assert.True(Spawner.Instance.Dice.Count >= 3);
		Assert.False(Shadows());
	}

	[Fact]
	public void SamplesAtTwentyFpsAreNotSlow()
	{
		using var game = new Driver(gamesPlayed: 3);
		// At 0.05 s per frame, 20 fps held for eight seconds is not counted slow, so the shadows
		// stay.
		game.Player.FrameSeconds = 0.05f;
		game.Player.Wait(8f);
		Assert.Contains("FPS: 20 fps", game.Player.View());
		Assert.True(Shadows());
		Assert.False(GameManager.Instance.increasedPerformance);
	}

	[Fact]
	public void ReloadLoadsTheLoaderThenTheMainSceneKeepingWhatIsSaved()
	{
		using var game = new Driver(gamesPlayed: 12);
		// Gems, best score and dark mode are stored before the reload to check that they survive
		// it.
		PlayerPrefs.SetInt("Gems", 30);
		PlayerPrefs.SetInt("BestScore", 40);
		game.Run("click Dark Mode");
		GameManager before = GameManager.Instance;
		game.Click("Reload");
		bool loader = false;
		// Waits up to sixty frames, until the loader scene 0 has been seen and then the main scene
		// 1 is back.
		for (int i = 0; i < 60 && !(loader && Engine.ActiveSceneIndex == 1); i++)
		{
			loader |= Engine.ActiveSceneIndex == 0;
			game.Player.Wait(1 / 60f);
		}
		Assert.True(loader);
		Assert.Equal(1, Engine.ActiveSceneIndex);
		string view = game.Run("wait 2");
		// A new game manager shows that the scene was built again.
		Assert.NotSame(before, GameManager.Instance);
		Assert.Contains("buttons: Play, Shop, Leaderboard, Dark Mode, Reload", view);
		Assert.Contains("Stats: Games Played: 12", view);
		Assert.Contains("Gems: 30", view);
		Assert.Contains("Sun Icon", view);
		Assert.Equal(40, ScoreManager.Instance.bestScore);
	}

	[Fact]
	public void EditorKeysPauseEndTheGameFillTheBoardAndStartTheTutorial()
	{
		// In editor mode, w toggles pause, q ends the game, e fills the board and t starts the
		// tutorial.
		using var game = new Driver(gamesPlayed: 3, editor: true);
		Assert.Contains("buttons: Resume, Quit", game.Run("click Play", "key w"));
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("buttons: Pause", game.Run("key w"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains("Header: Game Over", game.Run("key q"));
		Assert.Equal(4, PlayerPrefs.GetInt("GamesPlayed"));
		string view = game.Run("click Restart", "wait 2", "click Play", "key e", "wait 1");
		Assert.True(Spawner.Instance.IsFull);
		// No empty cell is left after e.
		Assert.DoesNotContain(" . ", view.Substring(view.IndexOf("board:")));
		Assert.Contains("Header: Game Over", view);
		Assert.Equal(5, PlayerPrefs.GetInt("GamesPlayed"));
		// On the title, t starts the tutorial.
		view = game.Run("click Restart", "wait 2", "key t", "wait 3");
		Assert.True(TutorialManager.Instance.isActive);
		Assert.Contains("Tutorial: Swipe to move", view);
	}

	[Fact]
	public void OutsideTheEditorTheKeysDoNothing()
	{
		using var game = new Driver(gamesPlayed: 3);
		// The same keys in a normal build leave the game running unchanged.
		string view = game.Run("click Play", "key q", "key e", "key t", "key w");
		Assert.Contains("buttons: Pause", view);
		Assert.False(GameManager.Instance.isGameOver);
		Assert.False(GameManager.Instance.paused);
		Assert.False(TutorialManager.Instance.isActive);
		Assert.False(Spawner.Instance.IsFull);
	}

	[Fact]
	public void TheEditorLeavesOutPlayGamesSharingAndRewardedAds()
	{
		PlayGamesPlatform.ReportedScores.Clear();
		using var game = new Driver(gamesPlayed: 2, editor: true);
		// In the editor, Earn Gems pays its 20 gems without a rewarded video, while Share and the
		// leaderboard log nothing and copy no image.
		string view = game.Run("click Play", "key q", "click Share", "click Earn Gems", "wait 1");
		Assert.Contains("Gems: 20", view);
		Assert.Equal(20, PlayerPrefs.GetInt("Gems"));
		game.Run("click Restart", "wait 2", "click Leaderboard");
		string log = game.Log.ToString();
		Assert.DoesNotContain("[play games]", log);
		Assert.DoesNotContain("[leaderboard]", log);
		Assert.DoesNotContain("[android]", log);
		Assert.DoesNotContain("rewarded video shown", log);
		Assert.False(File.Exists(Path.Combine(game.DataPath, "Share.png")));
	}
}
