/*
 * Global score keeping plus a persistent high-score table. Gameplay events call the static award
 * methods, and each goes through the Score setter, so every change updates the HUD and, outside
 * the tutorial, raises the high score and flags a new record. The table maps mode to difficulty to
 * a list of ten ScoreRecords and is filled with defaults by the static constructor. Load and
 * OnFileExistsCompleted replace it asynchronously from the save device, and InsertRecord updates
 * it and saves after every accepted entry. Reset sets the counters up for each new game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using EasyStorage;
using Microsoft.Xna.Framework.GamerServices;
using IxteTia.Escapement.Collections;
using IxteTia.Escapement.Audio;
using Microsoft.Xna.Framework;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// One row of the table; the field initializers serve as the placeholder shown in unfilled
    /// slots, with a score of 0.
    /// </summary>
    public class ScoreRecord
    {
        public long Score = 0;
        public int Continues = 0;
        /// <summary>
        /// Holds a Windows file time from DateTime.ToFileTime when written by InsertRecord.
        /// </summary>
        public long Date = 0L;
        public string Name = "---------------";
        public string Character = "Ellica";
        public string Stage = "-------";

        public ScoreRecord()
        {
        }
    }

    /// <summary>
    /// Keyed by GameMode cast to int, then by GameDifficulty cast to int; each leaf is a ranked
    /// list with the best score first.
    /// </summary>
    public class RecordList : SerializableDictionary<int, SerializableDictionary<int, List<ScoreRecord>>>
    {
    }

    public static class ScoreManager
    {
        const string RecordsFileName = "records.xml";

        /// <summary>
        /// Only these modes have tables; InsertRecord rejects any other mode.
        /// </summary>
        static List<GameMode> modes = new List<GameMode> { GameMode.Normal, GameMode.Arcade, GameMode.Pacifist };

        public static bool IsNewHighScore { get; private set; }

        static long score = 0;
        /// <summary>
        /// Setting the score pushes it to the HUD. When the score passes the high score outside the
        /// tutorial mode, the high score follows it and the new-high-score flag is set; an equal
        /// score does not count as passing.
        /// </summary>
        public static long Score
        {
            get { return score; }
            set
            {
                score = value;
                if (score > hiScore && Session.Mode != GameMode.Tutorial)
                {
                    IsNewHighScore = true;
                    HiScore = score;
                }
                HudLayer.SetScore(score);
            }
        }

        static long hiScore = 0;
        public static long HiScore
        {
            get { return hiScore; }
            set
            {
                hiScore = value;
                HudLayer.SetHiScore(hiScore);
            }
        }

        static int pickups = 0;
        public static int Pickups
        {
            get { return pickups; }
            set { pickups = value; }
        }

        static RecordList records;
        public static RecordList Records
        {
            get { return records; }
        }

        /// <summary>
        /// Default tables exist from first use, so Records holds them before any Load completes.
        /// </summary>
        static ScoreManager()
        {
            InitializeRecords();
        }

        // initializes the score table
        static void InitializeRecords()
        {
            records = new RecordList();
            foreach (GameMode mode in modes)
            {
                InitializeMode(mode);
            }
        }

        public static void InitializeMode(GameMode mode)
        {
            // Each mode gets slots 0 to 3, one per difficulty value, each filled with ten default
            // rows that score 0.
            records[(int)mode] = new SerializableDictionary<int, List<ScoreRecord>>();
            records[(int)mode][0] = new List<ScoreRecord>(11); // preallocate to reduce reallocations
            records[(int)mode][1] = new List<ScoreRecord>(11);
            records[(int)mode][2] = new List<ScoreRecord>(11);
            records[(int)mode][3] = new List<ScoreRecord>(11);

            for (int j = 0; j < 10; j++)
            {
                records[(int)mode][0].Add(new ScoreRecord());
                records[(int)mode][1].Add(new ScoreRecord());
                records[(int)mode][2].Add(new ScoreRecord());
                records[(int)mode][3].Add(new ScoreRecord());
            }
        }

        /// <summary>
        /// Called when the player grazes a bullet.
        /// </summary>
        public static void Graze()
        {
            // Focused movement earns 1 point per graze, unfocused movement 10.
            Score += Session.Player.IsFocused ? 1: 10;
        }

        /// <summary>
        /// Called when an enemy is hit.
        /// </summary>
        public static void EnemyHit()
        {
            Score += 100;
        }

        /// <summary>
        /// Called when an enemy is destroyed.
        /// </summary>
        public static void EnemyKilled()
        {
            Score += 1000;
        }

        /// <summary>
        /// Called when a bonus is received.
        /// </summary>
        /// <param name="bonus"></param>
        public static void BonusAcquired(long bonus)
        {
            Score += bonus;
        }

        /// <summary>
        /// Called when a Score Point is collected.
        /// </summary>
        public static void PointItemCollected()
        {
            // don't get more than base points if the player fails to spread with rank
            // award more points as the player's horizontal position increases
            float pPosX = Session.Player.X / 9f;
            // The X position is scaled by 1/9 and clamped to 0.2..1, so any X of 1.8 or less earns
            // the floor and any X of 9 or more earns full value.
            if (pPosX < 0.2f)
            {
                pPosX = 0.2f;
            }
            else if (pPosX > 1f)
            {
                pPosX = 1f;
            }
            // calculate score
            long points = (long)((1000f + Session.Rank * 3000f) * pPosX * (0.2f + Session.Graze * 0.001f));
            // Example: X = 4.5 gives a factor of 0.5; with Rank 1 and Graze 800, points = (1000 +
            // 3000) × 0.5 × (0.2 + 0.8) = 2000. With Rank 0 and no grazes, it is 1000 × 0.5 × 0.2
            // = 100.
            Score += points;
            pickups++;

            // The counter is incremented first, so the 100th, 200th and every later hundredth
            // pickup grants an extend.
            if (pickups % 100 == 0)
            {
                Session.Extend();
            }
        }

        /// <summary>
        /// Called when a bullet item is collected.
        /// </summary>
        public static void BulletItemCollected()
        {
            Score += 100;
        }

        /// <summary>
        /// Called when lives are converted to score at game end.
        /// </summary>
        public static void LivesBonus()
        {
            // Each remaining life is worth one million points.
            Score += (Session.Lives * 1000000);
        }

        /// <summary>
        /// Sets up the Score Manager for a new game.
        /// </summary>
        /// <param name="mode">The game mode to use at the beginning of the game.</param>
        /// <param name="difficulty">The game difficulty to use at the beginning of the game.</param>
        public static void Reset(GameMode mode, GameDifficulty difficulty)
        {
            // Score is zeroed before the flag is cleared, so assigning 0 cannot leave a stale
            // new-high-score flag behind.
            Pickups = 0;
            Score = 0;
            IsNewHighScore = false;
            
            // reset hi-score
            if ((mode == GameMode.Normal || mode == GameMode.Arcade) && records != null && records[(int)mode].ContainsKey((int) difficulty))
            {
                // Normal and Arcade show the stored best for the chosen difficulty, read from slot
                // 0 of the ranked list; other modes start from a high score of 0.
                HiScore = records[(int)mode][(int) difficulty][0].Score;
            }
            else
            {
                HiScore = 0;
            }
        }

        public static void Load()
        {
            // The existence check is asynchronous; loadSentinel is passed as user state so
            // OnFileExistsCompleted can tell this request's result from any other.
            AeternumGame.SaveDevice.FileExistsAsync("Aeternum", RecordsFileName, loadSentinel);
        }

        /// <summary>
        /// An identity token only; it is compared by reference and never read.
        /// </summary>
        static object loadSentinel = new object();

        public static void OnFileExistsCompleted(object sender, FileExistsCompletedEventArgs e)
        {
            if (ReferenceEquals(e.UserState, loadSentinel))
            {
                if (e.Result)
                {
                    // Loading is asynchronous too; until it completes, the current tables stay in
                    // use.
                    AeternumGame.SaveDevice.LoadAsync("Aeternum", RecordsFileName, (Stream stream) => { LoadRecordsFromStream(stream); });
                }
                else
                {
                    // With no records file, the tables are reset to defaults, discarding anything
                    // recorded since startup.
                    InitializeRecords(); // use default values
                }
            }
        }

        static void LoadRecordsFromStream(Stream stream)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(RecordList));
                    // Deserialization replaces the whole table at once; a cast that yields null
                    // leaves records null, which Reset and InsertRecord both check for.
                    records = serializer.Deserialize(reader) as RecordList;
                }
            }
            catch (System.Exception ex)
            {
                // Any read or format error falls back to defaults so play can continue.
                System.Diagnostics.Debug.WriteLine("Can't load the records. " + ex.Message);
                InitializeRecords(); // use default values
            }
        }


        public static void Save()
        {
            // When the device is not ready, the save is skipped rather than queued.
            if (AeternumGame.SaveDevice.IsReady)
                AeternumGame.SaveDevice.SaveAsync("Aeternum", RecordsFileName, (Stream stream) => { SaveRecordsToStream(stream); });
        }

        static void SaveRecordsToStream(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            try
            {
                // Disposing the writer also disposes the stream supplied by the save device.
                using (StreamWriter streamWriter = new StreamWriter(stream))
                {
                    XmlSerializer recordsSerializer = new XmlSerializer(typeof(RecordList));
                    recordsSerializer.Serialize(streamWriter, records);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Can't save the records. " + ex.Message);
            }
        }

        public static int InsertRecord(PlayerIndex playerIndex, string character, GameMode mode, GameDifficulty difficulty, string stage)
        {
            // A null table is rebuilt with defaults before use.
            if (records == null)
                InitializeRecords();

            if (!modes.Contains(mode))
                return -1;

            // A listed mode that is absent from a loaded file gets fresh default tables.
            if (!records.ContainsKey((int)mode))
                InitializeMode(mode);

            // The difficulty must be one of the keys, 0 to 3, that InitializeMode creates.
            var recordModeDifficultyList = records[(int)mode][(int)difficulty];

            // The static score is ranked, not a parameter. A score below the tenth entry cannot
            // place and returns -1, while a tie with it still enters.
            if (score < recordModeDifficultyList[9].Score)
                return -1;

            int position = 0;
            // Position ends at the first entry scoring no more than the new score, so a new score
            // goes ahead of equal ones. Example: with stored scores 500, 400, 300 and so on, a
            // score of 350 lands at position 2.
            while (score < recordModeDifficultyList[position].Score)
                position++;

            // Only signed-in players are recorded, with their gamertag as the name.
            Gamer gamer = Gamer.SignedInGamers[playerIndex];
            if (gamer != null)
            {
                recordModeDifficultyList.Insert(position, new ScoreRecord
                {
                    Name = gamer.Gamertag,
                    Character = character,
                    Date = System.DateTime.Now.ToFileTime(),
                    Stage = stage,
                    Score = score,
                    Continues = Session.Continues
                });

                // Inserting makes eleven rows; trimming from index 10 keeps exactly ten and drops
                // the lowest.
                while (recordModeDifficultyList.Count > 10)
                    recordModeDifficultyList.RemoveAt(10);

                // Every accepted entry is saved immediately, and the return value is its 0-based
                // rank.
                Save();

                return position;
            }
            return -1;
        }
    }
}
