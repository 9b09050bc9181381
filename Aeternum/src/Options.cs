/*
 * Stores the game's options and unlock flags and saves them to, or loads them from, an XML file
 * through the game's save device. The flags live on a lazily created singleton behind static
 * properties. Volumes, screen scale and button bindings are read from and written to the audio,
 * screen and input systems directly. Loading takes two asynchronous steps: Load asks whether the
 * file exists, then OnFileExistsCompleted either loads it or, if the file is missing, raises
 * OnLoad at once. LoadOptionsFromStream raises OnLoad after parsing. Reset replaces the singleton,
 * restores the default volumes and screen scale, and saves.
 */
namespace IxteTia.Aeternum
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using EasyStorage;
    using Microsoft.Xna.Framework.Input;
    using IxteTia.Escapement;
    using IxteTia.Escapement.Audio;
    using IxteTia.Escapement.Input;

    internal class Options
    {
        const string SaveFileName = "options.xml";
        /// <summary>
        /// Created on first access to Instance and replaced by Reset, so a reference held to an
        /// older instance no longer matches what the static properties read.
        /// </summary>
        static Options instance = null;
        /// <summary>
        /// Passed as the user state of the file-exists request; its identity lets
        /// OnFileExistsCompleted ignore completions of requests made elsewhere.
        /// </summary>
        static object loadSentinel = new object();

        /// <summary>
        /// The field initializers are the defaults: first run and dialogues on, every unlock off.
        /// Reset restores them by constructing a new instance.
        /// </summary>
        bool isFirstRun = true;
        bool showDialogues = true;

        bool stage02Unlocked;
        bool stage03Unlocked;
        bool stage04Unlocked;
        bool extraUnlocked;
        bool goldenUnlocked;

        public bool IsLoaded;

        #region Static properties

        public static Options Instance
        {
            get
            {
                if (instance == null)
                    instance = new Options();

                return instance;
            }
        }
        /// <summary>
        /// Raised when the file turns out to be missing, and after each parse attempt whether or
        /// not it succeeded; the sender is the current instance.
        /// </summary>
        public static event EventHandler<EventArgs> OnLoad;
        public static bool IsFirstRun
        {
            get { return Instance.isFirstRun; }
            set { Instance.isFirstRun = value; }
        }
        public static bool ShowDialogues
        {
            get { return Instance.showDialogues; }
            set { Instance.showDialogues = value; }
        }

        public static bool Stage02Unlocked
        {
            get { return Instance.stage02Unlocked; }
            set { Instance.stage02Unlocked = value; }
        }

        public static bool Stage03Unlocked
        {
            get { return Instance.stage03Unlocked; }
            set { Instance.stage03Unlocked = value; }
        }

        public static bool Stage04Unlocked
        {
            get { return Instance.stage04Unlocked; }
            set { Instance.stage04Unlocked = value; }
        }

        public static bool ExtraUnlocked
        {
            get { return Instance.extraUnlocked; }
            set { Instance.extraUnlocked = value; }
        }

        public static bool GoldenUnlocked
        {
            get { return Instance.goldenUnlocked; }
            set { Instance.goldenUnlocked = value; }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Writes nothing when the save device is not ready; otherwise the write is queued and
        /// SaveOptionsToStream fills the stream the device supplies.
        /// </summary>
        public static void Save()
        {
            if (AeternumGame.SaveDevice.IsReady)
                AeternumGame.SaveDevice.SaveAsync(
                    "Aeternum",
                    SaveFileName, 
                    stream =>
                    {
                        SaveOptionsToStream(stream);
                    }); 
        }

        #region Save implementation

        private static void SaveOptionsToStream(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };

            // Any exception ends the write silently and leaves whatever was already written in the
            // stream.
            try
            {
                using (XmlWriter xml = XmlWriter.Create(stream, settings))
                {
                    xml.WriteStartDocument();
                    // Booleans are written in lower case because bool.ToString gives
                    // "True"/"False", while ReadContentAsBoolean on load accepts the XML Schema
                    // forms such as "true". Numbers use the invariant culture, so a decimal point
                    // and never a comma is written, matching float.Parse on load.
                    xml.WriteStartElement("Options");

                    // First run screen
                    xml.WriteElementString("IsFirstRun", IsFirstRun.ToString().ToLowerInvariant());

                    // Volume levels
                    xml.WriteElementString(
                        "SoundVolume", 
                        AudioManager.SoundVolume.ToString(CultureInfo.InvariantCulture));

                    xml.WriteElementString(
                        "MusicVolume",
                        AudioManager.MusicVolume.ToString(CultureInfo.InvariantCulture));

                    // Screen size
                    xml.WriteElementString(
                        "ScreenSize",
                        Engine.Instance.Screen.BackbufferScale.ToString(CultureInfo.InvariantCulture));

                    // Dialogue option
                    xml.WriteElementString(
                        "ShowDialogue",
                        ShowDialogues.ToString().ToLowerInvariant());

                    // Stage unlocks
                    xml.WriteElementString(
                        "Stage02Unlocked",
                        Stage02Unlocked.ToString().ToLowerInvariant());
                    xml.WriteElementString(
                        "Stage03Unlocked",
                        Stage03Unlocked.ToString().ToLowerInvariant());
                    xml.WriteElementString(
                        "Stage04Unlocked",
                        Stage04Unlocked.ToString().ToLowerInvariant());
                    xml.WriteElementString(
                        "ExtraUnlocked",
                        ExtraUnlocked.ToString().ToLowerInvariant());
                    xml.WriteElementString(
                        "GoldenUnlocked",
                        GoldenUnlocked.ToString().ToLowerInvariant());

                    // Button bindings
                    // Fire button
                    xml.WriteElementString("ButtonFire", InputManager.InputSet["Fire1"].Buttons[0].ToString());

                    // Bomb button
                    xml.WriteElementString("ButtonBomb", InputManager.InputSet["Fire2"].Buttons[0].ToString());

                    // Focus button
                    xml.WriteElementString("ButtonFocus", InputManager.InputSet["Focus"].Buttons[0].ToString());

                    // Only the first button bound to Fire1, Fire2 and Focus is saved above, as its
                    // Buttons enum name. An empty binding list makes that index throw, and the
                    // catch then drops the rest, including these closing tags.
                    xml.WriteEndElement();
                    xml.WriteEndDocument();
                
                    xml.Flush();
                }
            }
            catch (Exception)
            {
                // D'oh?
            }
        }

        #endregion

        /// <summary>
        /// Only starts the check; the result arrives in OnFileExistsCompleted, tagged with
        /// loadSentinel.
        /// </summary>
        public static void Load()
        {
            AeternumGame.SaveDevice.FileExistsAsync("Aeternum", SaveFileName, loadSentinel);  
        }

        /// <summary>
        /// When the file exists, queues LoadAsync with LoadOptionsFromStream as its reader. When it
        /// is missing, keeps the current values and fires OnLoad straight away.
        /// </summary>
        public static void OnFileExistsCompleted(object sender, FileExistsCompletedEventArgs e)
        {
            if (ReferenceEquals(e.UserState, loadSentinel))
            {
                if (e.Result)
                {
                    AeternumGame.SaveDevice.LoadAsync("Aeternum", SaveFileName,
                        stream =>
                        {
                            LoadOptionsFromStream(stream);
                        });
                }
                else if (OnLoad != null)
                {
                    // Fire the Load Completed event immediately.
                    OnLoad(Instance, EventArgs.Empty);
                }
            }
        }

        #region Load implementation

        private static void LoadOptionsFromStream(Stream stream)
        {
            try
            {
                using (XmlReader xml = XmlReader.Create(stream))
                {
                    // This Read lands on the XML declaration that Save writes. ReadStartElement
                    // then requires an Options root and throws into the catch for any other root.
                    xml.Read();
                    xml.ReadStartElement("Options");

                    // Each known element is consumed by ReadStartElement, its content and
                    // ReadEndElement; Read then moves to the next node. Whitespace nodes from the
                    // indented file match no case. The first end tag reached, normally the Options
                    // closing tag, stops the loop.
                    while (xml.Read())
                    {
                        if (xml.NodeType == XmlNodeType.EndElement)
                            break;

                        // An unknown element with text content makes the second Read land on its
                        // own end tag, which ends the loop there, so later settings keep their
                        // current values. A missing element likewise leaves its setting unchanged.
                        switch (xml.Name)
                        {
                            case "IsFirstRun":
                                xml.ReadStartElement();
                                IsFirstRun = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "SoundVolume":
                                xml.ReadStartElement();
                                // Parsed with the invariant culture to match Save. A malformed
                                // number throws into the catch, and values read before it are
                                // kept.
                                AudioManager.SoundVolume = float.Parse(xml.ReadContentAsString(), CultureInfo.InvariantCulture);
                                xml.ReadEndElement();
                                break;

                            case "MusicVolume":
                                xml.ReadStartElement();
                                AudioManager.MusicVolume = float.Parse(xml.ReadContentAsString(), CultureInfo.InvariantCulture);
                                xml.ReadEndElement();
                                break;

                            case "ScreenSize":
                                xml.ReadStartElement();
                                Engine.Instance.Screen.BackbufferScale = float.Parse(xml.ReadContentAsString(), CultureInfo.InvariantCulture);
                                xml.ReadEndElement();
                                break;

                            case "ShowDialogue":
                                xml.ReadStartElement();
                                ShowDialogues = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "Stage02Unlocked":
                                xml.ReadStartElement();
                                Stage02Unlocked = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "Stage03Unlocked":
                                xml.ReadStartElement();
                                Stage03Unlocked = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "Stage04Unlocked":
                                xml.ReadStartElement();
                                Stage04Unlocked = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "ExtraUnlocked":
                                xml.ReadStartElement();
                                ExtraUnlocked = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "GoldenUnlocked":
                                xml.ReadStartElement();
                                GoldenUnlocked = xml.ReadContentAsBoolean();
                                xml.ReadEndElement();
                                break;

                            case "ButtonFire":
                                xml.ReadStartElement();
                                // The binding is replaced by a one-button list, so any extra
                                // buttons bound to Fire1 are dropped. Names match
                                // case-insensitively, and an unknown name throws into the catch.
                                InputManager.InputSet["Fire1"].Buttons =
                                    new System.Collections.Generic.List<Buttons>
                                        {
                                            (Buttons)Enum.Parse(typeof(Buttons), xml.ReadContentAsString(), true)
                                        };
                                xml.ReadEndElement();
                                break;

                            case "ButtonBomb":
                                xml.ReadStartElement();
                                InputManager.InputSet["Fire2"].Buttons =
                                    new System.Collections.Generic.List<Buttons>
                                        {
                                            (Buttons)Enum.Parse(typeof(Buttons), xml.ReadContentAsString(), true)
                                        };
                                xml.ReadEndElement();
                                break;

                            case "ButtonFocus":
                                xml.ReadStartElement();
                                InputManager.InputSet["Focus"].Buttons =
                                    new System.Collections.Generic.List<Buttons>
                                        {
                                            (Buttons)Enum.Parse(typeof(Buttons), xml.ReadContentAsString(), true)
                                        };
                                xml.ReadEndElement();
                                break;
                        }
                    }
                }
            }
            catch(Exception)
            {
                // D'oh?
            }

            // Runs after the catch as well, so listeners hear of the load even when parsing failed
            // partway.
            if (OnLoad != null)
            {
                // Fire the Load Completed event once we've read the settings.
                OnLoad(Instance, EventArgs.Empty);
            }
        }

        #endregion

        #region Reset

        /// <summary>
        /// The new instance resets the first-run, dialogue and unlock flags, volumes and screen
        /// scale are set here, and button bindings are left unchanged. Save then writes the result
        /// if the device is ready.
        /// </summary>
        internal static void Reset()
        {
            instance = new Options();

            AudioManager.SoundVolume = AudioManager.DefaultSoundVolume;
            AudioManager.MusicVolume = AudioManager.DefaultMusicVolume;
            Engine.Instance.Screen.BackbufferScale = 0.94f;

            Save();
        }

        #endregion

        #endregion
    }
}
