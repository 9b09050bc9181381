/*
 * Checks how each item drop in a Normal game changes power, score, pickups and lives, and where
 * items start coming to the player. Each test gets its own instance, so the constructor adds a
 * fresh GameplayScene through the Engine and Dispose removes it. A test emits items with
 * PowerupManager.Emit, advances PowerupManager.Update by 1/60 s steps, then compares changes in
 * the shared static counters.
 */
using System;
using IxteTia.Aeternum;
using IxteTia.Escapement;
using Microsoft.Xna.Framework;
using Xunit;

namespace IxteTia.Tests.Game
{
    // The item drops of a Normal game: what collecting each one feeds, and the collection line.
    [Collection("Game")]
    public class PowerupTests : IDisposable
    {
        readonly Scene scene;

        public PowerupTests()
        {
            scene = IxteTia.Escapement.Engine.AddScene(new GameplayScene(new GameStartDescription { Mode = GameMode.Normal, StartLives = 2 }), PlayerIndex.One);
        }

        public void Dispose() => IxteTia.Escapement.Engine.RemoveScene(scene);

        /// <summary>
        /// Columns: item type, starting power, expected power, then score, pickup and lives gained;
        /// at power 400 a Power item leaves power at 400 and scores 200, the same as a Point item.
        /// </summary>
        [Theory]
        [InlineData("Power", 0, 5, 0, 0, 0)]
        [InlineData("Power", 400, 400, 200, 1, 0)] // at full power it counts as a point item
        [InlineData("Point", 0, 0, 200, 1, 0)]
        [InlineData("Bullet", 0, 0, 100, 0, 0)]
        [InlineData("Bomb", 0, 50, 0, 0, 0)]
        [InlineData("Extend", 0, 0, 0, 0, 1)]
        public void CollectingAnItemFeedsItsRule(string type, int power, int powerAfter, long score, int pickups, int lives)
        {
            var player = Session.Player;
            player.Power = power;
            player.Position = new Vector2(9f, 0f); // point items are worth most here: (1000 + 0 rank) * 1 * 0.2
            long score0 = ScoreManager.Score;
            // Baselines, because ScoreManager and Session keep their counts across tests.
            int pickups0 = ScoreManager.Pickups, lives0 = Session.Lives;

            PowerupManager.Emit(player.Position, Enum.Parse<PowerupType>(type), false, 1);
            // An item emitted on the player is collected within this single 1/60 s update.
            PowerupManager.Update(1f / 60f);

            Assert.Equal(powerAfter, player.Power);
            Assert.Equal(score, ScoreManager.Score - score0);
            Assert.Equal(pickups, ScoreManager.Pickups - pickups0);
            Assert.Equal(lives, Session.Lives - lives0);
        }

        [Theory]
        [InlineData(2f, 0)]
        [InlineData(9.5f, 1)]
        public void PastTheCollectionLineEveryItemComesToThePlayer(float playerX, int pickups)
        {
            Session.Player.Position = new Vector2(playerX, 0f);
            int pickups0 = ScoreManager.Pickups;

            // The item appears at x 12; sixty updates give it one second to reach the player,
            // which it does with the player at x 9.5 but not at x 2.
            PowerupManager.Emit(new Vector2(12f, 3f), PowerupType.Point, false, 1);
            for (int i = 0; i < 60; i++)
                PowerupManager.Update(1f / 60f);

            Assert.Equal(pickups, ScoreManager.Pickups - pickups0);
        }
    }
}
