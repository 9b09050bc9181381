/*
 * Drives the static AudioManager through every cue the game plays, its volume clamps, its global
 * variables and its per-cue rate limit, then checks directly on XACT banks loaded from the built
 * content that music cues play one at a time.
 */
using System;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace IxteTia.Tests.Engine
{
    // Plays the placeholder XACT files tools/xact.py writes into the output; where there is no sound card run with ALSOFT_DRIVERS=null.
    public class AudioTests
    {
        /// <summary>
        /// Runs once before the first test of the class; because AudioManager is static, the banks
        /// loaded here and any cue limit added later stay in place for every test that follows.
        /// </summary>
        static AudioTests()
        {
            AudioManager.Initialize("Aeternum.xgs", "Sound Bank.xsb", "Sound Effects.xwb", "Music Bank.xwb");
        }

        // every cue name the game and engine code play
        const string Cues = "EnemyHit EnemyHit2 EnemyDeath Pickup Timer PlayerDeath BossPhase Graze PlayerFire PowerLevelUp PlayerBomb " +
            "MenuUp MenuDown MenuChoose MenuBack MenuError Pause Win TitleScreen Tutorial Stage01 Stage01Boss Stage01Talk Stage02 " +
            "Stage02Boss Stage02Talk Stage03 Stage03Boss Stage03Talk Stage04 Stage04Boss Stage04Talk01 EndTheme Sting";

        [Fact]
        public void PlaysEveryCueAndControlsMusic()
        {
            // Splitting on single spaces needs the cue list to keep exactly one space between
            // names, or an empty cue name would be played.
            foreach (string cue in Cues.Split(' '))
                AudioManager.PlayCue(cue);
            AudioManager.Update();
            AudioManager.PauseMusic();
            AudioManager.ResumeMusic();
            AudioManager.StopMusic();
        }

        /// <summary>
        /// Each row sets both volumes to the same value: 2 is held to 1, -1 to 0, and 0.25 passes
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(2f, 1f)]
        [InlineData(-1f, 0f)]
        [InlineData(0.25f, 0.25f)]
        public void VolumesAreClampedToTheirCategories(float value, float expected)
        {
            AudioManager.SoundVolume = value;
            AudioManager.MusicVolume = value;
            Assert.Equal(expected, AudioManager.SoundVolume);
            Assert.Equal(expected, AudioManager.MusicVolume);
        }

        [Fact]
        public void SetValSetsGlobalVariables()
        {
            AudioManager.SetVal("SongLowPass", 0.5f);
            AudioManager.SetVal("MenuLowPass", 1f);
            Assert.Throws<IndexOutOfRangeException>(() => AudioManager.SetVal("NoSuchVariable", 0));
        }

        [Fact]
        public void LimitedCueIsNotReplayedWithinItsSpan()
        {
            // a name the sound bank lacks throws once it reaches the bank, which shows whether the limit let it through
            AudioManager.AddCueLimit("Limited", 0.05f);
            Assert.Throws<ArgumentException>(() => AudioManager.PlayCue("Limited"));
            AudioManager.PlayCue("Limited");
            // One 1/60 s frame on the engine clock, then four manager updates, about 0.067 s in
            // all, which is past the 0.05 s span; the last play reaching the bank again and
            // throwing shows the limit has lapsed.
            Timer.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60)));
            for (int i = 0; i < 4; i++)
                AudioManager.Update();
            Assert.Throws<ArgumentException>(() => AudioManager.PlayCue("Limited"));
        }

        [Fact]
        public void MusicCuesPlayOneAtATime()
        {
            var engine = new AudioEngine("Content/Audio/Xbox/Aeternum.xgs");
            var bank = new SoundBank(engine, "Content/Audio/Xbox/Sound Bank.xsb");
            new WaveBank(engine, "Content/Audio/Xbox/Sound Effects.xwb");
            // TitleScreen must stop once Stage01 plays while MenuChoose, a sound, keeps playing,
            // so only music cues displace each other.
            Cue title = bank.GetCue("TitleScreen"), stage = bank.GetCue("Stage01"), sound = bank.GetCue("MenuChoose");
            title.Play();
            sound.Play();
            stage.Play();
            Assert.True(title.IsStopped);
            Assert.True(stage.IsPlaying && sound.IsPlaying);
        }
    }
}
