// Stand-in for the Unity player (the engine's executable): not Unity's code. It does the host's
// part and no more: it opens the first scene, whose one object holds the game's
// EkapeliInitializer, runs the frame loop until Application.Quit or the number of frames given on
// the command line, and prints the log (the engine stand-in writes it to the console).
//
// usage: UnityPlayer [frames] [--scene NAME] [--realtime]
using System;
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
            Engine.OpenScene(scene);
            new GameObject(initializer.Name).AddComponent(initializer);
            Engine.Run(frames);
            Debug.Log("Player stopped after " + Time.frameCount + " frames");
            return Engine.ExitCode;
        }
    }
}
