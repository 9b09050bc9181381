/*
 * Loads the built .xnb files through the game's shared ContentManager and checks them against what
 * the code expects. Every asset name written in the sources must exist, bullet definitions must
 * carry their values, animated sprites must chain their animations, sprites and textures must read
 * their layout, fonts must cover printable ASCII, and dialogues must reference loaded actors. Most
 * checks load by asset name, and two of them enumerate the content folder to load each file in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AeternumGame = IxteTia.Aeternum.AeternumGame;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Ballistics.BulletAction;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace IxteTia.Tests.Game
{
    // The built content (Aeternum/Content, through the pipeline writers) as the engine's readers load it into the game's ContentManager.
    [Collection("Game")]
    public class ContentTests
    {
        /// <summary>
        /// Content built next to the test binaries; a path under it without .xnb is the asset name
        /// a load uses.
        /// </summary>
        static readonly string ContentDir = Path.Combine(AppContext.BaseDirectory, "Content");
        readonly ContentManager content = AeternumGame.GlobalContent;

        /// <summary>
        /// The fixture is not used in the body; asking for it makes xUnit start the shared game,
        /// and with it GlobalContent, before the test.
        /// </summary>
        public ContentTests(GameRun game) { }

        // Every literal asset name passed to Load<T> in the sources, and the Textures constants.
        [Fact]
        public void EveryAssetNameTheCodeLoadsIsBuilt()
        {
            string root = AppContext.BaseDirectory;
            // Climbs parent folders until one holds Aeternum.slnx, the root that the two project
            // folders below sit in.
            while (!File.Exists(Path.Combine(root, "Aeternum.slnx")))
                root = Path.GetDirectoryName(root);
            // Group 1 captures an optional @ before the literal and group 2 a name containing at
            // least one backslash, after either Load<T>( or a const string assignment.
            var pattern = new Regex(@"(?:Load<[\w.]+>\(\s*|const string \w+ = )(@?)""(\w+\\[^""]+)""");
            // A regular literal writes each backslash doubled, so those are collapsed; a verbatim
            // (@) literal already has single ones, e.g. both forms give Sprites\ellica.
            var names = new[] { "Aeternum", "IxteTia.Escapement" }
                .SelectMany(d => Directory.EnumerateFiles(Path.Combine(root, d), "*.cs", SearchOption.AllDirectories))
                .SelectMany(f => pattern.Matches(File.ReadAllText(f)))
                .Select(m => m.Groups[1].Value == "@" ? m.Groups[2].Value : m.Groups[2].Value.Replace(@"\\", @"\"))
                .Distinct().ToList();

            // A floor on the count keeps a pattern that matches nothing from passing the Empty
            // check below unnoticed.
            Assert.True(names.Count > 180, names.Count + " names found");
            Assert.Contains(@"Sprites\ellica", names);
            // Asset names use backslashes; they become forward slashes so the file path also
            // resolves where the backslash is not a separator.
            Assert.Empty(names.Where(n => !File.Exists(Path.Combine(ContentDir, n.Replace('\\', '/') + ".xnb"))));
        }

        // Every bullet definition is hostile, has both values (the runtime needs them) and a sprite cell of the sheet. Smallest
        // first, a plain shot before a pattern, as Stage01 loads them: MonoGame initialises each reader once, from the first file.
        [Fact]
        public void BulletDefinitionsAreHostileWorkingPatterns()
        {
            var files = Directory.GetFiles(Path.Combine(ContentDir, "Bullets"), "*.xnb", SearchOption.AllDirectories);
            // Pins the number of built bullet files, so an added or dropped definition shows up
            // here.
            Assert.Equal(71, files.Length);
            foreach (var file in files.OrderBy(f => new FileInfo(f).Length))
            {
                // [..^4] strips the four characters of .xnb, leaving the asset name relative to
                // the content folder.
                var bullet = content.Load<BulletDefinition>(Path.GetRelativePath(ContentDir, file)[..^4]);
                // Checks the definition itself and each Fire directly inside a top-level Repeat;
                // deeper nesting is not visited.
                foreach (var b in new[] { bullet }.Concat(bullet.Actions.OfType<Repeat>().SelectMany(r => r.Actions.OfType<Fire>())))
                {
                    Assert.Equal(Owner.Hostile, b.Owner);
                    Assert.NotNull(b.Direction);
                    Assert.NotNull(b.Speed);
                    Assert.InRange(b.Index, 0, 27);
                }
            }

            var shot = content.Load<BulletDefinition>(@"Bullets\Stage03\minionCat04");
            // A bullet value's ToString gives its type, then its value, separated by a comma.
            Assert.Equal("Aim,0", shot.Direction.ToString());
            Assert.Equal("Absolute,3", shot.Speed.ToString());
            var ring = content.Load<BulletDefinition>(@"Bullets\Stage04\GreytailPhase01");
            var repeat = (Repeat)ring.Actions[0];
            var child = (Fire)repeat.Actions[0];
            // A count of 8 with a step of tau/8 spreads the shots over a full circle.
            Assert.Equal(8f, repeat.Count.Result());
            Assert.Equal("Sequence,tau/8", child.Direction.ToString());
            // tau/8 evaluates to 2π/8 = π/4, compared to four decimal places.
            Assert.Equal(MathF.PI / 4, child.Direction.Value.Result(), 4);
            Assert.IsType<Kill>(ring.Actions[1]);
        }

        /// <summary>
        /// Each row names a sprite, an animation that should chain on and the one it leads to; a
        /// null next means the animation loops instead.
        /// </summary>
        [Theory]
        [InlineData(@"Sprites\Ellica", "Idle-Blink", "Idle")]
        [InlineData(@"Sprites\ellica", "Shooting-Blink", "Shooting")]
        [InlineData(@"Sprites\MajinNekoBlue", "Spawn", "Idle")]
        [InlineData(@"Sprites\Greytail", "Fire", "Aim")]
        [InlineData(@"Sprites\Batt", "TongueOut", null)]
        public void AnimatedSpritesChainTheAnimationsTheCodePlays(string name, string chain, string next)
        {
            var sprite = content.Load<AnimatedSprite>(name);
            var animation = sprite.Animations[chain];

            Assert.Equal("Idle", sprite.DefaultAnimation);
            Assert.True(sprite.Autoplay);
            Assert.NotNull(sprite.Texture);
            // A chain and a loop exclude each other: an animation with a next one does not loop,
            // and a looping one has an empty NextAnimation.
            Assert.Equal(next == null, animation.IsLoop);
            Assert.Equal(next ?? "", animation.NextAnimation);
            Assert.NotEmpty(animation.Frames);
            // The target of the chain must have frames too; for a loop, Idle, the default
            // animation, is checked instead.
            Assert.NotEmpty(sprite.Animations[next ?? "Idle"].Frames);
        }

        [Fact]
        public void SpritesReadTheGraphicLayout()
        {
            var head = content.Load<Sprite>(@"Sprites\ArchibaldHead");

            Assert.Equal(@"Textures\Sprites\enemies", head.TextureAssetName);
            Assert.Equal(512, head.Texture.Width);
            Assert.True(head.IsVisible);
            Assert.Equal(Microsoft.Xna.Framework.Vector2.One, head.Scale);
            Assert.Equal(Microsoft.Xna.Framework.Color.White, head.Color);
            // A 32 by 32 cell at x 0, y 64 of the 512-wide enemies sheet.
            Assert.Equal(new Microsoft.Xna.Framework.Rectangle(0, 64, 32, 32), head.SourceRectangle);
            Assert.Equal(SurfaceFormat.Color, content.Load<Texture2D>(@"Textures\Backgrounds\skycolor").Format);
        }

        [Theory]
        [InlineData(@"Font\orbitron")]
        [InlineData(@"Font\knewave")]
        public void FontsCoverPrintableAscii(string name)
        {
            var font = content.Load<BitmapFont>(name);

            Assert.NotNull(font.Texture);
            // Space to tilde is every printable ASCII character, 95 in all.
            for (char c = ' '; c <= '~'; c++)
            {
                Assert.True(font.CharacterSet.ContainsCharacter(c));
                // Each glyph's Id equals its character code, e.g. 'A' has Id 65.
                Assert.Equal((short)c, font.CharacterSet[c].Id);
            }
        }

        // Shown dialogues start at entry 0, each entry names an actor of the dialogue, and each actor loads with a body.
        [Fact]
        public void EveryDialogueHasEntriesAndLoadedActors()
        {
            var files = Directory.GetFiles(Path.Combine(ContentDir, "Dialogues"), "*.xnb");
            // Pins the number of built dialogues, so an added or dropped one shows up here.
            Assert.Equal(35, files.Length);
            foreach (var file in files)
            {
                var dialogue = content.Load<Dialogue>(@"Dialogues\" + Path.GetFileNameWithoutExtension(file));
                Assert.NotEmpty(dialogue.Entries);
                // Actor is an index into Actors, so it must lie between 0 and Count - 1.
                Assert.All(dialogue.Entries, e => Assert.InRange(e.Actor, 0, dialogue.Actors.Count - 1));
                Assert.All(dialogue.Actors, a => Assert.NotNull(a.Actor.Body.Texture));
            }
            var meet = content.Load<Dialogue>(@"Dialogues\stage01-archibald-meet");
            // Actor order as built: Ellica at index 0 and Archibald at 1, placed on the right.
            Assert.Equal(new[] { "Ellica", "Archibald" }, meet.Actors.Select(a => a.ActorName));
            Assert.Equal(DialogueSide.Right, meet.Actors[1].Side);
            // The Dialogue indexer gives entry 0, whose message must not be empty.
            Assert.False(string.IsNullOrEmpty(meet[0].Message));
        }
    }
}
