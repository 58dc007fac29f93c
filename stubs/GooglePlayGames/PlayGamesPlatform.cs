// Stand-in for the Google Play Games plug-in: sign-in always succeeds and the leaderboards live in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesPlatform : ISocialPlatform {
		public static bool DebugLogEnabled { get; set; }

		public static readonly Dictionary<string, List<long>> ReportedScores = new Dictionary<string, List<long>>();

		static PlayGamesPlatform instance;

		public static PlayGamesPlatform Instance {
			get { return instance ?? (instance = new PlayGamesPlatform()); }
		}

		PlayGamesPlatform() {}

		public static PlayGamesPlatform Activate() {
			Social.Active = Instance;
			Debug.Log("[play games] activated");
			return Instance;
		}

		public void Authenticate(Action<bool, string> callback) {
			Debug.Log("[play games] signed in");
			callback?.Invoke(true, null);
		}

		public void ReportScore(long score, string board, Action<bool> callback) {
			if (!ReportedScores.TryGetValue(board, out List<long> scores)) {
				ReportedScores[board] = scores = new List<long>();
			}
			scores.Add(score);
			Debug.Log("[leaderboard] " + board + ": reported " + score);
			callback?.Invoke(true);
		}

		/// <summary>
		/// This stub only logs the scores, highest first; the real plug-in opens the leaderboard
		/// screen.
		/// </summary>
		public void ShowLeaderboardUI(string leaderboardId) {
			List<long> scores;
			if (!ReportedScores.TryGetValue(leaderboardId, out scores) || scores.Count == 0) {
				Debug.Log("[leaderboard] " + leaderboardId + ": no scores");
				return;
			}
			Debug.Log("[leaderboard] " + leaderboardId + ": " + string.Join(", ", scores.OrderByDescending(s => s)));
		}
	}
}
