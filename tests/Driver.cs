using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as `dotnet run` does, on a fresh data folder, and drives it with the start's commands.
public class Driver : IDisposable
{
	public readonly string DataPath;
	public readonly StringWriter Log = new StringWriter();
	public GamePlayer Player;
	readonly TextWriter error = Console.Error;

	public Driver(int gamesPlayed = -1, int seed = 1, bool editor = false)
	{
		DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Console.SetError(Log);
		if (gamesPlayed >= 0)
		{
			Application.persistentDataPath = DataPath;
			PlayerPrefs.SetInt("GamesPlayed", gamesPlayed);
		}
		Launch(seed, editor);
	}

	// Starts the game again on the same data folder, as a second launch would.
	public void Launch(int seed = 1, bool editor = false)
	{
		Player = new GamePlayer(DataPath, seed, editor);
		Player.Wait(1.5f);
	}

	public string Run(params string[] commands)
	{
		foreach (string command in commands) Player.Execute(command);
		return Player.View();
	}

	// Presses a button on screen without the second of frames that Run's click adds.
	public void Click(string name) { Player.Buttons().First(b => b.name == name).Click(); }

	public T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	public void Dispose()
	{
		Console.SetError(error);
		Assert.Empty(Engine.Exceptions.Select(e => e.ToString()));
		try { Directory.Delete(DataPath, true); } catch (IOException) { }
	}
}
