// Stand-in for the Google Analytics plug-in: screen views are logged, nothing is sent.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour {
	public void LogScreen(string title) {
		Debug.Log("[analytics] screen " + title);
	}
}
