// Stand-in for the game, a host program that can't be had here. It records the exe it was started as, the folder
// it was started in and its arguments, one line a start in game.log in that folder, and prints the same line.
using System;
using System.IO;
using System.Reflection;

class Program
{
	static void Main(string[] args)
	{
		string line = Path.GetFileName(Assembly.GetEntryAssembly().Location) + "\t" + Environment.CurrentDirectory + "\t" + string.Join("\t", args);
		File.AppendAllText("game.log", line + Environment.NewLine);
		Console.WriteLine(line);
	}
}
