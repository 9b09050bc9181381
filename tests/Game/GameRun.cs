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
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        internal readonly UndrawnGame Game;

        /// <summary>Where the save device keeps options.xml and records.xml for this run (a fresh folder: a first start).</summary>
        public readonly string SaveFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "aeternum-tests-" + Environment.ProcessId);

        public GameRun()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            Game = new UndrawnGame();
            Game.RunOneFrame();
            // Under Xvfb the window may never get the focus; the engine gives input only to an active game.
            typeof(Microsoft.Xna.Framework.Game).GetProperty("IsActive").SetValue(Game, true);
        }

        /// <summary>Advances the game by this much game time, a 60th of a second a frame, without waiting in real time.</summary>
        public void Run(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Advances until the condition holds or the game time runs out; returns the condition.</summary>
        public bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (int i = 0; i < maxSeconds * 60f && !condition(); i++)
                Game.Step();
            return condition();
        }

        /// <summary>Holds the keys for this much game time (one frame at least), then lets go for a frame.</summary>
        public void Hold(float seconds, params Keys[] held)
        {
            keys.Clear();
            keys.AddRange(held);
            Run(Math.Max(seconds, 1f / 60f));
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
            var dt = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
            total += dt;
            Update(new GameTime(total, dt));
        }

        protected override bool BeginDraw() => false;
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameRun> { }

    public class GameCollectionFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
            => collections.OrderBy(c => c.DisplayName == "Game" ? 0 : c.DisplayName.EndsWith(".AudioTests") ? 1 : 2);
    }
}
