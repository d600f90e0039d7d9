// The start: builds the game's scenes on the engine stand-in and runs the player loop on standard input.
// SOROBAN_SERVER is the server stand-in's base URL (default http://127.0.0.1:5080/).
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Register();
		Scenes.Boot(Environment.GetEnvironmentVariable("SOROBAN_SERVER") ?? "http://127.0.0.1:5080/");
		Engine.RunFor(0.02f); // the first frame loads "main"
		RunTools(args);
		Engine.Run(Console.In);
	}

	// The developer tools, by argument, on the running game: seqgen writes sample sequences to a file, stress runs the
	// stress loop against the server.
	public static void RunTools(string[] args)
	{
		if (Array.IndexOf(args, "seqgen") >= 0)
			new SeqGenerator().Start();
		if (Array.IndexOf(args, "stress") >= 0)
			Utils.TestHelper.RunTestTask();
	}
}
