using System;
using System.Collections.Generic;
using System.Linq;
using IxteTia.Aeternum;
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
        internal readonly UndrawnGame Game = new UndrawnGame();

        public GameRun()
        {
            Game.RunOneFrame();
        }

        // Not disposed, for the reason above.
        public void Dispose()
        {
        }
    }

    internal class UndrawnGame : AeternumGame
    {
        public UndrawnGame() : base(new string[0]) { }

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
