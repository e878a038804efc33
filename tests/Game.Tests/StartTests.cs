/*
 * Starts the host program and runs four engine frames while every log message is recorded. It then
 * checks that the splash logged its start and loading progress, and that it gave way to the
 * GameFlow scene with the Splash object gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashStartsAndLoadsGameFlow()
        {
            List<string> log = new List<string>();
            Application.LogCallback record = (text, stack, type) => log.Add(text);
            Application.logMessageReceived += record;
            try
            {
                Host.Program.Start();
                EngineLoop.Run(4);
            }
            finally
            {
                // Removed in finally so the handler never outlives the test, even if start-up
                // throws.
                Application.logMessageReceived -= record;
            }
            Assert.Contains("[Profiling] Splash Start", log);
            Assert.Contains("Loading 90%", log);
            Assert.Equal("GameFlow", SceneManager.GetActiveScene().name);
            Assert.Null(GameObject.Find("Splash"));
        }
    }
}
