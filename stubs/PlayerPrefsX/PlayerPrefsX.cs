// Stand-in for the PlayerPrefsX helper script: bools, int arrays and Vector2s kept in PlayerPrefs.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class PlayerPrefsX {
	public static bool GetBool(string key, bool defaultValue = false) {
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) != 0 : defaultValue;
	}

	public static void SetBool(string key, bool value) {
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	public static int[] GetIntArray(string key) {
		string text = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : "";
		if (text.Length == 0) return new int[0];
		return text.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
	}

	public static int[] GetIntArray(string key, int defaultValue, int defaultSize) {
		if (PlayerPrefs.HasKey(key)) return GetIntArray(key);
		return Enumerable.Repeat(defaultValue, defaultSize).ToArray();
	}

	public static void SetIntArray(string key, int[] values) {
		PlayerPrefs.SetString(key, string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))));
	}

	public static Vector2 GetVector2(string key, Vector2 defaultValue) {
		if (!PlayerPrefs.HasKey(key)) return defaultValue;
		string[] parts = PlayerPrefs.GetString(key).Split(',');
		float x, y;
		if (parts.Length != 2
			|| !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			|| !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
			return defaultValue;
		}
		return new Vector2(x, y);
	}

	public static void SetVector2(string key, Vector2 value) {
		PlayerPrefs.SetString(key, value.x.ToString("R", CultureInfo.InvariantCulture) + "," + value.y.ToString("R", CultureInfo.InvariantCulture));
	}
}
