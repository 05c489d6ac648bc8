// Stand-in for the Unity player (the engine's executable): not Unity's code. It does the host's
// part and no more: it opens the first scene, whose one object holds the game's
// EkapeliInitializer, runs the frame loop until Application.Quit or the number of frames given on
// the command line, and prints the log (the engine stand-in writes it to the console). The user's
// config folder (XDG_CONFIG_HOME) is <data folder>/config, where the game keeps its settings.
//
// usage: UnityPlayer [frames] [--scene NAME] [--realtime]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace UnityPlayer
{
    public static class Program
    {
        private const string FirstSceneObject = "QuateVia.EkapeliInitializer, QuateVia";

        public static int Main(string[] args)
        {
            int frames = int.MaxValue;
            string scene = "Main";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--scene" && i + 1 < args.Length)
                {
                    scene = args[++i];
                }
                else if (args[i] == "--realtime")
                {
                    Engine.RealTime = true;
                }
                else
                {
                    frames = int.Parse(args[i]);
                }
            }

            Type initializer = Type.GetType(FirstSceneObject);
            if (initializer == null)
            {
                Console.Error.WriteLine("The game's first scene object is not in the build: " + FirstSceneObject);
                return 1;
            }
            // The game keeps its settings and data in the user's config folder on a desktop
            // player (DataStorage on Linux: ApplicationData, i.e. $XDG_CONFIG_HOME): the player
            // gives it one under the application's data folder, beside persistentDataPath (.NET
            // names the folder only if it exists, as a user's ~/.config does).
            string configHome = Path.Combine(Engine.DataRoot, "config");
            Directory.CreateDirectory(configHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            // The game's servers (and the error reports of ErrorLog) go to this machine unless
            // QUATEVIA_SERVER_ADDRESS says otherwise: where the server stand-in listens by default.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("QUATEVIA_SERVER_ADDRESS")))
            {
                Environment.SetEnvironmentVariable("QUATEVIA_SERVER_ADDRESS", "http://127.0.0.1:8080");
            }
            Engine.OpenScene(scene);
            new GameObject(initializer.Name).AddComponent(initializer);
            Engine.Run(frames);
            Debug.Log("Player stopped after " + Time.frameCount + " frames");
            return Engine.ExitCode;
        }
    }
}
