/*
 * Builds the Loader and Main Scene object graphs in code; GamePlayer registers the two builders by
 * scene name. Each builder creates GameObjects through the helpers at the end and fills the game
 * components' serialized fields with the objects they refer to. Prefab marks the templates that
 * are meant to be instantiated. BuildMain runs in dependency order: first the world and item
 * templates, then canvases and screens, then managers, then every GameManager reference, and last
 * the button wiring that needs gm's methods. Clip keeps one AudioClip per name in a static cache
 * shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Builds the two scenes the way the Unity scene files would hold them: only what the game's scripts read.
// UI lives on screen-space canvases whose positions are pixels, the screen's centre at the canvas root.
public static class Scenes
{
	/// <summary>
	/// W and H are read once, when the class is first used, so a later change to the screen size
	/// does not resize anything built afterwards. Every full-screen element and every canvas takes
	/// its size from these two values.
	/// </summary>
	static readonly float W = Screen.width, H = Screen.height;

	public static void BuildLoader()
	{
		Transform canvas = MakeCanvas("Loading Canvas");
		GameObject go = new GameObject("MainLoader");
		MainLoader loader = go.AddComponent<MainLoader>();
		loader.loadingText = MakeText("Loading Text", canvas, 0, 0, "Loading...");
		// The fill starts at 0, which GamePlayer's View prints as "loading: 0%".
		loader.progressFill = MakeUI("Progress Fill", canvas, 0, -100, 400, 20).gameObject.AddComponent<Image>();
		loader.progressFill.fillAmount = 0f;
	}

	public static void BuildMain()
	{
		// Cameras and background
		GameObject cameraRig = new GameObject("CameraRig");
		// The camera is a child of the rig. gm receives the rig, while Background receives the
		// Camera component itself.
		GameObject mainCamera = Make("Main Camera", cameraRig.transform, typeof(Camera), typeof(SuperBlur.SuperBlur));
		mainCamera.tag = "MainCamera";
		mainCamera.transform.localPosition = new Vector3(-10, 12, -10);

		Background background = new GameObject("Background").AddComponent<Background>();
		background.targetCamera = mainCamera.GetComponent<Camera>();
		background.gradientPlane = Make("Gradient", background.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		background.gradientPlane.sharedMaterial = new Material("Gradient");
		// Each theme is a top and bottom colour parsed from hex; the dark theme is held apart from
		// the list.
		background.themes = new List<BackgroundTheme> { Theme("#8ED1FC", "#FFFFFF"), Theme("#FFB199", "#FFF1EB"), Theme("#A8E6CF", "#F1FFF8") };
		background.darkTheme = Theme("#1B1B2F", "#000000");

		// The world: board, spawned items, the tutorial arrows
		GameObject world = new GameObject("World");
		// Theme 0 is the locked preview, never sold: its price is one no balance reaches, as ShopManager
		// counts it among the locked themes when it lights the shop badge.
		List<BoardTheme> boardThemes = new List<BoardTheme> {
			BoardTheme(int.MaxValue, "Light Grey", "Grey"), BoardTheme(0, "Beige", "Tan"), BoardTheme(100, "Light Green", "Green"), BoardTheme(250, "Light Blue", "Blue")
		};
		// One tile template serves both the 5-by-5 game board and the 3-by-3 shop preview boards.
		GameObject tilePrefab = Prefab(new GameObject("Tile", typeof(MeshRenderer)));
		Board board = Make("Board", world.transform, typeof(Board)).GetComponent<Board>();
		// On a 5-by-5 board, GamePlayer's board view covers x and y from -2 to 2.
		board.width = board.height = 5;
		board.tilePrefab = tilePrefab;
		board.themes = boardThemes;
		// Index 1 is the theme priced 0.
		board.theme = 1;
		board.shadowTransform = Make("Board Shadow", world.transform).transform;
		// This particle system is shared: CalloutManager gets it as boardFlames and GameManager as
		// boardFireParticles.
		ParticleSystem boardFire = Make("Board Fire", world.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		ParticleSystem boardExplosion = Make("Board Explosion", world.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();

		TutorialMovementArrows arrows = MakeUI("Movement Arrows", world.transform, 0, 0, 1, 1).gameObject.AddComponent<TutorialMovementArrows>();
		arrows.upArrow = Arrow("Up Arrow", arrows.transform);
		arrows.rightArrow = Arrow("Right Arrow", arrows.transform);
		arrows.downArrow = Arrow("Down Arrow", arrows.transform);
		arrows.leftArrow = Arrow("Left Arrow", arrows.transform);
		// The arrows start inactive; TutorialManager holds the reference to them.
		arrows.gameObject.SetActive(false);

		// Prefabs of the board's items and of the callouts
		Text scoreCallout = Prefab(MakeText("Score Callout", null, 0, 0, "+0").gameObject).GetComponent<Text>();
		// Dice themes use the same price layout as the board themes: index 0 at int.MaxValue,
		// index 1 free, then 100 and 250.
		List<DiceTheme> diceThemes = new List<DiceTheme> { DiceTheme(int.MaxValue, "Grey"), DiceTheme(0, "White"), DiceTheme(100, "Red"), DiceTheme(250, "Blue") };
		// The single score-callout template is passed to every MakeDice call and serves as both
		// score and combo callout.
		Dice dicePrefab = Prefab(MakeDice("Dice", null, diceThemes, scoreCallout).gameObject).GetComponent<Dice>();
		Gem gemPrefab = Prefab(MakePickup<Gem>("Gem")).GetComponent<Gem>();
		Star starPrefab = Prefab(MakePickup<Star>("Star")).GetComponent<Star>();
		// The star's particles are added after the pickup is marked as a prefab, so they belong to
		// the same template object.
		starPrefab.particles = Make("Particles", starPrefab.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();

		Spawner spawner = new GameObject("Spawner").AddComponent<Spawner>();
		spawner.board = board;
		spawner.dicePrefab = dicePrefab;
		spawner.gemPrefab = gemPrefab;
		spawner.starPrefab = starPrefab;
		spawner.spawnRate = 0.3f;
		spawner.spawnSpeed = 0.5f;
		spawner.spawnAmount = 3;
		spawner.gemSpawnChance = 0.15f;
		spawner.starSpawnChance = 0.05f;

		// Canvases: the menus, the in-game HUD (off until a game starts) and the blur behind the game-over screen
		Transform menu = MakeCanvas("Menu Canvas");
		Transform hud = MakeCanvas("Main Canvas");
		// Since Shown checks every canvas up the chain, nothing under this canvas appears in
		// GamePlayer's view while the canvas is disabled.
		hud.GetComponent<Canvas>().enabled = false;
		Transform blurCanvas = MakeCanvas("Blur Canvas");
		RawImage blur = MakeUI("Blur", blurCanvas, 0, 0, W, H).gameObject.AddComponent<RawImage>();
		blur.material = new Material("BlurredUI");
		blur.gameObject.AddComponent<FadeIn>();
		// The blur canvas is switched off as a GameObject, while the HUD only has its Canvas
		// disabled. Both fail Shown, but turning either back on needs the matching switch.
		blurCanvas.gameObject.SetActive(false);

		ScoreManager scoreManager = new GameObject("ScoreManager").AddComponent<ScoreManager>();
		scoreManager.androidLeaderboardID = "leaderboard_high_scores";
		// The score text sits inside a PopIn container whose offscreen position is (0, 900).
		scoreManager.scoreText = MakeText("Score", Pop("Score Container", hud, 0, 560, new Vector2(0, 900)), 0, 0, "0");

		// Title screen
		RectTransform title = MakeUI("Title Screen", menu, 0, 0, W, H);
		Text stats = MakeText("Stats", title, 0, 480, "");
		stats.gameObject.AddComponent<ScaleIn>();
		RectTransform titleButtons = MakeUI("Title Buttons", title, 0, -300, W, 600);
		titleButtons.gameObject.AddComponent<ScaleIn>();
		Button play = MakeButton("Play", titleButtons, 0, 150);
		Button shop = MakeButton("Shop", titleButtons, -220, -80);
		// The badge is a child of the Shop button, offset 40 pixels right and up from its centre.
		Graphic badge = MakeUI("Badge", shop.transform, 40, 40, 30, 30).gameObject.AddComponent<Image>();
		Button leaderboard = MakeButton("Leaderboard", titleButtons, 0, -80);
		Button darkMode = MakeButton("Dark Mode", titleButtons, 220, -80);
		// Both icons sit at the same spot on the Dark Mode button. gm holds both, and the shown
		// code does not set which one is visible.
		Text moon = MakeText("Moon Icon", darkMode.transform, 0, 0, "\uf186");
		Text sun = MakeText("Sun Icon", darkMode.transform, 0, 0, "\uf185");
		Button reload = MakeButton("Reload", titleButtons, 0, -260);
		// The gem indicator hangs off the menu canvas rather than the title screen, so
		// deactivating the title screen does not hide it.
		RectTransform gemIndicator = MakeUI("Gem Indicator", menu, 280, 600, 160, 60);
		Text gemsText = MakeText("Gems", gemIndicator, 0, 0, "0");

		// Shop screen
		RectTransform shopScreen = MakeUI("Shop Screen", menu, 0, 0, W, H);
		Button back = MakeButton("Back", shopScreen, -300, 600);
		Text boardsHeader = MakeText("Boards Header", shopScreen, 0, 480, "");
		ScrollRect boardScroll = MakeUI("Board Scroll", shopScreen, 0, 250, W, 400).gameObject.AddComponent<ScrollRect>();
		RectTransform boardProducts = MakeUI("Board Products", boardScroll.transform, 0, 0, W, 400);
		// Cells are half the screen wide, so two products fit across the W-wide grid.
		boardProducts.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(W / 2, 300);
		Text diceHeader = MakeText("Dice Header", shopScreen, 0, -20, "");
		ScrollRect diceScroll = MakeUI("Dice Scroll", shopScreen, 0, -300, W, 400).gameObject.AddComponent<ScrollRect>();
		RectTransform diceProducts = MakeUI("Dice Products", diceScroll.transform, 0, 0, W, 400);
		diceProducts.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(W / 2, 300);
		// The shop screen starts inactive, as do the pause and game-over screens.
		shopScreen.gameObject.SetActive(false);

		ShopManager shopManager = new GameObject("ShopManager").AddComponent<ShopManager>();
		shopManager.shopButton = shop;
		shopManager.shopButtonBadge = badge;
		shopManager.targetBoard = board;
		shopManager.boardScrollRect = boardScroll;
		shopManager.diceScrollRect = diceScroll;
		shopManager.boardProducts = boardProducts;
		shopManager.diceProducts = diceProducts;
		shopManager.boardProductCameras = Make("Board Product Cameras", shopManager.transform).transform;
		shopManager.boardProductViews = Make("Board Product Views", shopManager.transform).transform;
		shopManager.diceProductCameras = Make("Dice Product Cameras", shopManager.transform).transform;
		shopManager.diceProductViews = Make("Dice Product Views", shopManager.transform).transform;
		shopManager.boardProductPrefab = Prefab(MakeProduct<BoardProduct>("Board Product"));
		shopManager.diceProductPrefab = Prefab(MakeProduct<DiceProduct>("Dice Product"));
		shopManager.boardProductCameraPrefab = Prefab(new GameObject("Board Product Camera", typeof(Camera)));
		shopManager.diceProductCameraPrefab = Prefab(new GameObject("Dice Product Camera", typeof(Camera)));
		GameObject boardView = new GameObject("Board Product View");
		Board viewBoard = boardView.AddComponent<Board>();
		// The shop preview board is a separate root object with its own 3-by-3 size; it shares the
		// tile template and the theme list with the game board.
		viewBoard.width = viewBoard.height = 3;
		viewBoard.tilePrefab = tilePrefab;
		viewBoard.themes = boardThemes;
		shopManager.boardProductViewPrefab = Prefab(boardView);
		shopManager.diceProductViewPrefab = Prefab(MakeDice("Dice Product View", null, diceThemes, scoreCallout).gameObject);
		shopManager.boardsHeaderText = boardsHeader;
		shopManager.diceHeaderText = diceHeader;

		// Pause screen
		RectTransform pauseScreen = MakeUI("Pause Screen", menu, 0, 0, W, H);
		Backdrop("Pause Background", pauseScreen);
		RectTransform pauseContent = MakeUI("Pause Content", pauseScreen, 0, 0, W, H);
		// Only this AppearFrom is set to the vertical axis; the ones Slide adds keep their
		// default.
		pauseContent.gameObject.AddComponent<AppearFrom>().axis = AppearFrom.Axis.Vertical;
		MakeText("Paused", pauseContent, 0, 300, "Paused");
		Button resume = MakeButton("Resume", pauseContent, 0, 0);
		Button quit = MakeButton("Quit", pauseContent, 0, -160);
		pauseScreen.gameObject.SetActive(false);

		// Game-over screen with its gift, earn and PR panels
		RectTransform gameOver = MakeUI("Game Over Screen", menu, 0, 0, W, H);
		Backdrop("Game Over Background", gameOver);
		// The content is full height, so the slide covers the whole screen.
		RectTransform gameOverContent = Slide("Game Over Content", gameOver, 0, 0, H);
		Text header = MakeText("Header", gameOverContent, 0, 480, "Game Over");
		Text gameOverStats = MakeText("Score Stats", gameOverContent, 0, 300, "");
		Button restart = MakeButton("Restart", gameOverContent, -150, -520);
		Button share = MakeButton("Share", gameOverContent, 150, -520);
		MakeText("Share Icon", share.transform, 0, 0, "");

		// The gift, earn and PR panels all sit at the same spot, (0, -150) on the game-over
		// screen. The shown code does not decide which of them is visible.
		RectTransform giftPanelTransform = MakeUI("Gift Panel", gameOver, 0, -150, W, 300);
		RectTransform giftContent = Slide("Gift Content", giftPanelTransform, 0, 0, 300);
		GiftPanel giftPanel = giftPanelTransform.gameObject.AddComponent<GiftPanel>();
		giftPanel.getText = MakeText("Get Text", giftContent, 0, 80, "Free gift!");
		giftPanel.getButton = MakeButton("Get", giftContent, 0, -20);
		giftPanel.getButtonGlow = MakeUI("Get Glow", giftContent, 0, -20, 200, 100).gameObject.AddComponent<RawImage>();
		giftPanel.countdownText = MakeText("Countdown", giftContent, 0, 0, "");

		RectTransform earnPanel = MakeUI("Earn Panel", gameOver, 0, -150, W, 300);
		RectTransform earnContent = Slide("Earn Content", earnPanel, 0, 0, 300);
		MakeText("Earn Text", earnContent, 0, 80, "Watch an ad for 20 gems");
		Button earnGems = MakeButton("Earn Gems", earnContent, 0, -20);
		// The array order (Like Us, Follow Us, Rate Us) matches the index-0, 1 and 2 assignments
		// to gm's like, follow and rate fields.
		RectTransform[] prPanels = new RectTransform[3];
		string[] prNames = { "Like Us", "Follow Us", "Rate Us" };
		for (int i = 0; i < 3; i++)
		{
			prPanels[i] = MakeUI(prNames[i] + " Panel", gameOver, 0, -150, W, 300);
			// The Slide content is the first child of each PR panel. Later code relies on
			// GetChild(0) to find it, both for gm's AppearFrom references and as the parent of
			// each PR button. A child added to a PR panel before this one would break those
			// lookups.
			MakeText(prNames[i] + " Text", Slide(prNames[i] + " Content", prPanels[i], 0, 0, 300), 0, 80, prNames[i] + " for 50 gems");
		}
		gameOver.gameObject.SetActive(false);

		// HUD: pause button, moves indicator, callouts
		RectTransform pauseContainer = Pop("Pause Container", hud, 300, 560, new Vector2(300, 900));
		Button pause = MakeButton("Pause", pauseContainer, 0, 0);
		RectTransform movesIndicator = MakeUI("Moves Indicator", hud, 0, -560, W, 100);
		RectTransform movesPop = Pop("Moves Popper", movesIndicator, 0, 0, new Vector2(0, -300));
		RectTransform movesContainer = MakeUI("Moves", movesPop, -100, 0, 300, 50);
		Text movePrefab = Prefab(MakeText("Move", null, 0, 0, "•").gameObject).GetComponent<Text>();
		// The Move template is inactive, so it stays out of GamePlayer's view.
		movePrefab.gameObject.SetActive(false);
		Dice diceIcon = MakeDice("Dice Icon", movesPop, diceThemes, scoreCallout);
		// This die is built like the board dice but flagged as the moves indicator's icon.
		diceIcon.isMovesIndicatorIcon = true;
		RectTransform scoreCallouts = MakeUI("Score Callouts", hud, 0, 0, W, H);
		CalloutManager callouts = MakeUI("Callouts", hud, 0, 200, W, 200).gameObject.AddComponent<CalloutManager>();
		callouts.gameObject.AddComponent<AudioSource>();
		callouts.background = MakeUI("Callout Background", callouts.transform, 0, 0, W, 200).gameObject.AddComponent<Image>();
		callouts.background.color = new Color(0, 0, 0, 0.5f);
		callouts.combo = Callout("Combo", callouts.transform, "Combo");
		callouts.onFire = Callout("On Fire", callouts.transform, "On fire!");
		callouts.newBest = Callout("New Best", callouts.transform, "New best!");
		callouts.tutorial = Callout("Tutorial", callouts.transform, "");
		callouts.boardFlames = boardFire;
		// The combo flames are parented to the world rather than the callout canvas.
		callouts.comboFlames = Make("Combo Flames", world.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		callouts.newBestEffect = Make("New Best Effect", callouts.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		callouts.newBestSound = Clip("New Best");

		MakeText("FPS", menu, -320, 640, "").gameObject.AddComponent<FPSDisplay>();

		// The gift manager prefab: the cup in the world and its own canvas of screens and buttons
		GameObject giftPrefab = new GameObject("Gift Manager", typeof(AudioSource));
		GiftManager gift = giftPrefab.AddComponent<GiftManager>();
		gift.cupPivot = Make("Cup Pivot", giftPrefab.transform).transform;
		Make("Cup", gift.cupPivot);
		Transform giftCanvas = MakeCanvas("Gift Canvas");
		// The canvas is built as a root and then moved under the template. SetParent with
		// worldPositionStays set to false keeps its local anchoredPosition and size.
		giftCanvas.SetParent(giftPrefab.transform, false);
		gift.giftScreen = MakeUI("Gift Screen", giftCanvas, 0, 0, W, H);
		gift.giftContentScreen = MakeUI("Gift Content Screen", giftCanvas, 0, 0, W, H);
		gift.gemsDisplay = MakeUI("Gems Display", gift.giftContentScreen, 0, 200, 300, 100).gameObject;
		MakeText("Gems Amount", gift.gemsDisplay.transform, 0, 0, "0");
		gift.gemsEffect = Make("Gems Effect", giftPrefab.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		gift.openButton = MakeButton("Open", gift.giftContentScreen, 0, -400);
		// The button sits 128 pixels below the bottom edge of the full-screen content. With a
		// screen height of 1920, that gives y = -1088.
		gift.continueButton = MakeButton("Continue", gift.giftContentScreen, -150, -128 - H / 2);
		gift.extraGiftButtonContainer = MakeUI("Extra Gift Container", gift.giftContentScreen, 150, -128 - H / 2, 250, 100);
		gift.extraGiftButton = MakeButton("Extra Gift", gift.extraGiftButtonContainer, 0, 0);
		// These listeners call the gift manager's own methods, unlike Wire, whose targets below
		// are all gm's.
		gift.continueButton.onClick.AddPersistentListener(gift.Continue);
		gift.extraGiftButton.onClick.AddPersistentListener(gift.GetExtra);
		gift.openSound = Clip("Cup Open");
		gift.gemSound = Clip("Gem");
		// The whole gift manager is marked only after all of its children exist, so the template
		// carries them. gm receives the GiftManager component of this template.
		Prefab(giftPrefab);

		// Managers; ShopManager comes before GameManager, whose Awake asks it to update the shop button
		GameObject input = new GameObject("Player Input", typeof(TapGesture), typeof(LongPressGesture), typeof(FlickGesture));
		// GamePlayer's gesture commands find this PlayerTouchInput and read the three gestures
		// from the same object.
		PlayerTouchInput touch = input.AddComponent<PlayerTouchInput>();
		input.AddComponent<PlayerKeyboardInput>();

		TutorialManager tutorial = new GameObject("TutorialManager").AddComponent<TutorialManager>();
		tutorial.movementArrows = arrows;

		AdsManager ads = new GameObject("AdsManager").AddComponent<AdsManager>();
		ads.androidBannerID = "banner-unit";
		ads.androidInterstitialID = "interstitial-unit";
		ads.androidExtraGiftID = "extra-gift-unit";
		ads.androidEarnGemsID = "earn-gems-unit";
		new GameObject("ShareManager").AddComponent<ShareManager>();
		new GameObject("Analytics").AddComponent<GoogleAnalyticsV4>();
		// The free-gift glow is parented to the game-over screen, but the extra-gift glow is a
		// root object.
		ParticleSystem freeGiftGlow = Make("Free Gift Glow", gameOver, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
		ParticleSystem extraGiftGlow = new GameObject("Extra Gift Glow", typeof(ParticleSystem)).GetComponent<ParticleSystem>();

		// GameManager gets two AudioSources on its own object.
		GameManager gm = new GameObject("GameManager", typeof(AudioSource), typeof(AudioSource)).AddComponent<GameManager>();
		gm.world = world;
		gm.cameraRig = cameraRig;
		gm.playerTouchInput = touch;
		gm.mainCanvas = hud.GetComponent<Canvas>();
		gm.blurCanvas = blurCanvas.GetComponent<Canvas>();
		gm.titleScreen = title.gameObject;
		gm.pauseScreen = pauseScreen.gameObject;
		gm.gameOverScreen = gameOver.gameObject;
		gm.shopScreen = shopScreen.gameObject;
		gm.gameOverHeaderText = header;
		gm.gameOverStatsText = gameOverStats;
		gm.pauseButton = pause;
		gm.scoreCalloutContainer = scoreCallouts;
		gm.giftManagerPrefab = gift;
		gm.giftPanel = giftPanel;
		gm.giftPanelTransform = giftPanelTransform;
		gm.earnPanelTransform = earnPanel;
		// Slide added these AppearFrom components, so the lookups find them.
		gm.giftPanelContent = giftContent.GetComponent<AppearFrom>();
		gm.earnPanelContent = earnContent.GetComponent<AppearFrom>();
		gm.likeUsPanelTransform = prPanels[0];
		gm.followUsPanelTransform = prPanels[1];
		gm.rateUsPanelTransform = prPanels[2];
		gm.likeUsPanelContent = prPanels[0].GetChild(0).GetComponent<AppearFrom>();
		gm.followUsPanelContent = prPanels[1].GetChild(0).GetComponent<AppearFrom>();
		gm.rateUsPanelContent = prPanels[2].GetChild(0).GetComponent<AppearFrom>();
		gm.earnGemsButton = earnGems;
		gm.gemIndicator = gemIndicator;
		gm.movesIndicator = movesIndicator;
		gm.movesIndicatorContainer = movesContainer;
		gm.movesIndicatorTextPrefab = movePrefab;
		gm.diceIcon = diceIcon;
		gm.gemsText = gemsText;
		gm.statsText = stats;
		gm.darkModeMoonIcon = moon;
		gm.darkModeSunIcon = sun;
		gm.boardFireParticles = boardFire;
		gm.shopManager = shopManager;
		gm.shareButton = share;
		gm.freeGiftButtonGlow = freeGiftGlow;
		gm.extraGiftButtonGlow = extraGiftGlow;
		gm.boardExplosion = boardExplosion;
		gm.startButton = play;
		gm.restartButton = restart;
		gm.resumeButton = resume;
		gm.matchSounds = Clips("Match 1", "Match 2");
		gm.gemSound = Clip("Gem");
		gm.diceDespawnSound = Clip("Dice Despawn");
		gm.comboSounds = Clips("Combo 1", "Combo 2", "Combo 3");
		gm.comboPickupSound = Clip("Combo Pickup");
		gm.flameSound = Clip("Flame");
		gm.comboFlameSound = Clip("Combo Flame");
		gm.uiSuccessSound = Clip("UI Success");
		gm.uiErrorSound = Clip("UI Error");
		gm.diceButtonSounds = Clips("Dice Button 1", "Dice Button 2");
		gm.explosionSound = Clip("Explosion");
		gm.diceMesh = new Mesh { name = "Dice Mesh" };
		gm.simpleDiceMesh = new Mesh { name = "Simple Dice Mesh" };

		// Every button wired to the method it stands for
		Wire(play, gm.OnPressPlay);
		Wire(shop, gm.EnterShop);
		Wire(back, gm.LeaveShop);
		Wire(pause, gm.PauseGame);
		Wire(resume, gm.UnpauseGame);
		Wire(quit, gm.QuitGame);
		Wire(restart, gm.RestartGame);
		Wire(share, gm.ShareScore);
		Wire(leaderboard, gm.ShowLeaderboard);
		Wire(darkMode, gm.ToggleDarkMode);
		Wire(giftPanel.getButton, gm.GetFreeGift);
		Wire(earnGems, gm.EarnGems);
		// The PR buttons are created here, inside each panel's first child.
		Wire(MakeButton("Like Us", prPanels[0].GetChild(0), 0, -20), gm.LikeUs);
		Wire(MakeButton("Follow Us", prPanels[1].GetChild(0), 0, -20), gm.FollowUs);
		Wire(MakeButton("Rate Us", prPanels[2].GetChild(0), 0, -20), gm.RateUs);
		Wire(reload, gm.ReloadMainScene);
	}

	// Helpers

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		// The listed components are added as the object is created. SetParent with
		// worldPositionStays set to false keeps the local transform values set afterwards.
		GameObject go = new GameObject(name, components);
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject Prefab(GameObject go)
	{
		// It returns the same object, so calls can be chained.
		Engine.MarkPrefab(go);
		return go;
	}

	static RectTransform MakeUI(string name, Transform parent, float x, float y, float width, float height)
	{
		// The cast works because RectTransform is among the requested components, which makes the
		// object's transform a RectTransform.
		RectTransform rect = (RectTransform)Make(name, parent, typeof(RectTransform)).transform;
		rect.anchoredPosition = new Vector2(x, y);
		rect.sizeDelta = new Vector2(width, height);
		return rect;
	}

	static Transform MakeCanvas(string name)
	{
		// The canvas root is placed at the centre of the screen and sized to it, so child
		// positions are pixels from that centre.
		RectTransform canvas = MakeUI(name, null, W / 2, H / 2, W, H);
		canvas.gameObject.AddComponent<Canvas>();
		return canvas;
	}

	static Text MakeText(string name, Transform parent, float x, float y, string text)
	{
		// Every text starts at 300 by 60 pixels; Callout widens it afterwards.
		Text t = MakeUI(name, parent, x, y, 300, 60).gameObject.AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Button MakeButton(string name, Transform parent, float x, float y)
	{
		// Each button is 200 by 100 pixels and gets an Image next to the Button.
		RectTransform rect = MakeUI(name, parent, x, y, 200, 100);
		rect.gameObject.AddComponent<Image>();
		return rect.gameObject.AddComponent<Button>();
	}

	static void Wire(Button button, UnityAction method)
	{
		button.onClick.AddPersistentListener(method);
	}

	static RectTransform Pop(string name, Transform parent, float x, float y, Vector2 offscreen)
	{
		RectTransform rect = MakeUI(name, parent, x, y, 200, 100);
		rect.gameObject.AddComponent<PopIn>().offscreenPosition = offscreen;
		return rect;
	}

	static RectTransform Slide(string name, Transform parent, float x, float y, float height)
	{
		RectTransform rect = MakeUI(name, parent, x, y, W, height);
		rect.gameObject.AddComponent<AppearFrom>();
		return rect;
	}

	static void Backdrop(string name, Transform parent)
	{
		GameObject backdrop = MakeUI(name, parent, 0, 0, W, H).gameObject;
		backdrop.AddComponent<Image>();
		backdrop.AddComponent<FadeIn>();
	}

	static RectTransform Callout(string name, Transform parent, string text)
	{
		Text t = MakeText(name, parent, 0, 0, text);
		// Callouts span the full screen width and are 120 pixels tall.
		t.GetComponent<RectTransform>().sizeDelta = new Vector2(W, 120);
		return t.GetComponent<RectTransform>();
	}

	static RectTransform Arrow(string name, Transform parent)
	{
		RectTransform rect = MakeUI(name, parent, 0, 0, 1, 1);
		rect.gameObject.AddComponent<Image>();
		rect.gameObject.AddComponent<SmoothOutline>().effectColor = Color.black;
		return rect;
	}

	static Dice MakeDice(string name, Transform parent, List<DiceTheme> themes, Text scoreCallout)
	{
		GameObject go = Make(name, parent, typeof(AudioSource), typeof(BoxCollider));
		GameObject rotator = Make("Rotator", go.transform);
		// The model gets three empty shared-material slots.
		Make("Model", rotator.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterials = new Material[3];
		Make("DustBlast", go.transform, typeof(ParticleSystem));
		Make("DespawnEffect", go.transform, typeof(ParticleSystem));
		Make("Star Camera", go.transform, typeof(Camera)).GetComponent<Camera>().enabled = false;
		GameObject confetti = Make("Confetti", go.transform, typeof(ParticleSystem));
		Make("Confetti Sparks", confetti.transform, typeof(ParticleSystem));
		Dice dice = go.AddComponent<Dice>();
		dice.shadow = Make("Shadow", go.transform, typeof(Projector)).GetComponent<Projector>();
		dice.confettiEffect = confetti.GetComponent<ParticleSystem>();
		dice.moveSpeed = 0.2f;
		dice.cameraFollowMagnitude = 0.25f;
		dice.moveSounds = Clips("Roll 1", "Roll 2");
		dice.starModeMoveSounds = Clips("Star Roll");
		dice.noMatchSound = Clip("No Match");
		dice.highlightSound = Clip("Highlight");
		dice.spawnSounds = Clips("Dice Land");
		dice.scoreCalloutPrefab = dice.comboCalloutPrefab = scoreCallout;
		dice.starModeMesh = new Mesh { name = "Star Dice Mesh" };
		dice.starModePipMaterial = new Material("Gold");
		// Index 1 is the theme priced 0, White in the lists built here.
		dice.activeThemeIndex = 1;
		dice.themes = themes;
		return dice;
	}

	static GameObject MakePickup<T>(string name) where T : Pickup
	{
		GameObject go = new GameObject(name, typeof(AudioSource));
		Make("Model", go.transform);
		Make("PickupEffect", go.transform, typeof(ParticleSystem), typeof(ParticleSystemRenderer))
			.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material(name + " Sparkle");
		T pickup = go.AddComponent<T>();
		pickup.pickupSound = Clip(name + " Pickup");
		pickup.spawnSounds = new List<AudioClip>();
		return go;
	}

	static GameObject MakeProduct<T>(string name) where T : Component
	{
		// The product root is half the screen wide and 300 tall, matching the grid's cell size.
		RectTransform rect = MakeUI(name, null, 0, 0, W / 2, 300);
		rect.gameObject.AddComponent<Image>();
		rect.gameObject.AddComponent<Button>();
		MakeUI("Preview", rect, 0, 0, W / 2, 250).gameObject.AddComponent<RawImage>();
		Text price = MakeText("Price", rect, 0, -100, "");
		T product = rect.gameObject.AddComponent<T>();
		// Only BoardProduct and DiceProduct get a price text; any other T keeps the Text
		// unassigned.
		if (product is BoardProduct board) board.priceText = price;
		if (product is DiceProduct dice) dice.priceText = price;
		return rect.gameObject;
	}

	static BackgroundTheme Theme(string top, string bottom)
	{
		// The result flag is ignored. Every call in this file passes a #RRGGBB string.
		ColorUtility.TryParseHtmlString(top, out Color topColor);
		ColorUtility.TryParseHtmlString(bottom, out Color bottomColor);
		return new BackgroundTheme { topColor = topColor, bottomColor = bottomColor };
	}

	static BoardTheme BoardTheme(int price, string light, string dark)
	{
		// Surface materials are listed light first, then dark. The side-material list stays empty.
		return new BoardTheme {
			price = price,
			tileSurfaceMaterials = new List<Material> { new Material(light), new Material(dark) },
			tileSideMaterials = new List<Material>()
		};
	}

	static DiceTheme DiceTheme(int price, string colour)
	{
		// One body material fills the default, highlight, active and star-mode slots, so all four
		// are the same instance.
		Material body = new Material(colour);
		return new DiceTheme {
			price = price,
			defaultMaterial = body, highlightMaterial = body, activeMaterial = body, starModeMaterial = body,
			defaultPipMaterial = new Material("Black Pips"), defaultOutlineMaterial = new Material("Black Outline")
		};
	}

	static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	static AudioClip Clip(string name)
	{
		// The same name always returns the same instance. "Gem" is therefore one clip for
		// gm.gemSound and gift.gemSound. Because the cache is static, a later BuildMain reuses
		// clips made by an earlier one.
		if (!clips.TryGetValue(name, out AudioClip clip)) clips[name] = clip = new AudioClip(name);
		return clip;
	}
	/// <summary>
	/// The clips come back in the order of the names given.
	/// </summary>
	static List<AudioClip> Clips(params string[] names) { return names.Select(Clip).ToList(); }
}
