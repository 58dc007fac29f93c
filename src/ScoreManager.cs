/*
 * Keeps the current score and its on-screen text, and stores the best score in PlayerPrefs.
 * Outside the editor it signs in to Google Play Games for leaderboard display and score reports.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GooglePlayGames;

public class ScoreManager : MonoBehaviour {
	public Text scoreText;

	public string appleLeaderboardID;
	public string androidLeaderboardID;
	[HideInInspector]
	public bool gotNewBest;

	public Color newBestColor = new Color (248f / 255f, 218f / 255f, 49f / 255f, 255f);

	public int score { get; private set; }
	public int bestScore { 
		get {
			// PlayerPrefs.GetInt returns 0 when the key has never been set.
			return PlayerPrefs.GetInt ("BestScore");
		}
		set {
			PlayerPrefs.SetInt ("BestScore", value);
		}
	}

	public static ScoreManager Instance {
		get {
			// Searched by name on every access, so the scene needs an object named exactly
			// ScoreManager.
			return GameObject.Find ("ScoreManager").GetComponent<ScoreManager> ();
		}
	}

	void Awake () {

		if (Application.isEditor)
			return;
		
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate ();
		// Logs the error string whether or not sign-in succeeded.
		PlayGamesPlatform.Instance.Authenticate((success, error) => Debug.Log ("Play Games Authentication: " + error));
	}

	public void IncreaseScore (int amount) {
		score += amount;
		UpdateScoreText();
	}

	public void ResetScore (bool animated = true) {
		score = 0;
		gotNewBest = false;
		scoreText.color = Color.white;
		UpdateScoreText(animated);
	}

	void UpdateScoreText (bool animated = true) {
		scoreText.text = score.ToString ();
		if (animated == true)
			scoreText.transform.DOPunchScale (Vector3.one * 0.25f, 0.3f, 2, 1);
	}

	public void ShowLeaderboard () {
		if (Application.isEditor)
			return;

		PlayGamesPlatform.Instance.ShowLeaderboardUI(androidLeaderboardID);
	}

	public void ReportScore () {
		if (Application.isEditor)
			return;

		Social.ReportScore(score, androidLeaderboardID, null);
	}

	public void OnNewBest () {
		// Stops running score tweens without completing them, so the shrink-and-recolour starts
		// from the current scale.
		scoreText.transform.DOKill (false);
		scoreText.transform.DOScale (0, 0.1f).SetEase (Ease.InSine).SetDelay (0.4f).OnComplete (() => {
			scoreText.color = newBestColor;
			scoreText.transform.DOScale(1, 0.1f).SetEase(Ease.OutSine).SetDelay(0.45f);
		});
	}
}
