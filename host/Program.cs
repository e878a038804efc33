using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public const string FirstScene = "Splash";

        public static int Main(string[] args)
        {
            int frames = 600;
            if (args.Length > 0 && !int.TryParse(args[0], out frames))
            {
                Console.Error.WriteLine("usage: Host [frames]");
                return 2;
            }
            Start();
            EngineLoop.Run(frames);
            PlayerPrefs.Save();
            return 0;
        }

        public static void Start()
        {
            EngineLoop.Reset();
            Scenes.RegisterAll();
            SceneManager.LoadScene(FirstScene);
        }
    }
}
