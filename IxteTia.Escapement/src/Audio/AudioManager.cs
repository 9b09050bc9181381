/*
 * Wraps an XACT audio engine behind static members that all act on one private instance created by
 * Initialize. Initialize loads the engine, a sound bank, a sound wave bank and a music wave bank
 * from fixed content paths, then applies the stored volumes to the "Default" and "Music"
 * categories. PlayCue plays sound-bank cues, optionally throttled by per-cue cooldowns registered
 * with AddCueLimit; Update is expected every frame, counts those cooldowns down and pumps the
 * engine. Update, PlayCue and the music methods return quietly before Initialize, but the volume
 * properties, AddCueLimit and SetVal require it to have run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace IxteTia.Escapement.Audio
{
    public class AudioManager
    {
        /// <summary>
        /// Read only once, when the instance fields are initialized, so changing them after
        /// Initialize does not alter the live volumes.
        /// </summary>
        public static float DefaultSoundVolume = 0.6f;
        public static float DefaultMusicVolume = 0.4f;

        /// <summary>
        /// Cooldown for one cue: Timer is the time left before the cue may play again, and Duration
        /// is the value Timer is reset to on each accepted play.
        /// </summary>
        class CueLimit
        {
            public float Timer;
            public float Duration;
        }

        AudioEngine engine;
        SoundBank soundBank;
        WaveBank waveBank;
        WaveBank musicBank;
        AudioCategory musicCategory;
        AudioCategory soundCategory;

        float soundVolume = DefaultSoundVolume;
        float musicVolume = DefaultMusicVolume;

        Dictionary<string, CueLimit> cueLimits = new Dictionary<string, CueLimit>();

        public static float SoundVolume
        {
            get { return instance.soundVolume; }
            set
            {
                // Clamped to 0..1 before it is stored and applied, so 1.5 becomes 1 and -0.2
                // becomes 0.
                instance.soundVolume = MathHelper.Clamp(value, 0, 1);
                instance.soundCategory.SetVolume(instance.soundVolume);
            }
        }
        public static float MusicVolume
        {
            get { return instance.musicVolume; }
            set
            {
                instance.musicVolume = MathHelper.Clamp(value, 0, 1);
                instance.musicCategory.SetVolume(instance.musicVolume);
            }
        }

        private AudioManager(string engineFile, string soundBankFile, string waveFile, string musicFile)
        {
            string platformBasePath = "Xbox";
            engine = new AudioEngine("Content\\Audio\\" + platformBasePath + "\\" + engineFile);
            soundBank = new SoundBank(engine, "Content\\Audio\\" + platformBasePath + "\\" + soundBankFile);
            waveBank = new WaveBank(engine, "Content\\Audio\\" + platformBasePath + "\\" + waveFile);
            // The offset and packet-size overload opens the music as a streaming wave bank instead
            // of loading it whole.
            musicBank = new WaveBank(engine, "Content\\Audio\\" + platformBasePath + "\\" + musicFile, 0, 16);
            soundCategory = engine.GetCategory("Default");
            soundCategory.SetVolume(soundVolume);
            musicCategory = engine.GetCategory("Music");
            musicCategory.SetVolume(musicVolume);
        }

        static AudioManager instance = null;

        public static void Initialize(string engineFile, string soundBankFile, string waveFile, string musicFile)
        {
            instance = new AudioManager(engineFile, soundBankFile, waveFile, musicFile);
        }

        public static void Update()
        {
            if (instance == null) return;

            foreach (var lim in instance.cueLimits.Values)
            {
                if (lim.Timer > 0)
                {
                    // For example, a Timer of 0.05 with an elapsed 0.1 gives -0.05, which the next
                    // check clamps to 0, so the cue is free again.
                    lim.Timer -= Timer.Elapsed;
                }
                if (lim.Timer < 0)
                {
                    lim.Timer = 0;
                }
            }
            instance.engine.Update();
        }

        public static void AddCueLimit(string cueName, float timespan)
        {
            // Replaces any earlier limit for the name, and Timer starts at 0 so the first play is
            // allowed.
            instance.cueLimits[cueName] = new CueLimit() { Timer = 0, Duration = timespan };
        }

        public static void PlayCue(string cueName)
        {
            if (instance == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(cueName))
            {
                return; // generic supress audio condition
            }


            CueLimit limit;
            if (instance.cueLimits.TryGetValue(cueName, out limit))
            {
                if (limit.Timer > 0)
                {
                    return;
                }
                // With a Duration of 0.5, an accepted play sets Timer to 0.5, and later calls
                // return early until Update has brought it back to 0.
                limit.Timer = limit.Duration;
            }

            instance.soundBank.PlayCue(cueName);
        }

        public static void PauseMusic()
        {
            if (instance == null) { return; }

            instance.musicCategory.Pause();
        }

        public static void ResumeMusic()
        {
            if (instance == null) { return; }

            instance.musicCategory.Resume();
        }

        public static void StopMusic()
        {
            if (instance == null) { return; }

            instance.musicCategory.Stop(AudioStopOptions.AsAuthored);
        }

        public static void SetVal(string name, float val)
        {
            // apparently theres a factor of 100 thrwon somewhere...
            instance.engine.SetGlobalVariable(name, val * 100f);
        }
    }
}
