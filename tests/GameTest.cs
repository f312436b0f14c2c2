using System;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test starts the game's scene (the example's own) with a fresh saved-data file.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string PrefsPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");
        protected GameScene Scene;

        protected GameScene StartGame(string serverUrl = null)
        {
            Scene = GameScene.Start(PrefsPath, serverUrl);
            return Scene;
        }

        /// <summary>
        /// Quits and starts the game again on the same saved data.
        /// </summary>
        protected GameScene Restart(string serverUrl = null)
        {
            Scene.Quit();
            return StartGame(serverUrl);
        }

        protected void Tap(string handler, string argument = null)
        {
            Assert.True(Scene.Tap(handler, argument), "no active button for " + handler);
        }

        /// <summary>
        /// The developer panel opens after ten taps; its tools are buttons on it.
        /// </summary>
        protected void TapDeveloper(int times)
        {
            for (int i = 0; i < times; i++)
            {
                Tap("UIDeveloperCanvas.ClickForOpenDeveloperPanel");
            }
        }

        protected void TapDeveloperTool(string tool)
        {
            TapDeveloper(10);
            Tap("UIDeveloperCanvas." + tool);
        }

        /// <summary>
        /// Merges the first word's field (bottom line A B A . . D C, E over the C) up to E on the bottom line.
        /// </summary>
        protected void MergeFirstWord()
        {
            Scene.Drag(-2.34f, -4.2f, -2.34f, -3.42f, -0.78f, -3.42f, -0.78f, -4.2f);
            Scene.Drag(-1.56f, -4.2f, -0.78f, -4.2f);
            Scene.Drag(2.34f, -3.42f, 0.78f, -3.42f);
            Scene.Drag(-0.78f, -4.2f, -0.78f, -3.42f, 2.34f, -3.42f, 2.34f, -4.2f);
            Scene.Drag(1.56f, -4.2f, 2.34f, -4.2f);
        }

        protected static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public virtual void Dispose()
        {
            Assert.Empty(Engine.Exceptions);
            File.Delete(PrefsPath);
        }
    }
}
