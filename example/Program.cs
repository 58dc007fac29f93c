using System;
using System.IO;

// The start: `dotnet run -- [--data DIR] [--seed N] [--editor]`, then one command a line
// (click NAME [N], key KEY, tap, hold, flick X Y, wait SECONDS, quit); the view is printed after each.
public static class Program
{
	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dice-game");
		int seed = Environment.TickCount;
		bool editor = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data") data = args[++i];
			else if (args[i] == "--seed") seed = int.Parse(args[++i]);
			else if (args[i] == "--editor") editor = true;
		}
		var player = new GamePlayer(data, seed, editor);
		Console.Write(player.View());
		player.Wait(1f);
		Console.Write(player.View());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			if (!player.Execute(line)) break;
			Console.Write(player.View());
		}
		return 0;
	}
}
