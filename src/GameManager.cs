/*
 * Runs one dice game's whole session flow: loading saved state, the title screen, play, game over,
 * restart, pause, the shop and the gift screens. Awake restores saved gems, dark mode and the
 * moves-indicator slots. The title screen then leads through StartGame (or StartTutorial on the
 * first game) into play, then BecomeGameOver, then RestartGame back to the title. Screens slide in
 * and out with DOTween tweens, and delayed callbacks deactivate the world and screen objects only
 * after each slide finishes. Player input is switched off at each transition and turned back on by
 * ActivatePlayerInput. Counts of games played, gifts and gems persist in PlayerPrefs, and the
 * games-played count decides which game-over panel or ad appears.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Needs at least two AudioSource components on the same GameObject, because Awake indexes the
/// second one. Instance finds this object through a scene object named GameManager.
/// </summary>
public class GameManager : MonoBehaviour {

	// Shown above the price of every locked shop product.
	public const string MYSTERY_CHARACTER = "?";

	/// <summary>
	/// Cleared when a free gift is opened and set only after the extra-gift reward has been
	/// granted.
	/// </summary>
	public bool gotExtraFreeGift { get; private set; }
	/// <summary>
	/// Set by StartGame and cleared by Reset, so it is true only from pressing play until the
	/// restart completes.
	/// </summary>
	public bool hasGameStarted { get; private set; }

	/// <summary>
	/// Set at the very start of the game-over coroutine and cleared by Reset, so BecomeGameOver
	/// runs at most once per game.
	/// </summary>
	public bool isGameOver { get; private set; }

	/// <summary>
	/// In-memory gem count. Awake loads it from the "Gems" pref, and every change writes it
	/// straight back to that pref.
	/// </summary>
	public int gems { get; private set; }

	public bool paused { get; private set; }
	/// <summary>
	/// Set by IncreasePerformance and never cleared in this class.
	/// </summary>
	public bool increasedPerformance { get; private set; }

	/// <summary>
	/// Set only by the editor "e" shortcut and never cleared in this class.
	/// </summary>
	public bool isDebuggingEndGameEarly { get; private set; }
	
	public GameObject world;
	public GameObject cameraRig;

	public PlayerTouchInput playerTouchInput;

	public Canvas mainCanvas;

	public Canvas blurCanvas;
	public RectTransform backgroundBlur;

	public GameObject titleScreen;
	public GameObject pauseScreen;
	public GameObject gameOverScreen;
	public GameObject shopScreen;
	public Text gameOverHeaderText;
	public Text gameOverStatsText;
	public Button pauseButton;
	public RectTransform scoreCalloutContainer;

	/// <summary>
	/// Holds a prefab instance made for each gift visit. ContinueFromFreeGift destroys it and sets
	/// this to null once its slide-out ends.
	/// </summary>
	[HideInInspector]
	public GiftManager giftManager;
	public GiftManager giftManagerPrefab;
	public GiftPanel giftPanel;
	public RectTransform giftPanelTransform, earnPanelTransform;
	public AppearFrom giftPanelContent, earnPanelContent;
	public RectTransform 
	likeUsPanelTransform, 
	followUsPanelTransform,
	rateUsPanelTransform;
	public AppearFrom 
	likeUsPanelContent,
	followUsPanelContent,
	rateUsPanelContent;

	public Button earnGemsButton;

	public RectTransform gemIndicator;

	/// <summary>
	/// While this is inactive (during the tutorial), SetMovesRemaining returns straight away.
	/// </summary>
	public RectTransform movesIndicator;
	public RectTransform movesIndicatorContainer;
	public Text movesIndicatorTextPrefab;
	public Dice diceIcon;
	public Text gemsText, statsText;
	public Text darkModeMoonIcon, darkModeSunIcon;
	public ParticleSystem boardFireParticles;
	public ShopManager shopManager;

	public Button shareButton;
	public ParticleSystem freeGiftButtonGlow, extraGiftButtonGlow, boardExplosion;

	public Button startButton, restartButton, resumeButton;

	[Space]
	public List<AudioClip> matchSounds = new List<AudioClip>();
	public AudioClip gemSound;
	public AudioClip diceDespawnSound;
	public List<AudioClip> comboSounds = new List<AudioClip>();
	public AudioClip comboPickupSound;
	public AudioClip flameSound, comboFlameSound;
	public AudioClip uiSuccessSound, uiErrorSound;
	public List<AudioClip> diceButtonSounds = new List<AudioClip>();

	public AudioClip explosionSound;

	[Space]
	public Mesh diceMesh;
	public Mesh simpleDiceMesh;
	public bool useSimpleDice;
	public bool disableDustBlasts;

	[Space]
	public bool cycleThemesOnEveryTurn;

	/// <summary>
	/// debugExtraGems forces the earn panel on every game over, and debugPR forces the PR panel on
	/// any game until all three PR panels are accepted.
	/// </summary>
	public bool debugFreeGift;
	public bool debugExtraGems;
	public bool debugPR;
	
	int moves;
	/// <summary>
	/// Starts at -1 and is reset to -1, so the first IncrementTurns brings it to 0.
	/// </summary>
	int turns = -1;
	AudioSource audioSource;
	AudioSource secondaryAudioSource;
	GoogleAnalyticsV4 analytics;

	ShareManager sharer;
	
	/// <summary>
	/// Thirteen pooled Text slots built in Awake. Slot n is placed 18 units to the right per index.
	/// </summary>
	List<Text> movesIndicatorTexts = new List<Text>();
	/// <summary>
	/// The count currently shown by the indicator. It starts at 0 and is only changed by
	/// SetMovesRemaining.
	/// </summary>
	int movesRemaining;
	
	/// <summary>
	/// Reads and writes PlayerPrefs on every access. It is incremented at game over for
	/// non-tutorial games only.
	/// </summary>
	public int numberOfGamesPlayed {
		get {
			return PlayerPrefs.GetInt("GamesPlayed", 0);
		}
		
		set {
			PlayerPrefs.SetInt("GamesPlayed", value);
		}
	}
	
	public int numberOfGiftsGotten {
		get {
			return PlayerPrefs.GetInt("GiftsGotten", 0);
		}
		
		set {
			PlayerPrefs.SetInt("GiftsGotten", value);
		}
	}
	
	/// <summary>
	/// Searches the scene by object name on every access instead of caching the component, so each
	/// use pays for a scene lookup.
	/// </summary>
	public static GameManager Instance {
		get {
			return GameObject.Find("GameManager").GetComponent<GameManager>();
		}
	}
	
	void Awake() {
		// Input stays off until ActivatePlayerInput enables it after a game starts.
		playerTouchInput.enabled = false;
		Application.targetFrameRate = 60;
		audioSource = GetComponent<AudioSource>();
		// The second AudioSource plays the combo pickup sound at a rising pitch, so changing its
		// pitch leaves the main source untouched.
		secondaryAudioSource = GetComponents<AudioSource>()[1];
		analytics = FindObjectOfType<GoogleAnalyticsV4>();
		sharer = GameObject.FindObjectOfType<ShareManager>();

		// Removes any children already under the container, then creates 13 fresh slots (i runs
		// from 0 to 12). Destroy is deferred to the end of the frame, so the removed children do
		// not disturb the loop.
		foreach (Transform child in movesIndicatorContainer) {
			Destroy(child.gameObject);
		}
		for (int i = 0; i <= 12; i++) {
			movesIndicatorTexts.Add(Instantiate<Text>(movesIndicatorTextPrefab, movesIndicatorContainer));
		}

		// The games-played line appears only from the tenth recorded game onward, for example
		// "Games Played: 10".
		if (numberOfGamesPlayed >= 10) {
			statsText.text = "Games Played: " + numberOfGamesPlayed;
		} else {
			statsText.text = string.Empty;
		}

		gems = PlayerPrefs.GetInt("Gems", 0);
		// A negative saved gem count is clamped to 0 both in memory and in the saved pref.
		if (gems < 0) {
			PlayerPrefs.SetInt("Gems", gems = 0);
		}
		gemsText.text = gems.ToString();

		shopManager.UpdateShopButton();

		Background.Instance.darkMode = PlayerPrefsX.GetBool("DarkMode");

		// Exactly one icon is shown: the moon while light mode is on and the sun while dark mode
		// is on. ToggleDarkMode applies the same rule.
		darkModeMoonIcon.gameObject.SetActive(!Background.Instance.darkMode);
		darkModeSunIcon.gameObject.SetActive(Background.Instance.darkMode);

		Background.Instance.StartTransitioning();

		// Destroy all items
		Item[] itemsInScene = world.GetComponentsInChildren<Item>();
		for (int i = 0; i < itemsInScene.Length; i++) {
			Destroy(itemsInScene[i].gameObject);
		}

		// Both glows stay hidden until game over and the gift screen turn them on.
		freeGiftButtonGlow.gameObject.SetActive(false);
		extraGiftButtonGlow.gameObject.SetActive(false);
		shareButton.GetComponentInChildren<Text>().text = "\uf3ac";

		// On screens narrower than 700 pixels, the pause button is moved up 24 units once at load.
		if (Screen.width < 700) {
			pauseButton.transform.Translate(Vector3.up * 24);
		}
	}

	/// <summary>
	/// The ad load is deferred to a coroutine, and the very first launch (zero games played) goes
	/// straight into the tutorial without a button sound.
	/// </summary>
	void Start() {
		StartCoroutine(LoadEarnGemsAd());
		if (numberOfGamesPlayed == 0) {
			StartTutorial(false);
		}
	}

	/// <summary>
	/// Does nothing when no AdsManager exists in the scene. Otherwise it waits until the end of the
	/// frame before requesting the earn-gems ad.
	/// </summary>
	IEnumerator LoadEarnGemsAd() {
		if (FindObjectOfType<AdsManager>()) {
			yield return new WaitForEndOfFrame();
			Debug.Log("Calling AdsManager.LoadEarnGemsAd()…");
			FindObjectOfType<AdsManager>().LoadEarnGemsAd();
		}
	}

	/// <summary>
	/// Clears the per-game counters and score without touching saved prefs. Unity also invokes a
	/// method named Reset in the editor when the component is added or reset from the Inspector.
	/// </summary>
	void Reset() {
		moves = 0;
		turns = -1;
		isGameOver = false;
		hasGameStarted = false;
		Dice.comboMultiplier = 0;
		Dice.numberOfCombosMade = 0;

		ScoreManager.Instance.ResetScore(false);
	}

	void ShowTitleScreen() {
		foreach (AppearFrom af in titleScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Appear(false);
		}
		foreach (FadeIn fi in titleScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Appear(false);
		}
		foreach (ScaleIn si in titleScreen.GetComponentsInChildren<ScaleIn>()) {
			si.Appear(false, -1f);
		}
		foreach (PopIn p in titleScreen.GetComponentsInChildren<PopIn>()) {
			p.Appear(-1f);
		}
	}
	
	/// <summary>
	/// Editor-only shortcuts: q ends the game, t starts the tutorial, e fills the board and then
	/// ends the game, and w toggles pause.
	/// </summary>
	void Update() {
		if (Application.isEditor) {
			if (Input.GetKeyDown("q")) {
				BecomeGameOver();
			}
			if (Input.GetKeyDown("t")) {
				StartTutorial();
			}
			if (Input.GetKeyDown("e")) {
				isDebuggingEndGameEarly = true;
				int availablePositions = Spawner.Instance.AvailableDicePositionCount;
				// Spawns one die for each free position counted before the loop, then triggers
				// game over half a second later.
				for (int i = 0; i < availablePositions; i++) {
					Spawner.Instance.SpawnDice(false, 0f);
				}
				Invoke("BecomeGameOver", 0.5f);
			}
			if (Input.GetKeyDown("w")) {
				if (paused) UnpauseGame(); else PauseGame();
			}
		}
	}

	public void BecomeGameOver() {
		if (isGameOver) return;

		StartCoroutine(_BecomeGameOver());
	}

	/// <summary>
	/// isGameOver is set before anything else, so repeated calls from QuitGame or the editor
	/// shortcut stop at the guard in BecomeGameOver. Tutorial games end the tutorial instead of
	/// counting as played games.
	/// </summary>
	IEnumerator _BecomeGameOver() {

		isGameOver = true;

		if (TutorialManager.Instance.isActive) {
			TutorialManager.Instance.End();
		}	
		else {
			numberOfGamesPlayed++;
		}

		playerTouchInput.enabled = false;

		foreach (Dice d in Spawner.Instance.Dice) {
			d.StopJumping();
		}

		// The in-game UI is hidden immediately, before the camera move and before the game-over
		// screen appears.
		FindObjectOfType<CalloutManager>().OnGameOver();

		foreach (AppearFrom af in mainCanvas.GetComponentsInChildren<AppearFrom>()) {
			af.Disappear(false, delay: 0f);
		}
		foreach (FadeIn fi in mainCanvas.GetComponentsInChildren<FadeIn>()) {
			fi.Disappear(false, delay: 0f);
		}
		foreach (ScaleIn si in mainCanvas.GetComponentsInChildren<ScaleIn>()) {
			si.Disappear(false, delay: 0f);
		}
		foreach (PopIn p in mainCanvas.GetComponentsInChildren<PopIn>()) {
			p.Disappear(0f);
		}

		// Kills any running camera tweens first, so the 0.25 s ease back to the origin is not
		// fought by another tween. The coroutine then waits for that move to finish.
		cameraRig.transform.DOKill();
		Tweener cameraMove = cameraRig.transform.DOMove(Vector3.zero, 0.25f).SetEase(Ease.OutExpo);
		yield return cameraMove.WaitForCompletion();
		
		gameOverScreen.SetActive(true);
		blurCanvas.gameObject.SetActive(true);
		
		freeGiftButtonGlow.gameObject.SetActive(true);

		// All three PR panels start hidden, and at most one of them is re-enabled below.
		likeUsPanelTransform.gameObject.SetActive(false);
		followUsPanelTransform.gameObject.SetActive(false);
		rateUsPanelTransform.gameObject.SetActive(false);

		var hasAcceptedAllPRPanels = (
			PlayerPrefsX.GetBool("HasLikedUs") &&
			PlayerPrefsX.GetBool("HasFollowedUs") &&
			PlayerPrefsX.GetBool("HasRatedUs")
		);

		// The PR panel shows on games 9, 19, 29… (played count ending in 9) until all three are
		// accepted; debugPR forces it on any game until then. Game-over has already incremented
		// the count, so this counts the game just finished.
		var shouldShowPRPanel = (!hasAcceptedAllPRPanels && (numberOfGamesPlayed % 10 == 9 || debugPR));
		if (shouldShowPRPanel) {

			// Disable gift panels about free or extra gifts
			giftPanelTransform.gameObject.SetActive(false);
			earnPanelTransform.gameObject.SetActive(false);

			// Make a list of all PR panels that you have yet to accept
			List<Transform> availablePRTransforms = new List<Transform>();
			if (!PlayerPrefsX.GetBool("HasLikedUs")) {
				availablePRTransforms.Add(likeUsPanelTransform);
			}
			if (!PlayerPrefsX.GetBool("HasFollowedUs")) {
				availablePRTransforms.Add(followUsPanelTransform);
			}
			if (!PlayerPrefsX.GetBool("HasRatedUs")) {
				availablePRTransforms.Add(rateUsPanelTransform);
			}

			// From this list, pick any through cycling
			availablePRTransforms[(numberOfGamesPlayed / 10) % availablePRTransforms.Count].gameObject.SetActive(true);
		
		} else {

			// Without a PR panel, the earn panel replaces the gift panel when the played count is
			// 3, 7, 11… (count % 4 == 3). Otherwise the gift panel shows.
			bool shouldShowEarnPanel = (numberOfGamesPlayed % 4 == 3 || this.debugExtraGems);

			giftPanelTransform.gameObject.SetActive(!shouldShowEarnPanel);
			earnPanelTransform.gameObject.SetActive(shouldShowEarnPanel);
		}

		foreach (AppearFrom af in gameOverScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Appear(false);
		}
		foreach (FadeIn fi in gameOverScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Appear(false);
		}
		foreach (FadeIn fi in blurCanvas.GetComponentsInChildren<FadeIn>()) {
			fi.Appear(false);
		}
		freeGiftButtonGlow.Play();

		// A new best score is stored back into ScoreManager, and both score lines are then drawn
		// in the new-best colour instead of white.
		int score = ScoreManager.Instance.score;

		int bestScore = ScoreManager.Instance.bestScore;
		Color scoreColor = Color.white;
		if (score > bestScore) {
			bestScore = score;
			scoreColor = ScoreManager.Instance.newBestColor;
			ScoreManager.Instance.bestScore = score;
		}

		// The header is picked by strict thresholds, for example score 701 gives "Madness!" or
		// "Impressive!". At 50 or below the header text is left as it was.
		if (score > 1000) {
			string[] headerOptions = new string[] { "Dice King!", "Dice Queen!" };
			gameOverHeaderText.text = headerOptions[UnityEngine.Random.Range(0, headerOptions.Length)];
		} else if (score > 700) {
			string[] headerOptions = new string[] { "Madness!", "Impressive!" };
			gameOverHeaderText.text = headerOptions[UnityEngine.Random.Range(0, headerOptions.Length)];
		} else if (score > 250) {
			string[] headerOptions = new string[] { "Awesome!", "Dicetastic!" };
			gameOverHeaderText.text = headerOptions[UnityEngine.Random.Range(0, headerOptions.Length)];
		} else if (score > 100) {
			string[] headerOptions = new string[] { "Well Diced" };
			gameOverHeaderText.text = headerOptions[UnityEngine.Random.Range(0, headerOptions.Length)];
		} else if (score > 50) {
			string[] headerOptions = new string[] { "Nicely Diced" };
			gameOverHeaderText.text = headerOptions[UnityEngine.Random.Range(0, headerOptions.Length)];
		}

		// Rich-text lines in order: score, best score, combos made. The first two use the hex form
		// of scoreColor.
		gameOverStatsText.text = 
			"<color=#" + ColorUtility.ToHtmlStringRGB(scoreColor) + ">" + score + "</color>" +
			"\n" + "<color=#" + ColorUtility.ToHtmlStringRGB(scoreColor) + ">" + bestScore + "</color>" +
			"\n" + "<color=#ccc>" + Dice.numberOfCombosMade + "</color>";

		ScoreManager.Instance.ReportScore();

		analytics.LogScreen("Game Over");
		// The interstitial ad shows when the played count is 4, 9, 14… (count % 5 == 4) and an
		// AdsManager exists.
		if (numberOfGamesPlayed % 5 == 4 && FindObjectOfType<AdsManager>()) {
			FindObjectOfType<AdsManager>().ShowInterstitialAd();
		}

		yield return null;
	}

	/// <summary>
	/// Input is turned off at once. After 0.25 s the shop slides in from the left while the world
	/// and the title slide right over 0.4 s. The world and the title are deactivated only after
	/// that slide ends.
	/// </summary>
	public void EnterShop() {
		PlayDiceButtonSound();
		playerTouchInput.enabled = false;

		DOTween.Sequence().InsertCallback(0.25f, () => {
			shopManager.gameObject.SetActive(true);
			shopManager.StopShopButtonPulsing();

			shopManager.LoadScrollPositions();

			
			shopScreen.SetActive(true);
			world.transform.position = Vector3.zero;
			world.transform.DOMove(new Vector3(5f, 0f, -5f), 0.4f).SetEase(Ease.OutExpo);

			foreach (ScaleIn si in titleScreen.GetComponentsInChildren<ScaleIn>()) {
				si.Disappear(false, 0f);
			}

			titleScreen.GetComponent<RectTransform>().localPosition = Vector2.zero;
			// The shop starts one rect width to the left and slides to zero. The title moves by
			// its own width the other way.
			shopScreen.GetComponent<RectTransform>().localPosition = Vector2.left * shopScreen.GetComponent<RectTransform>().rect.width;

			titleScreen.GetComponent<RectTransform>().DOLocalMove(Vector2.right * titleScreen.GetComponent<RectTransform>().rect.width, 0.4f).SetEase(Ease.OutExpo);
			shopScreen.GetComponent<RectTransform>().DOLocalMove(Vector2.zero, 0.4f).SetEase(Ease.OutExpo);

			// DOComplete finishes any earlier gem-indicator scale tween first, so the new 1.5×
			// scale starts from a settled value.
			gemIndicator.DOComplete();
			gemIndicator.DOScale(1.5f, 0.4f).SetEase(Ease.OutExpo);

			DOTween.Sequence().InsertCallback(0.4f, () => {
				world.SetActive(false);
				titleScreen.SetActive(false);
			});


		});

		analytics.LogScreen("Shop");
	}

	/// <summary>
	/// The world and the title are reactivated before the slide back so they are visible while
	/// moving. The shop is deactivated 0.5 s after the slide starts, which is after its 0.4 s move.
	/// </summary>
	public void LeaveShop() {
		PlayDiceButtonSound();
		world.SetActive(true);
		titleScreen.SetActive(true);

		shopManager.UpdateShopButton();

		DOTween.Sequence().InsertCallback(0.25f, () => {
			shopManager.SaveScrollPositions();

			
			world.transform.position = new Vector3(5f, 0f, -5f);
			world.transform.DOMove(Vector3.zero, 0.4f).SetEase(Ease.OutExpo);

			shopScreen.GetComponent<RectTransform>().localPosition = Vector2.zero;
			titleScreen.GetComponent<RectTransform>().localPosition = Vector2.right * titleScreen.GetComponent<RectTransform>().rect.width;

			shopScreen.GetComponent<RectTransform>().DOLocalMove(Vector2.left * shopScreen.GetComponent<RectTransform>().rect.width, 0.4f).SetEase(Ease.OutExpo);
			titleScreen.GetComponent<RectTransform>().DOLocalMove(Vector2.zero, 0.4f).SetEase(Ease.OutExpo);

			float delay = 0f;
			foreach (ScaleIn si in titleScreen.GetComponentsInChildren<ScaleIn>()) {
				// delay is increased before use, so the title elements reappear at 0.5 s, 0.6 s,
				// 0.7 s… in hierarchy order.
				si.Appear(false, delay: 0.4f + (delay += 0.1f));
			}

			gemIndicator.DOComplete();
			gemIndicator.DOScale(1f, 0.4f).SetEase(Ease.OutExpo);

			DOTween.Sequence().InsertCallback(0.5f, () => {
				shopScreen.SetActive(false);
				shopManager.gameObject.SetActive(false);
			});


		});

		analytics.LogScreen("Title Screen");
	}
	
	/// <summary>
	/// A player with no recorded games gets the tutorial instead of a normal game.
	/// </summary>
	public void OnPressPlay() {
		if (numberOfGamesPlayed == 0) {
			StartTutorial();
		} else {
			StartGame();
		}
	}

	/// <summary>
	/// TutorialManager.Begin runs before StartGame, so StartGame sees the tutorial as active and
	/// hides the moves indicator and the pause button.
	/// </summary>
	public void StartTutorial(bool withSoundEffect = true) {
		if (withSoundEffect) {
			PlayUISuccessSound();
		}
		TutorialManager.Instance.Begin();
		StartGame(withSoundEffect: false);
	}
	
	public void StartGame(bool withSoundEffect = true) {
		hasGameStarted = true;
		if (withSoundEffect) {
			PlayDiceButtonSound();
		}
		
		world.SetActive(true);
		// The start button stays disabled until _RestartGame re-enables it, so the game cannot be
		// started twice.
		startButton.enabled = false;

		if (TutorialManager.Instance.isActive) {
			movesIndicator.gameObject.SetActive(false);
			pauseButton.transform.parent.gameObject.SetActive(false);
		}
		
		foreach (AppearFrom af in titleScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Disappear(delay: -1f);
		}
		foreach (FadeIn fi in titleScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Disappear(delay: -1f);
		}
		foreach (ScaleIn si in titleScreen.GetComponentsInChildren<ScaleIn>()) {
			si.Disappear(false, delay: 0f);
		}

		// Only main-canvas elements flagged playOnAwake are shown again when play starts.
		foreach (AppearFrom af in mainCanvas.GetComponentsInChildren<AppearFrom>()) {
			if (!af.playOnAwake) continue;
			af.Appear(false);
		}
		foreach (ScaleIn si in mainCanvas.GetComponentsInChildren<ScaleIn>()) {
			if (!si.playOnAwake) continue;
			si.Appear(delay: -1f);
		}
		foreach (PopIn p in mainCanvas.GetComponentsInChildren<PopIn>()) {
			if (!p.playOnAwake) continue;
			p.Appear(delay: -1f);
		}

		mainCanvas.enabled = true;
		
		analytics.LogScreen("Playing");

		StartCoroutine(ActivatePlayerInput());
	}

	/// <summary>
	/// WaitForSeconds runs on scaled time, so after an unpause this wait stretches while
	/// Time.timeScale climbs back to 1.
	/// </summary>
	IEnumerator ActivatePlayerInput() {
		yield return new WaitForSeconds(0.5f);
		shopManager.StopShopButtonPulsing();
		playerTouchInput.enabled = true;
		if (Dice.Player) {
			Dice.Player.FocusInCamera();
		}
	}
	
	/// <summary>
	/// The restart button is disabled and the game-over screens fade out. After 1 s those screens
	/// are deactivated and the board is cleared. A full board explodes and the restart comes 1.5 s
	/// later; otherwise the items turn to smoke and the restart comes after 1 s.
	/// </summary>
	public void RestartGame() {
		PlayDiceButtonSound();
		
		restartButton.enabled = false;

		foreach (AppearFrom af in gameOverScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Disappear(delay: -1f);
		}

		foreach (FadeIn fi in gameOverScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Disappear(delay: 0.3f);
		}
		foreach (FadeIn fi in blurCanvas.GetComponentsInChildren<FadeIn>()) {
			fi.Disappear(delay: 0.3f);
		}

		DOTween.Sequence().InsertCallback(1f, () => {
			
			gameOverScreen.SetActive(false);
			blurCanvas.gameObject.SetActive(false);

			freeGiftButtonGlow.gameObject.SetActive(false);

			if (Spawner.Instance.IsFull) {
				ExplodeRemainingBoardItems();
				audioSource.PlayOneShot(explosionSound);
				boardExplosion.Play();
				Invoke("_RestartGame", 1.5f);
			} else {
				PlayDiceDespawnSound();
				DespawnRemainingBoardItems();
				Invoke("_RestartGame", 1f);
			}
		});
			
	}

	/// <summary>
	/// Counters and score are reset before the title returns. The spawner is reset before the next
	/// die spawns on the empty board.
	/// </summary>
	void _RestartGame() {
		startButton.enabled = true;
		restartButton.enabled = true;
		
		Reset();
		ShowTitleScreen();
		
		Spawner.Instance.Reset();
		Spawner.Instance.SpawnNextDice();

		shopManager.UpdateShopButton();
	}

	void ExplodeRemainingBoardItems() {
		foreach (Dice die in Spawner.Instance.Dice) {
			die.Explode();
		}
	}
	
	public void DespawnRemainingBoardItems() {
		// The loop runs over an array copy, so the iteration stays valid even if despawning
		// removes entries from Items.
		var items = Spawner.Instance.Items.ToArray();
		foreach (Item item in items) {
			if (item is Dice) {
				(item as Dice).TurnToSmoke();
			}
			if (item is Pickup) {
				(item as Pickup).Despawn();
			}
		}
	}

	/// <summary>
	/// Loads the first scene in the build settings, which also runs Awake again with the saved
	/// prefs.
	/// </summary>
	public void ReloadMainScene() {
		UnityEngine.SceneManagement.SceneManager.LoadScene(0);
	}
	
	public void PlayMatchSound() {
		// Random.Range with int arguments excludes the upper bound, so every clip in the list can
		// be picked.
		audioSource.PlayOneShot(matchSounds[UnityEngine.Random.Range(0, matchSounds.Count)]);
	}
	
	public void PlayDiceDespawnSound() {
		audioSource.PlayOneShot(diceDespawnSound);
	}

	public void PlayFlameSound() {
		audioSource.PlayOneShot(flameSound);
	}
	
	public void PlayComboFlameSound() {
		audioSource.PlayOneShot(comboFlameSound);
	}

	public void PlayUISuccessSound() {
		audioSource.PlayOneShot(uiSuccessSound);
	}

	public void PlayUIErrorSound() {
		audioSource.PlayOneShot(uiErrorSound);
	}

	public void PlayDiceButtonSound() {
		audioSource.PlayOneShot(diceButtonSounds[UnityEngine.Random.Range(0, diceButtonSounds.Count)]);
	}

	/// <summary>
	/// The main clip index is capped at the last clip, while the pickup pitch keeps rising with i.
	/// For example, i = 4 plays at pitch 1.2.
	/// </summary>
	public void PlayComboSound(int i) {
		audioSource.PlayOneShot(comboSounds[Mathf.Min(comboSounds.Count - 1, i)]);
		secondaryAudioSource.pitch = 1 + (0.05f * i);
		secondaryAudioSource.PlayOneShot(comboPickupSound);
	}
	
	public void IncrementMoves() {
		moves++;
	}

	public void IncrementTurns() {
		turns++;
	}
	
	public void ShareScore() {
		PlayDiceButtonSound();

		sharer.Share("Oh my, I got " + ScoreManager.Instance.score + " in #DiceHarder... I bet you can't beat my score!", "Share.png", string.Empty, string.Empty);
	}

	public void ShowLeaderboard() {
		PlayDiceButtonSound();
		ScoreManager.Instance.ShowLeaderboard();
	}

	/// <summary>
	/// Disables the get button and preloads the extra-gift ad. After 0.25 s it creates a fresh
	/// GiftManager and slides the world and the game-over screen away while the gift screens come
	/// in. After another 0.4 s it hides the old views, re-enables the button and lifts the cup.
	/// </summary>
	public void GetFreeGift() {
		gotExtraFreeGift = false;
		PlayDiceButtonSound();
		
		giftPanel.getButton.enabled = false;

		if (FindObjectOfType<AdsManager>()) {
			FindObjectOfType<AdsManager>().LoadExtraGiftAd();
		}

		DOTween.Sequence().InsertCallback(0.25f, () => {
			
			giftManager = Instantiate<GiftManager>(giftManagerPrefab);
			giftManager.gameObject.SetActive(true);
			
			extraGiftButtonGlow.gameObject.SetActive(true);

			world.transform.position = Vector3.zero;
			world.transform.DOMove(new Vector3(-5f, 0f, 5f), 0.4f).SetEase(Ease.OutExpo);

			// The cup is shifted 6.5 units right, then eased to x = 0 and z = 0 while keeping its
			// height.
			giftManager.cupPivot.transform.Translate(Vector3.right * 6.5f);
			giftManager.cupPivot.transform.DOMove(new Vector3(0f, giftManager.cupPivot.transform.position.y, 0f), 0.4f).SetEase(Ease.OutExpo);

			gameOverScreen.GetComponent<RectTransform>().localPosition = Vector2.zero;
			// Both gift screens start one camera pixel width to the right and slide to zero.
			giftManager.giftScreen.localPosition = Vector2.right * Camera.main.pixelWidth;
			giftManager.giftContentScreen.localPosition = Vector2.right * Camera.main.pixelWidth;

			gameOverScreen.GetComponent<RectTransform>().DOLocalMove(Vector2.left * titleScreen.GetComponent<RectTransform>().rect.width, 0.4f).SetEase(Ease.OutExpo);
			giftManager.giftScreen.DOLocalMove(Vector2.zero, 0.4f).SetEase(Ease.OutExpo);
			giftManager.giftContentScreen.DOLocalMove(Vector2.zero, 0.4f).SetEase(Ease.OutExpo);

			DOTween.Sequence().InsertCallback(0.4f, () => {
				world.SetActive(false);
				gameOverScreen.SetActive(false);
				freeGiftButtonGlow.gameObject.SetActive(false);
				giftPanel.getButton.enabled = true;
				giftManager.LiftCup();
			});
		});

		

		analytics.LogScreen("Free Gift");
	}

	/// <summary>
	/// Reverses GetFreeGift: the world and the game-over screen are reactivated and slid back. The
	/// gift instance is destroyed and cleared 0.4 s after the slide starts. The gifts-gotten count
	/// is incremented on each call.
	/// </summary>
	public void ContinueFromFreeGift() {
		PlayDiceButtonSound();

		if (FindObjectOfType<AdsManager>()) {
			FindObjectOfType<AdsManager>().CancelExtraGiftAd();
		}

		numberOfGiftsGotten++;

		world.SetActive(true);
		gameOverScreen.SetActive(true);

		DOTween.Sequence().InsertCallback(0.25f, () => {
			world.transform.position = new Vector3(-5f, 0f, 5f);
			world.transform.DOMove(Vector3.zero, 0.4f).SetEase(Ease.OutExpo);

			gameOverScreen.GetComponent<RectTransform>().localPosition = Vector2.left * titleScreen.GetComponent<RectTransform>().rect.width;
			giftManager.giftScreen.localPosition = Vector2.zero;
			giftManager.giftContentScreen.localPosition = Vector2.zero;

			gameOverScreen.GetComponent<RectTransform>().DOLocalMove(Vector2.zero, 0.4f).SetEase(Ease.OutExpo);
			giftManager.giftScreen.DOLocalMove(Vector2.right * Camera.main.pixelWidth, 0.4f).SetEase(Ease.OutExpo);
			giftManager.giftContentScreen.DOLocalMove(Vector2.right * Camera.main.pixelWidth, 0.4f).SetEase(Ease.OutExpo);

			DOTween.Sequence().InsertCallback(0.4f, () => {
				DestroyImmediate(giftManager.gameObject);
				extraGiftButtonGlow.gameObject.SetActive(false);
				giftManager = null;
			});
		});

		giftPanel.OnGet();
		analytics.LogScreen("Game Over");
		if (FindObjectOfType<AdsManager>()) {
			FindObjectOfType<AdsManager>().LoadEarnGemsAd();
		}
	}

	public void GetExtraFreeGift() {
		PlayDiceButtonSound();

		// The extra-gift button stays disabled after a successful reward. Only the ad failure
		// callback re-enables it.
		giftManager.extraGiftButton.enabled = false;

		// In the editor, or with no AdsManager, the reward is granted straight away without an ad.
		if (FindObjectOfType<AdsManager>() && !Application.isEditor) {
			FindObjectOfType<AdsManager>().ShowExtraGiftAd(() => {
				Debug.Log("WAT!!!!!!");
				Debug.Log(giftManager);
				Debug.Log(giftManager.isActiveAndEnabled);
				Debug.Log(giftManager.gameObject.activeSelf);
				Debug.Log(giftManager.gameObject.activeInHierarchy);
				Debug.Log(giftManager.transform.parent);
				OnExtraGiftReward();
			}, () => {
				giftManager.extraGiftButton.enabled = true;
			});
		} else {
			OnExtraGiftReward();
		}
	}

	void OnExtraGiftReward() {
		StartCoroutine(_OnExtraGiftReward());
	}

	/// <summary>
	/// Waits a frame on each side of the DestroyImmediate, then replaces the gift with a fresh
	/// prefab instance and lifts its cup. gotExtraFreeGift is set before the new instance exists.
	/// </summary>
	IEnumerator _OnExtraGiftReward() {
		yield return new WaitForEndOfFrame();
		gotExtraFreeGift = true;
		DestroyImmediate(giftManager.gameObject);
		yield return new WaitForEndOfFrame();
		giftManager = Instantiate<GiftManager>(giftManagerPrefab);
		giftManager.gameObject.SetActive(true);
		giftManager.LiftCup();

		analytics.LogScreen("Extra Gift");
	}

	/// <summary>
	/// Disables the earn button until the reward is given, or until the ad's failure callback
	/// re-enables it. In the editor, or without ads, the reward is immediate.
	/// </summary>
	public void EarnGems() {
		PlayDiceButtonSound();

		earnGemsButton.enabled = false;

		if (FindObjectOfType<AdsManager>() && !Application.isEditor) {
			FindObjectOfType<AdsManager>().LoadEarnGemsAd();
			FindObjectOfType<AdsManager>().ShowEarnGemsAd(() => {
				OnEarnGemsReward();

			}, () => {
				earnGemsButton.enabled = true;
			});
		} else {
			OnEarnGemsReward();
		}
	}

	/// <summary>
	/// The next earn-gems ad is requested right after this reward is handed out.
	/// </summary>
	void OnEarnGemsReward() {
		StartCoroutine(_EarnGems());
		analytics.LogScreen("Earn Gems");
		StartCoroutine(LoadEarnGemsAd());
	}

	/// <summary>
	/// Grants 20 gems as two steps of 10, swaps the earn panel for the gift panel, and deactivates
	/// the earn panel after half a second.
	/// </summary>
	IEnumerator _EarnGems() {
		yield return new WaitForSeconds(0.15f);

		GraduallyIncrementGems(20);

		giftPanelTransform.gameObject.SetActive(true);
		earnPanelContent.Disappear(false, -1f);
		giftPanelContent.Appear(false);

		yield return new WaitForSeconds(0.5f);

		earnPanelTransform.gameObject.SetActive(false);
	}
	
	public void SetMovesRemaining(int moves, bool unlimited = false) {
		if (!movesIndicator.gameObject.activeInHierarchy) return;
		// There are 13 indicator slots (0 to 12), and lowering a count hides the slot at the old
		// count too, so counts of 13 and above are ignored and the previous count is kept.
		if (movesIndicatorTexts.Count <= moves) return;

		// Example: going from 2 to 5 pops slots 2, 3 and 4 in at x = 36, 54 and 72, each 0.05 s
		// after the previous one.
		if (moves > movesRemaining) {
			int increase = moves - movesRemaining;
			for (int i = 0; i < increase; i++) {
				Text text = movesIndicatorTexts[movesRemaining + i];
				text.transform.DOKill();
				text.transform.localScale = Vector3.one;
				text.transform.localPosition = Vector3.right * 18 * (movesRemaining + i);
				// From() makes the tween run from zero scale up to the scale of one set just
				// above.
				text.transform.DOScale(Vector3.zero, 0.15f).SetDelay(0.05f * i).SetEase(Ease.OutBack).From();
				if (!text.gameObject.activeInHierarchy) {
					text.gameObject.SetActive(true);
				}
			}
		} else {
			int decrease = movesRemaining - moves;
			// The loop runs decrease + 1 times. For example, going from 5 to 3 shrinks and then
			// deactivates slots 5, 4 and 3.
			for (int i = 0; i <= decrease; i++) {
				Text text = movesIndicatorTexts[movesRemaining - i];
				text.transform.DOKill();
				// text is declared inside the loop, so each completion callback deactivates its
				// own slot.
				text.transform.DOScale(Vector3.zero, 0.15f).SetDelay(0.05f * i).SetEase(Ease.InBack).OnComplete(() => {
					text.gameObject.SetActive(false);
				});
			}
		}

		movesRemaining = moves;
	}
	
	/// <summary>
	/// The delay is counted in scaled seconds. The icon rotates only if it is still active when the
	/// delay ends.
	/// </summary>
	public void SetDiceIconRotation(Quaternion rotation, float delay = 0f) {
		StartCoroutine(_SetDiceIconRotation(rotation, delay));
	}
	
	IEnumerator _SetDiceIconRotation(Quaternion rotation, float delay) {
		yield return new WaitForSeconds(delay);
		if (diceIcon.gameObject.activeInHierarchy)
			diceIcon.RotateAsIconTo(rotation);
	}
	
	/// <summary>
	/// Time.timeScale is eased from 1 to 0 over 0.75 s. Input and the pause button are disabled and
	/// the pause screen is shown.
	/// </summary>
	public void PauseGame() {
		paused = true;
		// The tween uses unscaled time so it keeps running while timeScale drops to zero. Resume
		// and Quit kill it through its target, so it cannot end at zero after them.
		DOTween.To((x) => {
			Time.timeScale = x;
		}, 1f, 0f, 0.75f).SetUpdate(true).SetTarget(this);
		
		PlayUISuccessSound();
		playerTouchInput.enabled = false;
		
		pauseScreen.SetActive(true);
		pauseButton.enabled = false;
		
		foreach (AppearFrom af in pauseScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Appear(false);
		}
		foreach (FadeIn fi in pauseScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Appear(false);
		}
	}
	
	/// <summary>
	/// Stops the pause tween and eases time back to 1 over 0.5 s of unscaled time. The pause screen
	/// is deactivated and both buttons are re-enabled after 0.5 s unscaled, so this happens even
	/// while time is still slowed.
	/// </summary>
	public void UnpauseGame() {
		resumeButton.enabled = false;
		paused = false;
		this.DOKill();
		DOTween.To((x) => {
			Time.timeScale = x;
		}, 0f, 1f, 0.5f).SetUpdate(true);

		PlayDiceButtonSound();
		StartCoroutine(ActivatePlayerInput());
		
		foreach (AppearFrom af in pauseScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Disappear(delay: -1f);
		}
		foreach (FadeIn fi in pauseScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Disappear(delay: -1f);
		}

		DOTween.Sequence().SetUpdate(true).InsertCallback(0.5f, () => {
			pauseScreen.SetActive(false);
			pauseButton.enabled = true;
			resumeButton.enabled = true;
		});
	}

	/// <summary>
	/// Restores time the same way as UnpauseGame, stops tutorial hints when the tutorial is active,
	/// and then ends the game. Closing the pause screen is scheduled on scaled time, so it waits
	/// while timeScale ramps back up.
	/// </summary>
	public void QuitGame() {
		paused = false;
		this.DOKill();
		DOTween.To((x) => {
			Time.timeScale = x;
		}, 0f, 1f, 0.5f).SetUpdate(true);
		PlayDiceButtonSound();

		pauseButton.enabled = true;

		if (TutorialManager.Instance.isActive) {
			TutorialManager.Instance.movementArrows.Stop();
		}
		
		foreach (AppearFrom af in pauseScreen.GetComponentsInChildren<AppearFrom>()) {
			af.Disappear(delay: -1f);
		}
		foreach (FadeIn fi in pauseScreen.GetComponentsInChildren<FadeIn>()) {
			fi.Disappear(delay: -1f);
		}

		DOTween.Sequence().InsertCallback(0.5f, () => {
			pauseScreen.SetActive(false);
		});

		if (TutorialManager.Instance.isActive) {
			FindObjectOfType<CalloutManager>().DismissTutorial();
		}
		BecomeGameOver();
	}

	/// <summary>
	/// The new mode is saved to prefs and applied by refreshing the background after its ongoing
	/// transition is stopped.
	/// </summary>
	public void ToggleDarkMode() {
		PlayUISuccessSound();
		Background.Instance.darkMode = !Background.Instance.darkMode;

		darkModeMoonIcon.gameObject.SetActive(!Background.Instance.darkMode);
		darkModeSunIcon.gameObject.SetActive(Background.Instance.darkMode);

		PlayerPrefsX.SetBool("DarkMode", Background.Instance.darkMode);

		Background.Instance.StopTransitioning();
		Background.Instance.Refresh(true, true, 0.1f, false);
	}

	public void IncrementGems(int amount = 1, bool animated = false) {
		gems += amount;
		gemsText.text = gems.ToString();

		// The saved value is capped at 9999 while the in-memory count and the label are not.
		PlayerPrefs.SetInt("Gems", Mathf.Min(gems, 9999));
		if (animated)
			gemIndicator.DOPunchScale(Vector3.one * 0.1f, 0.1f, 1, 0.5f);
	}

	/// <summary>
	/// Nothing here stops gems going below zero. The next Awake resets a negative saved value to 0.
	/// </summary>
	public void DecrementGems(int amount) {
		gems -= amount;
		gemsText.text = gems.ToString();
		
		PlayerPrefs.SetInt("Gems", gems);
	}

	/// <summary>
	/// The amount is split into steps 0.1 s apart. For example, 25 with steps of 10 gives ceil(2.5)
	/// = 3 steps of 10, 10 and 5, and 50 gives five steps of 10.
	/// </summary>
	public void GraduallyIncrementGems(int amount, int amountPerIncrement = 10) {
		StartCoroutine(_GraduallyIncrementGems(amount, amountPerIncrement));
	}

	IEnumerator _GraduallyIncrementGems(int amount, int amountPerIncrement) {
		int numberOfIncrements = Mathf.CeilToInt((float)amount / amountPerIncrement);
		for (int i = 1; i <= numberOfIncrements; i++) {
			int increment = i == numberOfIncrements ? amount - amountPerIncrement * (i - 1) : amountPerIncrement;
			// Each step plays the gem sound on the first AudioSource and punches the gem indicator
			// through IncrementGems.
			GetComponent<AudioSource>().PlayOneShot(gemSound);
			IncrementGems(increment, true);
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// In the editor, shopManager.allowGemCreditInEditor makes every amount affordable.
	/// </summary>
	public bool CanAfford(int amount) {
		if (Application.isEditor && shopManager.allowGemCreditInEditor) return true;
		return gems >= amount;
	}

	/// <summary>
	/// Hides the shadows of the dice present when it is called.
	/// </summary>
	public void IncreasePerformance() {
		increasedPerformance = true;
		foreach (Dice d in Spawner.Instance.Dice) {
			d.shadow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The accepted flag is saved as soon as the button is pressed. LikeUs, FollowUs and RateUs
	/// each open their page in another app, then grant the PR reward through EarnPRGems.
	/// </summary>
	public void LikeUs() {
		Application.OpenURL("fb://page/000000000000000");

		PlayerPrefsX.SetBool("HasLikedUs", true);
		StartCoroutine(EarnPRGems(likeUsPanelContent, likeUsPanelTransform));
	}

	public void FollowUs() {
		Application.OpenURL("twitter://user?user_id=000000000000000000");

		PlayerPrefsX.SetBool("HasFollowedUs", true);
		StartCoroutine(EarnPRGems(followUsPanelContent, followUsPanelTransform));
	}

	public void RateUs() {
		Application.OpenURL("market://details?id=" + Application.bundleIdentifier);

		PlayerPrefsX.SetBool("HasRatedUs", true);
		StartCoroutine(EarnPRGems(rateUsPanelContent, rateUsPanelTransform));
	}

	/// <summary>
	/// Waits a frame and then half a second, grants 50 gems in five steps, swaps the chosen PR
	/// panel for the gift panel, and deactivates the PR panel 0.5 s later.
	/// </summary>
	IEnumerator EarnPRGems(AppearFrom panelContent, Transform panelTransform) {
		yield return new WaitForEndOfFrame();

		yield return new WaitForSeconds(0.5f);

		GraduallyIncrementGems(50);

		giftPanelTransform.gameObject.SetActive(true);
		panelContent.Disappear(false, -1f);
		giftPanelContent.Appear(false);

		yield return new WaitForSeconds(0.5f);

		panelTransform.gameObject.SetActive(false);
	}
}
