/*
 * Covers the gem economy around the game-over screen: the shop, the free gift, the ad and social
 * offers and the shop badge. Prefs are written directly and the game is relaunched to read them,
 * because each Launch builds a new player on the same data folder. EndGame reaches the game-over
 * panel by quitting a fresh game at once. Sounds and ad calls are counted from the shared log by
 * exact line.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopGiftTests
{
	static Driver Launch(int gamesPlayed, int gems)
	{
		var game = new Driver(gamesPlayed: gamesPlayed);
		// Gems can only be written after the driver points the prefs at its folder, and the second
		// launch is what reads them.
		PlayerPrefs.SetInt("Gems", gems);
		game.Launch();
		return game;
	}

	static string EndGame(Driver game)
	{
		return game.Run("click Play", "click Pause", "click Quit");
	}

	static int Count(Driver game, string line)
	{
		// Whole trimmed lines are compared, so a line is not counted where it only appears inside
		// a longer one.
		return game.Log.ToString().Split('\n').Count(l => l.TrimEnd() == line);
	}

	static bool Badge(Driver game)
	{
		return game.Find<ShopManager>().shopButtonBadge.gameObject.activeSelf;
	}

	[Fact]
	public void ShopBuysAndSelectsThemesAndKeepsThemAndItsScroll()
	{
		// 220 gems afford the 100-gem items, so the badge shows.
		using var game = Launch(1, 220);
		Assert.True(Badge(game));
		string view = game.Run("click Shop");
		Assert.Contains("buttons: Back, Board Product, Board Product, Board Product, Dice Product, Dice Product, Dice Product", view);
		Assert.Contains("Boards Header: Boards 1/3", view);
		Assert.Contains("Dice Header: Dice 1/3", view);
		// Two locked items cost 100 and two cost 250, one of each per kind.
		Assert.Contains("Price: ? 100 (x2)", view);
		Assert.Contains("Price: ? 250 (x2)", view);

		// Buying dice 2 costs 100, selects it at once and rethemes every die on the board.
		view = game.Run("click Dice Product 2");
		Assert.Contains("Gems: 120", view);
		Assert.Contains("Dice Header: Dice 2/3", view);
		Assert.All(Spawner.Instance.Dice, d => Assert.Equal("Red", d.activeTheme.defaultMaterial.name));
		view = game.Run("click Board Product 2");
		Assert.Contains("Gems: 20", view);
		Assert.Contains("Boards Header: Boards 2/3", view);
		Assert.Equal(2, Count(game, "[sound] UI Success"));
		// After both buys, 20 gems cannot reach any 250-gem item, so the badge goes off.
		Assert.False(Badge(game));

		// A purchase that costs too much plays the error sound and changes nothing.
		view = game.Run("click Board Product 3");
		Assert.Equal(1, Count(game, "[sound] UI Error"));
		Assert.Contains("Gems: 20", view);
		Assert.Contains("Boards Header: Boards 2/3", view);
		Assert.Contains("Price: ? 250 (x2)", view);

		// Choosing an owned item is free: the white dice come back, and Red is picked again with
		// gems still at 20.
		game.Run("click Dice Product 1");
		Assert.All(Spawner.Instance.Dice, d => Assert.Equal("White", d.activeTheme.defaultMaterial.name));
		Assert.Contains("Gems: 20", game.Run("click Dice Product 2"));
		// These scroll positions are saved on Back and restored in the next launch's shop.
		game.Find<ShopManager>().boardScrollRect.normalizedPosition = new Vector2(0, 0.25f);
		game.Find<ShopManager>().diceScrollRect.normalizedPosition = new Vector2(0, 0.5f);
		view = game.Run("click Back");
		Assert.Contains("buttons: Play, Shop", view);
		Assert.Contains("board: Light Green, player die: Red", view);

		// The relaunch keeps the chosen board and dice.
		game.Launch();
		Assert.Contains("board: Light Green, player die: Red", game.Player.View());
		game.Run("click Shop");
		Assert.Equal(new Vector2(0, 0.25f), game.Find<ShopManager>().boardScrollRect.normalizedPosition);
		Assert.Equal(new Vector2(0, 0.5f), game.Find<ShopManager>().diceScrollRect.normalizedPosition);
	}

	[Fact]
	public void FreeGiftLiftsTheCupAddsItsPrizeThenCountsDown()
	{
		using var game = new Driver(gamesPlayed: 3);
		Assert.Contains("Get Text: Free gift!", EndGame(game));
		// Seven seconds cover the cup lifting and the prize counting up.
		string view = game.Run("click Get", "wait 7");
		int prize = GameManager.Instance.gems;
		Assert.Contains(prize, new[] { 50, 75, 99 });
		Assert.Contains("Gems Amount: " + prize, view);
		Assert.Contains("buttons: Continue, Extra Gift", view);
		Assert.True(game.Find<GiftManager>().cupPivot.position.y > 5);
		// One gem sound per ten gems, rounded up: 50 gives 5, 75 gives 8 and 99 gives 10.
		Assert.Equal((prize + 9) / 10, Count(game, "[sound] Gem"));

		// The extra gift plays a rewarded ad and pays a second prize of the same kinds, after
		// which only Continue is left.
		view = game.Run("click Extra Gift", "wait 8");
		Assert.Contains("[ads] rewarded video shown and watched to its end (extra-gift-unit)", game.Log.ToString());
		Assert.Contains("buttons: Continue\n", view);
		int extra = GameManager.Instance.gems - prize;
		Assert.Contains(extra, new[] { 50, 75, 99 });
		Assert.Contains("Gems Amount: " + extra, view);

		// The countdown is saved in one language and read back in another.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fa-IR");
		view = game.Run("click Continue");
		Assert.Contains("buttons: Restart, Share\n", view);
		// About five minutes are left, seen a few seconds in as 04:5x.
		Assert.Contains("Countdown: Free gift in 04:5", view);
		Assert.Equal(1, PlayerPrefs.GetInt("GiftsGotten"));

		CultureInfo.CurrentCulture = new CultureInfo("en-US");
		try { game.Launch(); } finally { CultureInfo.CurrentCulture = culture; }
		Assert.Contains("Countdown: Free gift in 04:5", EndGame(game));
		// A countdown that ran out a second ago, written in the invariant format, lets the gift be
		// offered again.
		PlayerPrefs.SetString("GiftCountdown", DateTime.Now.AddSeconds(-1).ToString(CultureInfo.InvariantCulture));
		game.Launch();
		view = EndGame(game);
		Assert.Contains("buttons: Restart, Share, Get", view);
		Assert.DoesNotContain("Countdown", view);
	}

	[Fact]
	public void EarnGemsWatchesAnAdForTwentyGemsThenOffersTheGift()
	{
		using var game = new Driver(gamesPlayed: 2);
		Assert.Contains("buttons: Restart, Share, Earn Gems", EndGame(game));
		string view = game.Run("click Earn Gems");
		Assert.Equal(1, Count(game, "[ads] rewarded video shown and watched to its end (earn-gems-unit)"));
		Assert.Contains("Gems: 20", view);
		// Two gem sounds for twenty gems, one per ten; the panel then switches to the gift.
		Assert.Equal(2, Count(game, "[sound] Gem"));
		Assert.Contains("buttons: Restart, Share, Get", view);
		Assert.DoesNotContain("Earn", view);
	}

	[Fact]
	public void LikeUsOpensTheLinkPaysFiftyGemsAndIsNotOfferedAgain()
	{
		// Ending game nine offers Like Us.
		using var game = new Driver(gamesPlayed: 8);
		Assert.Contains("buttons: Restart, Share, Like Us", EndGame(game));
		string view = game.Run("click Like Us");
		Assert.Contains("[link] fb://page/", game.Log.ToString());
		Assert.Contains("Gems: 50", view);
		Assert.Contains("buttons: Restart, Share, Get", view);

		// Game nine again: the like is remembered, and Follow Us takes its place.
		PlayerPrefs.SetInt("GamesPlayed", 8);
		game.Launch();
		view = EndGame(game);
		Assert.DoesNotContain("Like Us", view);
		Assert.Contains("Follow Us", view);
	}

	[Fact]
	public void BadgeShowsWhileTheCheapestLockedItemIsAffordable()
	{
		// 99 gems are one short of the cheapest locked item.
		using var game = Launch(1, 99);
		Assert.False(Badge(game));
		game.Run("click Shop", "click Board Product 2");
		Assert.Equal(1, Count(game, "[sound] UI Error"));
		Assert.Equal(99, PlayerPrefs.GetInt("Gems"));

		PlayerPrefs.SetInt("Gems", 100);
		game.Launch();
		// At 100 the badge shows and the shop button pulses; within one second its scale must pass
		// 1.05.
		Assert.True(Badge(game));
		Transform shop = game.Find<ShopManager>().shopButton.transform;
		float largest = 0;
		// The loop's step part waits one frame after each sample.
		for (int i = 0; i < 60; i++, game.Player.Wait(1 / 60f)) largest = Mathf.Max(largest, shop.localScale.x);
		Assert.True(largest > 1.05f);
		game.Run("click Shop", "click Dice Product 2");
		Assert.Equal(0, PlayerPrefs.GetInt("Gems"));
		Assert.False(Badge(game));

		// With boards 1 and 2 owned and dice 2 bought above, the cheapest locked item now costs
		// 250.
		PlayerPrefsX.SetIntArray("OwnedBoards", new[] { 1, 2 });
		PlayerPrefs.SetInt("Gems", 249);
		game.Launch();
		Assert.False(Badge(game));
		PlayerPrefs.SetInt("Gems", 250);
		game.Launch();
		Assert.True(Badge(game));

		// With every item owned there is nothing left to buy, whatever the gems.
		PlayerPrefsX.SetIntArray("OwnedBoards", new[] { 1, 2, 3 });
		PlayerPrefsX.SetIntArray("OwnedDice", new[] { 1, 2, 3 });
		PlayerPrefs.SetInt("Gems", 5000);
		game.Launch();
		Assert.False(Badge(game));
	}

	[Fact]
	public void GiftCooldownGrowsWithTheGiftsGotten()
	{
		using var game = new Driver(gamesPlayed: 1);
		EndGame(game);
		GiftPanel panel = game.Find<GiftPanel>();
		// Minutes of cooldown for 1 to 7 gifts gotten; the value stays at 45 from the sixth on.
		int[] minutes = { 5, 10, 15, 20, 30, 45, 45 };
		for (int gifts = 1; gifts <= minutes.Length; gifts++)
		{
			PlayerPrefs.SetInt("GiftsGotten", gifts);
			panel.OnGet();
			game.Player.Wait(0.2f);
			// The deadline is parsed in the invariant format, and rounding absorbs the 0.2 s
			// already gone.
			TimeSpan left = DateTime.Parse(PlayerPrefs.GetString("GiftCountdown"), CultureInfo.InvariantCulture) - DateTime.Now;
			Assert.Equal(minutes[gifts - 1], (int)Math.Round(left.TotalMinutes));
			// The text shows the minute just below; for example, 5 minutes reads "Free gift in
			// 04:5x".
			Assert.StartsWith("Free gift in " + (minutes[gifts - 1] - 1).ToString("00") + ":5", panel.countdownText.text);
		}
	}

	[Fact]
	public void GameCountChoosesTheGiftEarnOrPRPanelAndThePRPanelsCycle()
	{
		using var game = new Driver(gamesPlayed: 1);
		(int games, string taken, string panel)[] cases = {
			(4, "", "Get"), (3, "", "Earn Gems"), (9, "", "Like Us"), (19, "", "Follow Us"), (29, "", "Rate Us"), (39, "", "Like Us"),
			(19, "HasLikedUs", "Rate Us"), (29, "HasLikedUs", "Follow Us"),
			(29, "HasFollowedUs HasRatedUs", "Get"), (39, "", "Earn Gems")
		};
		// Each row names the game that ends and the offers taken before it. Keys set by a row are
		// never cleared, so later rows inherit them: both HasLikedUs rows share one like, and in
		// the 29 row with follow and rate all three are taken and the gift shows.
		foreach (var (games, taken, panel) in cases)
		{
			foreach (string key in taken.Split(' ', StringSplitOptions.RemoveEmptyEntries)) PlayerPrefsX.SetBool(key, true);
			// Stored one below, because ending the game counts it.
			PlayerPrefs.SetInt("GamesPlayed", games - 1);
			game.Launch();
			Assert.Contains("buttons: Restart, Share, " + panel + "\n", EndGame(game));
		}
	}
}
