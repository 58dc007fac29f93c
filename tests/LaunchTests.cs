/*
 * Checks a cold start after the driver's own launch. The engine is reset and a new player is
 * started on the same data folder, and the loader's bar is sampled each frame until the title
 * scene takes over.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LaunchTests
{
	[Fact]
	public void LoaderFillsItsBarThenTheTitleShowsWithTheFirstDice()
	{
		using var game = new Driver(gamesPlayed: 12);
		Engine.Reset();
		game.Player = new GamePlayer(game.DataPath, 1);
		var fills = new List<float>();
		while (Engine.ActiveSceneIndex == 0)
		{
			fills.Add(game.Find<MainLoader>().progressFill.fillAmount);
			game.Player.Wait(1 / 60f);
		}
		Assert.Equal(1f, fills[fills.Count - 1]);
		game.Player.Wait(2f);
		string view = game.Player.View();
		Assert.Contains("buttons: Play, Shop, Leaderboard, Dark Mode, Reload", view);
		Assert.Contains("Stats: Games Played: 12", view);
		Assert.Contains("Gems: 0", view);
		// A bracketed cell is the player's die; the search for one starts 30 characters into the
		// board section.
		Assert.Contains("(", view.Substring(view.IndexOf("board:") + 30));
		Assert.True(Spawner.Instance.Dice.Count >= 2);
	}
}
