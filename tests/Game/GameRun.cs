using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxteTia.Aeternum;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

// One game at a time: the game and engine keep static state (Engine.Instance, the managers), and there is one GraphicsDevice.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Sound first (the game, then the audio tests): once any game or engine is disposed, MonoGame's OpenAL cannot start again in this process.
[assembly: TestCollectionOrderer("IxteTia.Tests.Game.GameCollectionFirst", "Aeternum.Tests")]

namespace IxteTia.Tests.Game
{
    /// <summary>The real game, started once for the "Game" collection (one frame, never drawn); the tests step what they need themselves.</summary>
    public sealed class GameRun : IDisposable
    {
        /// <summary>
        /// The keyboard's private static list of held keys; Hold writes into it directly.
        /// </summary>
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        internal readonly UndrawnGame Game;

        /// <summary>Where the save device keeps options.xml and records.xml for this run (a fresh folder: a first start, but for the
        /// save below).</summary>
        public readonly string SaveFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aeternum-tests-" + Environment.ProcessId);

        public GameRun()
        {
            // Set before the game is created, so the save device uses SaveFolder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            // A save for the start to load through the save device, whichever test presses start: an option and a record no play touches.
            var folder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(SaveFolder, "Aeternum")).FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "options.xml"), "<Options>\n  <GoldenUnlocked>true</GoldenUnlocked>\n</Options>");
            // Put in the table only long enough to serialise the whole table to the file. It is
            // then reset in memory, so only loading the save can bring it back.
            ScoreManager.Records[(int)GameMode.Pacifist][3][0] = new ScoreRecord { Name = "Saved", Score = 1 };
            using (var file = System.IO.File.Create(System.IO.Path.Combine(folder, "records.xml")))
                new System.Xml.Serialization.XmlSerializer(typeof(RecordList)).Serialize(file, ScoreManager.Records);
            ScoreManager.Records[(int)GameMode.Pacifist][3][0] = new ScoreRecord();
            Game = new UndrawnGame();
            Game.RunOneFrame();
            // Under Xvfb the window may never get the focus; the engine gives input only to an active game.
            var platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, true);
        }

        /// <summary>Advances the game by this much game time, a 60th of a second a frame, without waiting in real time.</summary>
        public void Run(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Advances until the condition holds or the game time runs out; returns the condition.</summary>
        public bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            // maxSeconds * 60 frames at most, e.g. 5 s is 300 steps. No step is taken if the
            // condition already holds.
            for (int i = 0; i < maxSeconds * 60f && !condition(); i++)
                Game.Step();
            return condition();
        }

        /// <summary>Presses start at the splash if no test has yet, then waits for the main menu on top; returns whether it is.</summary>
        public bool ToMainMenu()
        {
            // Enter is pressed only while the splash is on top and becomes active within 2 s.
            if (IxteTia.Escapement.Engine.TopScene is SplashScene && RunUntil(() => IsTopActive<SplashScene>(), 2))
                Press(Keys.Enter);
            return RunUntil(() => IsTopActive<MainMenu>(), 10);
        }

        /// <summary>Moves the selection of the menu on top down to the entry with this text, and picks it.</summary>
        public void Choose(string entry)
        {
            Assert.True(RunUntil(() => IsTopActive<MenuScene>(), 5));
            var menu = (MenuScene)IxteTia.Escapement.Engine.TopScene;
            // Capped at 12 presses, so a missing entry fails the assert below instead of looping.
            for (int i = 0; i < 12 && ((RadialMenuEntry)menu.MenuEntries[menu.SelectedEntry]).Text.DisplayText != entry; i++)
                Press(Keys.Down);
            Assert.Equal(entry, ((RadialMenuEntry)menu.MenuEntries[menu.SelectedEntry]).Text.DisplayText);
            Press(Keys.Enter);
        }

        /// <summary>The session's current stage (a private field of Session).</summary>
        public static object Stage => typeof(Session).GetField("stage", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(typeof(Session).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        /// <summary>Whether a T is on top of the scene stack and takes input.</summary>
        public static bool IsTopActive<T>() => IxteTia.Escapement.Engine.TopScene is T && IxteTia.Escapement.Engine.TopScene.SceneState == IxteTia.Escapement.SceneState.Active;

        /// <summary>Holds the keys for this much game time (one frame at least), then lets go for a frame.</summary>
        public void Hold(float seconds, params Keys[] held)
        {
            keys.Clear();
            keys.AddRange(held);
            Run(Math.Max(seconds, 1f / 60f));
            // One more frame with nothing held, so that the next Hold of the same key starts as a
            // fresh press.
            keys.Clear();
            Game.Step();
        }

        /// <summary>Presses and lets go of each key in turn, as a player types them.</summary>
        public void Press(params Keys[] pressed)
        {
            foreach (var key in pressed)
                Hold(0f, key);
        }

        // Not disposed, for the reason above.
        public void Dispose()
        {
        }
    }

    internal class UndrawnGame : AeternumGame
    {
        TimeSpan total;

        public UndrawnGame() : base(new string[0]) { }

        public void Step()
        {
            // TicksPerSecond / 60 is 166666 ticks by integer division, just under a 60th of a
            // second.
            var dt = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            total += dt;
            FrameworkDispatcher.Update(); // as Game.Tick does: returns finished sound instances to MonoGame's pool
            Update(new GameTime(total, dt));
            // A LoadingScene moves on only once it has been drawn alone (and active): draw that one frame.
            if (SceneCount == 1 && TopScene is LoadingScene && TopScene.SceneState == IxteTia.Escapement.SceneState.Active)
                Draw(new GameTime(total, dt));
        }

        /// <summary>
        /// Frames run through Game.Tick, as RunOneFrame does, are never drawn; Step calls Draw
        /// itself for the one case that needs it.
        /// </summary>
        protected override bool BeginDraw() => false;
    }

    /// <summary>
    /// One GameRun, shared by every test class in the "Game" collection.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameRun> { }

    public class GameCollectionFirst : ITestCollectionOrderer
    {
        /// <summary>
        /// Game first, then the collections ending in ".AudioTests", then the rest. OrderBy is
        /// stable, so ties keep their order.
        /// </summary>
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
            => collections.OrderBy(c => c.DisplayName == "Game" ? 0 : c.DisplayName.EndsWith(".AudioTests") ? 1 : 2);
    }
}
