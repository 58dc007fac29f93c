/*
 * Plays whole turns through the driver's text commands, then checks the rendered view, the
 * singletons' state and the saved prefs. Cell and Board read the board section of a view. Group
 * and NoPickups change the spawner directly after "click Play", and the tests then wait a second
 * so the new pieces settle before the die is placed. The driver's fixed seed is what lets the
 * tests expect exact faces and cells.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
	// One board cell of a view: "(n)" the player's die, "n" a die, "g" a gem, "*" a star, "." empty.
	static string Cell(string view, int x, int y)
	{
		// Row 0 after the label is the header, so y = 2 is row 1 and y = -2 is row 5; padding
		// keeps short rows long enough to cut. Example: x = -1, y = 0 reads row 3, characters 3 to
		// 5.
		string row = view.Substring(view.IndexOf("board:")).Split('\n')[3 - y].PadRight(15);
		// Each cell is three characters wide, from x = -2 at column 0 to x = 2 at column 12;
		// trimming leaves "(6)", "4", "g" or ".".
		return row.Substring((x + 2) * 3, 3).Trim();
	}

	static string Board(string view)
	{
		// Starts at the first line break after the label, so the header line's text is never
		// counted as a bracket, dot or digit.
		return view.Substring(view.IndexOf('\n', view.IndexOf("board:")));
	}

	// Drops count dice showing value on free cells joined to from, nearest first, through the game's spawner.
	static void Group(Vector2 from, int value, int count)
	{
		// Breadth-first from the start cell, which itself is never filled; only newly filled cells
		// are expanded, so the dice stay joined. If the free region runs out, fewer than count
		// dice are placed.
		var open = new List<Vector2> { from };
		for (int i = 0; i < open.Count && count > 0; i++)
		{
			foreach (Vector2 p in Spawner.Instance.NeighborPositionsAt(open[i]))
			{
				if (count > 0 && !open.Contains(p) && Spawner.Instance.ItemAt(p) == null)
				{
					Spawner.Instance.SpawnDice(p, value, false, 0f);
					open.Add(p);
					count--;
				}
			}
		}
	}

	static void NoPickups()
	{
		// With both chances at zero, no new gem or star can appear and upset a set-up board or
		// score.
		Spawner.Instance.gemSpawnChance = 0;
		Spawner.Instance.starSpawnChance = 0;
	}

	[Fact]
	public void TutorialTeachesMovingAndPlacingThenStartsARealGame()
	{
		using var game = new Driver();
		string view = game.Run("wait 1.5");
		Assert.Contains("Tutorial: Swipe to move", view);
		Assert.Equal("(6)", Cell(view, -1, 0));
		// The first view line lists the buttons, and the tutorial shows no Pause.
		Assert.DoesNotContain("Pause", view.Split('\n')[0]);
		// Only a roll to the right is accepted in this step: left, up and a tap all leave the die
		// at (-1, 0).
		view = game.Run("key left", "key up", "key space");
		Assert.Equal("(6)", Cell(view, -1, 0));
		view = game.Run("key right");
		Assert.Contains("Tutorial: Tap to place", view);
		Assert.Equal("(3)", Cell(view, 0, 0));
		// Placing the 3 at the centre scores 9 and clears the piece that stood at (1, 0).
		view = game.Run("key space");
		Assert.Contains("Tutorial: Nice!", view);
		Assert.Contains("+9", view);
		Assert.Equal(".", Cell(view, 1, 0));
		view = game.Run("wait 2");
		Assert.Contains("Tutorial: Once more", view);
		Assert.Equal("(4)", Cell(view, 0, -1));
		// Down is refused in this lesson, so only the up roll counts and brings the die from (0,
		// -1) to the centre showing 5.
		view = game.Run("key down", "key up");
		Assert.Contains("Tutorial: Tap to place", view);
		Assert.Equal("(5)", Cell(view, 0, 0));
		view = game.Run("key space");
		Assert.Contains("Combo: Combo x2", view);
		Assert.Contains("+100", view);
		// The Awesome step comes within 2.5 s, Good luck 1.25 s later, and the real game takes
		// over within 2 s more.
		view = game.Run("wait 2.5");
		Assert.Contains("Tutorial: Awesome!", view);
		view = game.Run("wait 1.25");
		Assert.Contains("Tutorial: Good luck!", view);
		view = game.Run("wait 2");
		Assert.False(TutorialManager.Instance.isActive);
		Assert.Contains("buttons: Pause", view);
		// The real game starts at score 0 with a single die at the centre, and the tutorial counts
		// as no game played.
		Assert.Contains("Score: 0", view);
		Assert.Matches(@"^\(\d\)$", Cell(view, 0, 0));
		Assert.Equal(1, Spawner.Instance.Dice.Count);
		Assert.True(GameManager.Instance.movesIndicator.gameObject.activeInHierarchy);
		Assert.Equal(0, PlayerPrefs.GetInt("GamesPlayed"));
	}

	[Fact]
	public void PlayRollsTheDiePicksUpAGemAndDropsTheNextDieAfterPlacing()
	{
		// One game played skips the tutorial. With seed 1 the die starts at (0, 0) showing 5 with
		// five moves, beside a gem at (-1, -1).
		using var game = new Driver(gamesPlayed: 1);
		string view = game.Run("click Play");
		Assert.Equal("(5)", Cell(view, 0, 0));
		Assert.Equal("g", Cell(view, -1, -1));
		Assert.Contains("Move(Clone): • (x5)", view);
		// A diagonal flick moves one cell along one axis: this one goes left, the next one down.
		view = game.Run("flick -1 -1");
		Assert.Equal("(4)", Cell(view, -1, 0));
		Assert.Contains("Move(Clone): • (x4)", view);
		view = game.Run("flick 1 -1");
		Assert.Equal("(1)", Cell(view, -1, -1));
		// Moving onto the gem collects it and saves the new count at once.
		Assert.Contains("Gems: 1", view);
		Assert.Equal(1, PlayerPrefs.GetInt("Gems"));
		view = game.Run("flick 1 1", "flick -1 1");
		Assert.Equal("(4)", Cell(view, 0, 0));
		// After four of the five moves, the indicator shows a bare dot with no count.
		Assert.Contains("Move(Clone): •\n", view);
		// A tap leaves a plain 4 and brings in one new player die, whose move count equals its
		// face.
		view = game.Run("tap", "wait 1");
		Assert.Equal("4", Cell(view, 0, 0));
		Assert.Equal(1, Board(view).Count(c => c == '('));
		Assert.Contains("Move(Clone): • (x" + Dice.Player.Value + ")", view);
		Vector2 at = Dice.Player.Position;
		// Holding places the die too, leaving a plain digit where it stood while the new player
		// die appears on another cell.
		view = game.Run("hold", "wait 1");
		Assert.Matches(@"^\d$", Cell(view, (int)at.x, (int)at.y));
		Assert.NotEqual(at, Dice.Player.Position);
	}

	[Fact]
	public void GameOverWhenTheBoardFillsShowsScoreSavesBestAndReports()
	{
		using var game = new Driver(gamesPlayed: 1);
		string view = game.Run("click Play");
		// Each tap places the current die where it stands; the loop stops when a game-over header
		// shows, capped at 100 taps.
		for (int i = 0; i < 100 && !view.Contains("Header:"); i++)
		{
			view = game.Run("key space");
		}
		view = game.Run("wait 1");
		int score = ScoreManager.Instance.score;
		// Over 50 points the plain Game Over header gives way to another. The stats line reads
		// score, best, then 0, and the finished game is counted and reported.
		Assert.Contains("buttons: Restart, Share, Get", view);
		Assert.True(score > 50);
		Assert.DoesNotContain("Header: Game Over", view);
		Assert.Contains("Score Stats: " + score + " " + score + " 0", view);
		Assert.Equal(score, PlayerPrefs.GetInt("BestScore"));
		Assert.Equal(2, PlayerPrefs.GetInt("GamesPlayed"));
		Assert.Contains("reported " + score, game.Log.ToString());
		// A full board: no empty cell and no player die left.
		Assert.DoesNotContain(".", Board(view));
		Assert.DoesNotContain("(", Board(view));
	}

	[Fact]
	public void RestartTurnsThePiecesToSmokeAndGoesBackToTheTitle()
	{
		using var game = new Driver(gamesPlayed: 1);
		// Ends a game early through Pause and Quit, with the board far from full.
		game.Run("click Play", "key left", "key space", "wait 1", "click Pause", "click Quit");
		// Only log lines written after this point are checked below.
		int logged = game.Log.ToString().Length;
		// Clicked directly, so the 0.25 s wait below is all the time that has passed.
		game.Click("Restart");
		game.Player.Wait(0.25f);
		// The game-over backdrop starts fading only after the 0.3 s that Restart asks for.
		Assert.Equal(0.66f, GameManager.Instance.gameOverScreen.GetComponentInChildren<FadeIn>().GetComponent<Graphic>().color.a);
		string view = game.Run("wait 2.75");
		string log = game.Log.ToString().Substring(logged);
		// A board that is not full turns its dice to smoke with the despawn sound; the explosion
		// is left to full boards, as a later test shows.
		Assert.Contains("[sound] Dice Despawn", log);
		Assert.DoesNotContain("Explosion", log);
		Assert.Contains("buttons: Play, Shop", view);
		// Back on the title with one fresh die and the score reset, and the reset carries into the
		// next Play.
		Assert.Matches(@"^\(\d\)$", Cell(view, 0, 0));
		Assert.Equal(1, Board(view).Count(char.IsDigit));
		Assert.Equal(0, ScoreManager.Instance.score);
		Assert.Contains("Score: 0", game.Run("click Play"));
	}

	[Fact]
	public void ADieRollsLikeARealDieWithinTheBoardAndPlacesItselfWhenOutOfMoves()
	{
		using var game = new Driver(gamesPlayed: 1);
		string view = game.Run("click Play");
		// Seed 1 puts the player's 5 at the centre and a plain 5 at (2, -2), which later blocks a
		// move.
		Assert.Equal("(5)", Cell(view, 0, 0));
		Assert.Equal("5", Cell(view, 2, -2));
		// Top 5, north 1, south 6, west 3, east 4: a roll brings the face on the side it leaves up.
		view = game.Run("key right");
		// Rolling east brings the west face, 3, up.
		Assert.Equal("(3)", Cell(view, 1, 0));
		// The second right reaches x = 2 showing the old bottom, 2. The third hits the edge, rolls
		// nothing and costs no move, so three of five remain.
		view = game.Run("key right", "key right");
		Assert.Equal("(2)", Cell(view, 2, 0));
		Assert.Contains("Move(Clone): • (x3)", view);
		// Down brings the north face, 1, up at (2, -1); the second down is blocked by the 5 at (2,
		// -2) and costs nothing.
		view = game.Run("key down", "key down");
		Assert.Equal("(1)", Cell(view, 2, -1));
		Assert.Contains("Move(Clone): • (x2)", view);
		// Rolling west brings the east face, 3, up.
		view = game.Run("key left");
		Assert.Equal("(3)", Cell(view, 1, -1));
		// Up brings the south face, 2, up and uses the fifth and last move, so the die places
		// itself at (1, 0) and a new player die appears elsewhere.
		view = game.Run("key up");
		Assert.Equal("2", Cell(view, 1, 0));
		Assert.NotEqual(new Vector2(1, 0), Dice.Player.Position);
		Assert.Equal(0, ScoreManager.Instance.score);
	}

	[Fact]
	public void AGroupReachingItsFaceClearsForSizeTimesFaceTimesCombo()
	{
		using var game = new Driver(gamesPlayed: 1);
		game.Run("click Play");
		NoPickups();
		var score = ScoreManager.Instance;
		// Six 5s: 6 × 5
		int v = Dice.Player.Value;
		// Group fills v cells beside the player die, so placing it makes a group of v + 1 dice of
		// face v.
		Group(Dice.Player.Position, v, v);
		string view = game.Run("wait 1", "key space");
		// With v = 5 this expects +30.
		Assert.Contains("+" + (v + 1) * v, view);
		Assert.DoesNotContain("Combo", view);
		game.Run("wait 2");
		Assert.Equal((v + 1) * v, score.score);
		// One short of the face: nothing clears and the combo is lost.
		int before = score.score;
		v = Dice.Player.Value;
		Vector2 at = Dice.Player.Position;
		// The v - 2 dice plus the player die make v - 1.
		Group(at, v, v - 2);
		view = game.Run("wait 1", "key space", "wait 2");
		// The placed die stays on its cell as a plain digit.
		Assert.Equal(v.ToString(), Cell(view, (int)at.x, (int)at.y));
		Assert.Equal(before, score.score);
		// Two clears in a row: the second counts double and calls the combo.
		v = Dice.Player.Value;
		// A group of n dice reaches the face exactly, and Max keeps at least two dice in the group
		// for a face of 1.
		int n = Mathf.Max(v, 2);
		Group(Dice.Player.Position, v, n - 1);
		view = game.Run("wait 1", "key space", "wait 2");
		// After the lost combo, this clear counts single again.
		Assert.DoesNotContain("Combo", view);
		Assert.Equal(before += n * v, score.score);
		v = Dice.Player.Value;
		n = Mathf.Max(v, 2);
		Group(Dice.Player.Position, v, n - 1);
		view = game.Run("wait 1", "key space");
		Assert.Contains("Combo: Combo x2", view);
		game.Run("wait 2");
		Assert.Equal(before + n * v * 2, score.score);
		// New Best sounds once in the whole game, though the best rose with each clear.
		Assert.Single(Regex.Matches(game.Log.ToString(), @"\[sound\] New Best"));
	}

	[Fact]
	public void BannersShowOneAtATimeEachForItsWholeTurn()
	{
		using var game = new Driver(gamesPlayed: 1);
		game.Run("click Play");
		CalloutManager callouts = game.Find<CalloutManager>();
		Text combo = callouts.combo.GetComponent<Text>();
		// A banner moved out early by on fire does not move the next one out on its old schedule.
		callouts.EnqueueCombo(5);
		game.Player.Wait(0.6f);
		callouts.EnqueueOnFire();
		callouts.EnqueueCombo(6);
		game.Player.Wait(1.7f);
		Assert.True(combo.gameObject.activeSelf);
		Assert.Equal("Combo x6", combo.text);
		game.Player.Wait(4f);
		// On fire with that banner gone moves nothing, and the new best holds the queue through the
		// second before its banner comes in.
		callouts.EnqueueOnFire();
		callouts.EnqueueNewBest();
		callouts.EnqueueCombo(3);
		game.Player.Wait(1.2f);
		Assert.True(callouts.newBest.gameObject.activeSelf);
		Assert.False(combo.gameObject.activeSelf);
	}

	[Fact]
	public void AStarGivesUnlimitedMovesAndClearsAnyGroupAboveOne()
	{
		using var game = new Driver(gamesPlayed: 1);
		game.Run("click Play");
		NoPickups();
		// The star is spawned, then moved to (1, 0), just right of the die.
		Spawner.Instance.SpawnStar(0f).Position = new Vector2(1, 0);
		string view = game.Run("wait 1");
		Assert.Equal("*", Cell(view, 1, 0));
		// The first right takes the star. Seven moves in all are more than a face of 6 would
		// allow, and the die ends at (2, -1), above the 5 at (2, -2).
		view = game.Run("key right", "key right", "key left", "key right", "key left", "key right", "key down");
		Assert.Matches(@"^\(\d\)$", Cell(view, 2, -1));
		int v = Dice.Player.Value;
		game.Run("key space", "wait 2");
		// The die and the 5 below it leave the board empty: 2 × face, doubled.
		Assert.Equal(2 * v * 2, ScoreManager.Instance.score);
	}

	[Fact]
	public void ADieWithNowhereToGoPlacesItselfAndAFullBoardEndsTheGameThenExplodes()
	{
		using var game = new Driver(gamesPlayed: 1);
		game.Run("click Play");
		NoPickups();
		// Every cell but (1, 0) gets a die, 6s and 2s alternating, so no group can clear.
		for (int x = -2; x <= 2; x++)
		{
			for (int y = -2; y <= 2; y++)
			{
				var p = new Vector2(x, y);
				// The player die's cell fails the Dice check and is skipped.
				if (!(Spawner.Instance.ItemAt(p) is Dice) && p != new Vector2(1, 0))
				{
					// For odd negative sums % gives -1, which also picks 2, so the checkerboard
					// holds across the origin.
					Spawner.Instance.SpawnDice(p, (x + y) % 2 == 0 ? 6 : 2, false, 0f);
				}
			}
		}
		// Placing fills (0, 0). The next die can only come at (1, 0), has nowhere to go and places
		// itself, which fills the board and ends the game.
		string view = game.Run("wait 1", "key space", "wait 2");
		Assert.Matches(@"^\d$", Cell(view, 1, 0));
		Assert.DoesNotContain("(", Board(view));
		Assert.Contains("buttons: Restart", view);
		Assert.Equal(2, PlayerPrefs.GetInt("GamesPlayed"));
		// Restarting from a full board explodes the dice instead of smoking them.
		view = game.Run("click Restart", "wait 2");
		Assert.Contains("[sound] Explosion", game.Log.ToString());
		Assert.Contains("buttons: Play", view);
		Assert.Matches(@"^\(\d\)$", Cell(view, 0, 0));
		Assert.Equal(1, Spawner.Instance.Dice.Count);
	}

	[Fact]
	public void GameOverHeaderFollowsTheScoreAndThePanelTheGamesPlayed()
	{
		// Game three with no score gets the plain Game Over header and the Earn Gems panel.
		using var game = new Driver(gamesPlayed: 2);
		string view = game.Run("click Play", "click Pause", "click Quit");
		Assert.Contains("Header: Game Over", view);
		Assert.Contains("buttons: Restart, Share, Earn Gems", view);
		Assert.Equal(3, PlayerPrefs.GetInt("GamesPlayed"));
		string[] headers = { "Nicely Diced", "Well Diced", "Awesome!|Dicetastic!", "Madness!|Impressive!", "Dice King!|Dice Queen!" };
		int[] scores = { 51, 101, 251, 701, 1001 };
		for (int i = 0; i < scores.Length; i++)
		{
			// Each round relaunches and ends game nine, with the score added while paused so no
			// turn is played.
			PlayerPrefs.SetInt("GamesPlayed", 8);
			game.Launch();
			game.Run("click Play", "click Pause");
			ScoreManager.Instance.IncreaseScore(scores[i]);
			view = game.Run("click Quit");
			// The scores climb, so each one also becomes the best; where two headers are listed,
			// either may show.
			Assert.Matches("Header: (" + headers[i] + ")\n", view);
			Assert.Contains("Score Stats: " + scores[i] + " " + scores[i] + " 0", view);
			Assert.Equal(scores[i], PlayerPrefs.GetInt("BestScore"));
			// Game 9 offers like, follow, rate in turn until all three were taken, then the gift.
			Assert.Contains(i < 3 ? new[] { "Like Us", "Follow Us", "Rate Us" }[i] : "Get", view.Split('\n')[0]);
			// Taking an offer marks it, so the next round offers the next one.
			if (i < 3)
			{
				game.Run("click " + new[] { "Like Us", "Follow Us", "Rate Us" }[i]);
			}
		}
		// A lower score keeps the best and the last header.
		view = game.Run("click Restart", "wait 2", "click Play", "click Pause", "click Quit");
		Assert.Matches("Header: (Dice King!|Dice Queen!)\n", view);
		Assert.Contains("Score Stats: 0 1001 0", view);
	}

	[Fact]
	public void QuittingTheTutorialCountsNoGameAndPlayStartsItAgain()
	{
		// Editor mode enables the w key, which pauses here because the tutorial has no Pause
		// button.
		using var game = new Driver(editor: true);
		Assert.DoesNotContain("Pause", game.Run("wait 1"));
		string view = game.Run("key w", "click Quit");
		Assert.Contains("buttons: Restart", view);
		// Quitting during the tutorial counts no game and restores the time scale that w stopped.
		Assert.Equal(0, PlayerPrefs.GetInt("GamesPlayed"));
		Assert.Equal(1f, Time.timeScale);
		Assert.False(TutorialManager.Instance.isActive);
		// Since still no game is counted, Play starts the tutorial again.
		view = game.Run("click Restart", "wait 2", "click Play", "wait 2.5");
		Assert.True(TutorialManager.Instance.isActive);
		Assert.Contains("Tutorial: Swipe to move", view);
		Assert.Equal("(6)", Cell(view, -1, 0));
	}
}
