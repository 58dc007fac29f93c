// Stand-in for Unity's Social API: scores go to whichever platform was made active (Play Games here).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
	public interface ISocialPlatform {
		void ReportScore(long score, string board, Action<bool> callback);
	}
}

namespace UnityEngine {
	public static class Social {
		public static ISocialPlatform Active { get; set; }

		public static void ReportScore(long score, string board, Action<bool> callback) {
			if (Active == null) {
				Debug.Log("[social] no platform active: score " + score + " for " + board + " not reported");
				callback?.Invoke(false);
				return;
			}
			Active.ReportScore(score, board, callback);
		}
	}
}
