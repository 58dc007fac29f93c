/*
 * Runs the game without a screen. The constructor resets static state, registers the two scene
 * builders and loads the first scene. Execute turns each text command into a button click, key
 * hold or gesture, then moves simulated time forward through Wait. View reads the live objects
 * back as text: Buttons and Texts keep only what Shown counts as visible, and Board lays out the
 * Spawner's grid. Each query looks the objects up again with FindObjectsOfType, so nothing found
 * is kept between commands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

// Plays the Unity player's part: loads the scenes, runs frames on simulated time, performs the typed
// commands and prints what the screen would show.
public class GamePlayer
{
	// Frame length in seconds; when unset, 1 / Application.targetFrameRate (60 before the game sets it).
	public float? FrameSeconds;

	public GamePlayer(string dataPath, int seed = 0, bool editor = false)
	{
		// Engine, ad and combo state is static, so it is cleared before seeding and loading; a
		// second player in the same process then does not start from the first one's counters.
		Engine.Reset();
		GoogleMobileAds.Api.RewardBasedVideoAd.Relaunch();
		Dice.comboMultiplier = Dice.numberOfCombosMade = 0;
		UnityEngine.Random.InitState(seed);
		Application.isEditor = editor;
		Application.persistentDataPath = dataPath;
		// Layer numbers are registered before any scene is built or loaded.
		LayerMask.Layers["Dice"] = 8;
		LayerMask.Layers["WhiteDice"] = 9;
		Engine.RegisterScene("Loader", Scenes.BuildLoader);
		Engine.RegisterScene("Main Scene", Scenes.BuildMain);
		// Scene index 0 is loaded before the constructor returns, so View can read it at once.
		Engine.LoadSceneNow(0);
	}

	public void Wait(float seconds)
	{
		// Steps whole frames until the simulated time reaches the target. The 1e-4 slack keeps
		// float rounding from adding a frame: sixty frames of 1/60 s may sum to 0.99998, and that
		// stops the loop at 60. Zero or negative seconds run no frame.
		for (float t = 0; t < seconds - 1e-4f; )
		{
			// The frame length is read again on each pass, so a change the game makes to
			// targetFrameRate during a wait applies from the next frame.
			float frame = FrameSeconds ?? 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
			Engine.RunFrame(frame);
			t += frame;
		}
	}

	// Performs one command and returns false for quit; every command but wait is followed by a second of frames.
	public bool Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		// The arguments are joined again with single spaces, so "click  Earn   Gems" gives rest
		// "Earn Gems".
		string rest = string.Join(" ", words.Skip(1));
		switch (words[0])
		{
		case "quit":
			return false;
		case "wait":
			// Parsing with the invariant culture makes "0.5" half a second in any locale.
			// Returning here skips the trailing one-second wait.
			Wait(float.Parse(rest, CultureInfo.InvariantCulture));
			return true;
		case "click":
			int n = 1;
			// A trailing integer picks the n-th matching button, counted from 1, and is removed
			// from the name, so "click Restart 2" looks for the second Restart. It counts only
			// when there are at least two arguments, which means "click 2" looks for a button
			// named "2". TryParse leaves n at 0 when it fails, so n is set back to 1.
			if (words.Length > 2 && int.TryParse(words.Last(), out n)) rest = string.Join(" ", words.Skip(1).Take(words.Length - 2));
			else n = 1;
			// Instantiated copies carry a "(Clone)" suffix, so both spellings match. Matches are
			// counted in the order FindObjectsOfType returns them.
			Button button = Buttons().Where(b => b.name == rest || b.name == rest + "(Clone)").Skip(n - 1).FirstOrDefault();
			if (button == null) Console.Error.WriteLine("no button " + rest);
			else button.Click();
			break;
		case "key":
			Input.HoldKey(rest);
			break;
		case "tap":
			Gesture<TapGesture>().Tap();
			break;
		case "hold":
			Gesture<LongPressGesture>().LongPress();
			break;
		case "flick":
			Gesture<FlickGesture>().Flick(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
			break;
		default:
			// An unknown command returns before the one-second wait, so no time passes.
			Console.Error.WriteLine("unknown command: " + line);
			return true;
		}
		Wait(1f);
		return true;
	}

	static T Gesture<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectOfType<PlayerTouchInput>().GetComponent<T>();
	}

	// A widget is on the screen while it is active, its canvas enabled, it is not scaled away and it
	// lies inside the screen.
	static bool Shown(Component c)
	{
		if (!c.gameObject.activeInHierarchy) return false;
		// A disabled canvas anywhere up the parent chain hides the widget, not only the nearest
		// canvas.
		if (c.GetComponentsInParentAll<Canvas>().Any(canvas => !canvas.enabled)) return false;
		Vector3 p = c.transform.position, s = c.transform.lossyScale;
		if (Mathf.Abs(s.x) < 0.01f || Mathf.Abs(s.y) < 0.01f) return false;
		// The world position is compared with the screen in pixels, with one pixel of slack on
		// each side; a widget at x = -50 counts as hidden.
		return p.x >= -1 && p.x <= Screen.width + 1 && p.y >= -1 && p.y <= Screen.height + 1;
	}

	public IEnumerable<Button> Buttons()
	{
		return UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.isActiveAndEnabled && b.interactable && Shown(b));
	}

	public IEnumerable<Text> Texts()
	{
		// Texts faded to an alpha of 0.01 or less are left out.
		return UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled && t.color.a > 0.01f && Shown(t));
	}

	public string View()
	{
		var view = new StringBuilder();
		MainLoader loader = UnityEngine.Object.FindObjectOfType<MainLoader>();
		// Progress prints as a whole percentage: a fillAmount of 0.456 prints 46%.
		if (loader) view.AppendLine("loading: " + Mathf.RoundToInt(loader.progressFill.fillAmount * 100) + "%");
		view.AppendLine("buttons: " + string.Join(", ", Buttons().Select(b => b.name.Replace("(Clone)", ""))));
		// Texts with the same name and plain text fold into one line with a count, so three "Move:
		// •" texts print as "Move: • (x3)".
		foreach (var group in Texts().GroupBy(t => t.name + ": " + Plain(t.text)))
			view.AppendLine(group.Count() > 1 ? group.Key + " (x" + group.Count() + ")" : group.Key);
		if (Camera.main) view.AppendLine("background: #" + ColorUtility.ToHtmlStringRGB(Camera.main.backgroundColor));
		Spawner spawner = UnityEngine.Object.FindObjectOfType<Spawner>();
		if (spawner && spawner.board.gameObject.activeInHierarchy) view.Append(Board(spawner));
		return view.ToString();
	}

	static string Plain(string text)
	{
		var plain = new StringBuilder();
		foreach (char c in Regex.Replace(text, "<[^>]*>", "").Replace("\n", " "))
			plain.Append(c >= '\ue000' && c <= '\uf8ff' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
		// Splitting and joining again collapses runs of spaces and trims both ends.
		return string.Join(" ", plain.ToString().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
	}

	// The board from above: die faces, (n) the player's die, g a gem, * a star, . an empty cell.
	static string Board(Spawner spawner)
	{
		var board = new StringBuilder();
		Board b = spawner.board;
		Transform firstTile = b.transform.childCount > 0 ? b.transform.GetChild(0) : null;
		Dice player = Dice.Player;
		board.AppendLine("board: " + (firstTile ? firstTile.GetComponent<MeshRenderer>().sharedMaterial.name : "-")
			+ ", player die: " + (player ? player.activeTheme.defaultMaterial.name : "-"));
		// Rows run from the top down and columns from left to right. A width of 5 gives x from -2
		// to 2 and a width of 4 gives -1 to 2; a height of 4 gives y from 2 down to -1. Each cell
		// is three characters wide, and trailing spaces are trimmed from each row.
		for (int y = b.height / 2; y > -Mathf.CeilToInt(b.height / 2f); y--)
		{
			var row = new StringBuilder();
			for (int x = -Mathf.CeilToInt(b.width / 2f) + 1; x <= b.width / 2; x++)
			{
				Item item = spawner.ItemAt(new Vector2(x, y));
				string cell = item is Dice d ? (d == player ? "(" + d.Value + ")" : " " + d.Value + " ") : item is Gem ? " g " : item is Star ? " * " : " . ";
				row.Append(cell);
			}
			board.AppendLine(row.ToString().TrimEnd());
		}
		return board.ToString();
	}
}

static class ComponentParents
{
	public static IEnumerable<T> GetComponentsInParentAll<T>(this Component c)
	{
		// Yields matching components from the component's own object and from every ancestor up to
		// the root. The search is lazy and runs only as the result is enumerated.
		for (Transform t = c.transform; t != null; t = t.parent)
			foreach (T found in t.GetComponents<T>()) yield return found;
	}
}
