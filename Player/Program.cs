// The start: does the Unity player's part for the game (DESIGN.md): registers the scenes, loads
// one, runs frames, and reads the device stand-in's commands from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

public static class Program
{
	public static int Main(string[] args)
	{
		string scene = "Main";
		bool noInput = false;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--config": Scenes.ConfigPath = args[++i]; break;
				case "--data": Scenes.DataPath = args[++i]; break;
				case "--debug": Debug.isDebugBuild = true; break;
				case "--device": SystemInfo.deviceUniqueIdentifier = args[++i]; break;
				case "--friends": Facebook.Unity.FB.Friends.AddRange(args[++i].Split(',')); break;
				case "--scene": scene = args[++i]; break;
				case "--no-input": noInput = true; break;
				default: System.Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		Scenes.Setup();
		SceneManager.LoadScene(scene);

		if (noInput)
		{
			bool started = false;
			App.OnStart += () => started = true;
			bool ok = Engine.RunUntil(() => started, 120f);
			// A bot run plays its levels and quits by itself.
			if (ok && App.Config.BotManagerConfig.Active)
				return Engine.RunUntil(() => Engine.QuitRequested, 3600f) ? Engine.ExitCode : 1;
			Engine.Run(60);
			Commands.Screen(System.Console.Out);
			return ok ? 0 : 1;
		}

		Engine.Run(2);
		string line;
		while (!Engine.QuitRequested && (line = System.Console.In.ReadLine()) != null)
		{
			if (!Commands.Run(line.Trim(), System.Console.Out))
				break;
		}
		return Engine.ExitCode;
	}
}
