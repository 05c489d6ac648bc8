// Stand-in for the Unity player (the engine's executable): not Unity's code. It does the host's
// part and no more: it opens the first scene, the game's SponsorScreen (or the scene named), with
// an object holding the game's EkapeliInitializer, runs the frame loop until Application.Quit or
// the number of frames given on the command line, passes on the user's input lines (InputLines)
// between frames, and prints the log (the engine stand-in writes it to the console). The user's
// config folder (XDG_CONFIG_HOME) is <data folder>/config, where the game keeps its settings.
// --seed N seeds UnityEngine.Random, so that a run's random choices (a level's trials) repeat.
//
// usage: UnityPlayer [frames] [--scene NAME] [--realtime] [--seed N]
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
            return Run(args, Console.In);
        }

        /// <summary>The player with the user's input lines from that reader.</summary>
        public static int Run(string[] args, TextReader input)
        {
            int frames = int.MaxValue;
            string scene = "SponsorScreen";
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
                else if (args[i] == "--seed" && i + 1 < args.Length)
                {
                    UnityEngine.Random.InitState(int.Parse(args[++i]));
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
            // The scene's first object holds the initializer. As in Unity, where all of a scene's
            // objects exist before the first Awake, it wakes first and finds the objects of the
            // scene's held form (Resources/Scenes/<scene>.prefab.json), which wake after it.
            Engine.SceneBuilders[scene] = first =>
            {
                GameObject start = new GameObject(initializer.Name);
                start.SetActive(false);
                start.AddComponent(initializer);
                GameObject form = Resources.Load<GameObject>("Scenes/" + scene);
                GameObject objects = form != null ? UnityEngine.Object.Instantiate(form, start.transform) : null;
                start.SetActive(true);
                if (objects != null)
                {
                    objects.name = form.name;
                    objects.transform.SetParent(null);
                }
            };
            Engine.OpenScene(scene);
            Engine.SceneBuilders.Remove(scene);
            InputLines lines = new InputLines(input);
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                lines.ApplyNext();
                Engine.Run(1);
            }
            Debug.Log("Player stopped after " + Time.frameCount + " frames in the scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            return Engine.ExitCode;
        }
    }
}
