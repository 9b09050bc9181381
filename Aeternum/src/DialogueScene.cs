/*
 * Shows a conversation over whatever scene lies beneath it. It slides in a dialogue box and
 * letterbox bars, shows each entry's speaker name, wrapped text and portrait expression, and steps
 * through the entries on input until the last entry or a skip exits the scene. Begin builds every
 * sprite and must run before Update, and its closing SetDialogue call shows entry 0, so the
 * dialogue needs at least one entry. During transitions Update drives the fade, bars, box and
 * portraits from TransitionPosition; while active it eases the speaker-name crossfade and
 * highlights the current speaker. currentEntry, the two name Text objects and nameAmount are
 * shared between the NextLine path started by HandleInput and Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class DialogueScene : Scene
    {
        /// <summary>
        /// Passed to SetExpression as the transition length each time an entry changes a portrait's
        /// emotion.
        /// </summary>
        private const float ExpressionTransitionTime = 0.25f;

        private Entity background;
        private Sprite screenFade;
        private Sprite letterboxTop;
        private Sprite letterboxBottom;
        private Entity dialogBox;
        private BorderedSprite dialogBoxBackground;
        private Text dialogueText;
        private Text actorName;
        /// <summary>
        /// Second name text used for crossfading: when the speaker changes, NextLine swaps it with
        /// actorName, so the previous name fades out here while the new one fades in.
        /// </summary>
        private Text actorNameOld;
        private Sprite skipText;
        private PadButton skipButton;
        private Sprite continueText;
        private PadButton continueButton;

        /// <summary>
        /// Progress of the name crossfade from 0 to 1. It starts at 0, so the first name also fades
        /// in, and it grows by Elapsed times NameRate, so at the default 4 it reaches 1 once
        /// Elapsed has summed to 0.25.
        /// </summary>
        private float nameAmount = 0.0f;

        public float NameRate = 4.0f;

        /// <summary>
        /// Speed at which each actor's highlight Amount moves toward 1 or 0; at 4 a full change
        /// needs 0.25 of accumulated Elapsed.
        /// </summary>
        private float actorRate = 4.0f;

        private Dialogue dialogue;

        /// <summary>
        /// Index of the entry on screen; it starts at 0 to match the SetDialogue(dialogue[0]) call
        /// at the end of Begin.
        /// </summary>
        private int currentEntry;

        public DialogueScene(Dialogue dialogue)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.75);
            TransitionOffTime = TimeSpan.FromSeconds(0.45);

            this.dialogue = dialogue;
        }

        public override void Begin()
        {
            base.Begin();

            // Depth sorting keeps the layers apart: the fade sits at -500, the bars at -400 and
            // the dialogue box parts between 100 and 130.
            MainLayer.SortComparer = DepthComparer.Instance;
            MainCamera.Compositor.ClearColor = Color.Transparent;
            MainCamera.Position = Global.PixelsToMeters(0, 360);

            Add(background = new Entity());
            // Both bars start with zero height, and Update grows their ScaleY up to 50. The bottom
            // bar sits at 720 pixels with origin (1, 2), while the top bar sits at 0 with origin
            // (1, 0).
            background.Add(screenFade = new Sprite(Screen.WhiteBox, new Vector2(1 ,0)) { Depth = -500, Scale = new Vector2(640, 360), Color = Color.Transparent });
            background.Add(letterboxTop = new Sprite(Screen.WhiteBox, new Vector2(1 , 0)) { Depth = -400, Scale = new Vector2(640, 0), Color = Color.Black });
            background.Add(letterboxBottom = new Sprite(Screen.WhiteBox, new Vector2(1 , 2)) { Depth = -400, Position = Global.PixelsToMeters(0, 720), Scale = new Vector2(640, 0), Color = Color.Black });
            MainLayer.Add(screenFade);
            MainLayer.Add(letterboxTop);
            MainLayer.Add(letterboxBottom);

            dialogue.Initialize();
            // Entries with no Actor are skipped here, in End and in Update, so an entry can have a
            // name with no portrait.
            foreach(DialogueActorEntry actor in dialogue.Actors)
            {
                if (actor.Actor != null)
                {
                    Add(actor.Actor);
                }
            }

            // The box starts at 720 pixels, the same position Update gives it at a
            // TransitionPosition of 1.
            Add(dialogBox = new Entity(Global.PixelsToMeters(0, 720)));
            dialogBox.Add(
                dialogBoxBackground = new BorderedSprite(Fonts.TextboxTexture)
                {
                    Depth = 100,
                    Color = Fonts.WindowColor,
                    TextureBorderWidth = 32,
                    Size = new Vector2(1112, 202),
                    Origin = new Vector2(556, 16),
                    Sides = BorderedSpriteSides.Edges,
                    SpriteBorderWidth = Global.PixelsToMeters(32) 
                }
            );

            // Both name texts start transparent; Update sets their colour and position from
            // nameAmount.
            dialogBox.Add(
                actorName = new Text(Fonts.TitleFont, 15)
                {
                    Depth = 130,
                    Scale = new Vector2(0.75f, 0.75f),
                    Color = Color.Transparent,
                    HorizontalAlign = HorizontalAlign.Left,
                    VerticalAlign = VerticalAlign.Bottom,
                    Position = Global.PixelsToMeters(-500, 0)
                }   
            );
            dialogBox.Add(
                actorNameOld = new Text(Fonts.TitleFont, 15)
                {
                    Depth = 130,
                    Scale = new Vector2(0.75f, 0.75f),
                    Color = Color.Transparent,
                    HorizontalAlign = HorizontalAlign.Left,
                    VerticalAlign = VerticalAlign.Bottom,
                    Position = Global.PixelsToMeters(-500, 0)
                }
            );

            dialogBox.Add(
                dialogueText = new Text(Fonts.MenuFont, 100)
                {
                    Depth = 110,
                    Position = Global.PixelsToMeters(-520, 12),
                    Scale = new Vector2(0.75f, 0.75f)
                }
            );

            dialogBox.Add(
                skipText = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(Textures.Hud.Titles))
                {
                    Depth = 120,
                    SourceRectangle = new Rectangle(384, 32, 128, 40),
                    Origin = new Vector2(0, 26),
                    Color = Color.LightGray,
                    Position = Global.PixelsToMeters(-460, 190)
                }
            );
            dialogBox.Add(
                skipButton = new PadButton(Buttons.Back)
                {
                    Depth = 120,
                    Position = Global.PixelsToMeters(-500, 200)
                }
            );
            dialogBox.Add(
                continueText = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(Textures.Hud.Titles))
                {
                    Depth = 120,
                    SourceRectangle = new Rectangle(384, 0, 128, 32),
                    Origin = new Vector2(128, 26),
                    Color = Color.LightGray,
                    Position = Global.PixelsToMeters(460, 190)
                }
            );
            dialogBox.Add(
                continueButton = new PadButton(Buttons.A)
                {
                    Depth = 120,
                    Position = Global.PixelsToMeters(500, 200)
                }
            );

            MainLayer.Add(dialogBoxBackground);
            MainLayer.Add(actorName);
            MainLayer.Add(actorNameOld);
            MainLayer.Add(dialogueText);
            MainLayer.Add(skipText);
            MainLayer.Add(skipButton);
            MainLayer.Add(continueText);
            MainLayer.Add(continueButton);

            SetDialogue(dialogue[0]);
        }

        public override void End()
        {
            // Detaches every actor that Begin added, skipping the same null entries.
            foreach(DialogueActorEntry actor in dialogue.Actors)
            {
                if (actor.Actor != null)
                {
                    actor.Actor.RemoveSelf();
                }
            }

            base.End();
        }

        public override void HandleInput()
        {
            InputManager.IsActionTriggered("Menu", PlayerIndex.Value);
            // Because of the else-if, skip wins over continue when both trigger on the same frame;
            // each action also animates its on-screen pad prompt.
            if (InputManager.IsActionTriggered("MenuBack", PlayerIndex.Value))
            {
                skipButton.PressButton();
                ExitScene();
            }
            else if (InputManager.IsActionTriggered("Jump", PlayerIndex.Value))
            {
                continueButton.PressButton();
                NextLine();
            }
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            // The caller's coveredByOtherScene is replaced with false, so base always treats this
            // scene as uncovered.
            base.Update(gameTime, otherSceneHasFocus, false);
            switch (SceneState)
            {
                case SceneState.Exiting:
                case SceneState.Entering:
                    // Entering and Exiting share one formula, in which TransitionPosition 1 is
                    // fully off and 0 fully on. At 1 the low-pass value is 0, the fade is clear,
                    // the bars are 0 tall and the box is at 720 pixels; at 0 the low-pass is 1,
                    // the screen is black at half alpha, the bars are 50 tall and the box rests at
                    // 510.
                    AudioManager.SetVal("SongLowPass", 1.0f - TransitionPosition);
                    screenFade.Color = Color.Black * 0.5f * (1-TransitionPosition);

                    letterboxTop.ScaleY = Easing.Transform(Ease.CubicInOut, 1-TransitionPosition)*50f;
                    letterboxBottom.ScaleY = Easing.Transform(Ease.CubicInOut, 1-TransitionPosition)*50f;

                    dialogBox.Position = Vector2.Lerp(Global.PixelsToMeters(0, 510), Global.PixelsToMeters(0, 720), Easing.Transform(Ease.CubicInOut, TransitionPosition));
                    
                    for (int i = 0; i < dialogue.Actors.Count; i++)
                    {
                        DialogueActorEntry entry = dialogue.Actors[i];
                        if (entry.Actor != null)
                        {
                            entry.Actor.Color = Color.SlateGray * (1-TransitionPosition);
                            // x is (3.25 + 2 × TransitionPosition), mirrored by side, so a
                            // right-side actor moves from 5.25 at 1 to 3.25 at 0, the same spot
                            // the Active case uses at Amount 0.
                            entry.Actor.Position = new Vector2((3.25f + (TransitionPosition * 2)) * (entry.Side == DialogueSide.Right ? 1 : -1), 2.75f);
                        }
                    }
                    break;
                case SceneState.Active:
                    // This runs only until nameAmount reaches 1. With eased amount a, the new name
                    // moves from -500 to -480 pixels and fades in, while the old one moves from
                    // -480 to -380 and fades out; at a = 0.5 they sit at -490 and -430, both half
                    // visible.
                    if (nameAmount < 1)
                    {
                        nameAmount += Elapsed*NameRate;
                        if (nameAmount > 1)
                        {
                            nameAmount = 1;
                        }
                        float amount = Easing.Transform(Ease.CubicInOut, nameAmount);
                        actorName.Position = Global.PixelsToMeters((int)(-500 + (amount* 20)), 0);
                        actorName.Color = Color.White * amount;
                        actorNameOld.Position = Global.PixelsToMeters((int)(-480 + (amount * 100)), 0);
                        actorNameOld.Color = Color.White * (1-amount);
                    }

                    for (int i = 0; i < dialogue.Actors.Count; i++)
                    {
                        DialogueActorEntry entry = dialogue.Actors[i];
                        if (entry.Actor != null)
                        {
                            // An entry's Actor is an index into dialogue.Actors, so the speaker is
                            // the actor at position i. Its Amount climbs to 1 while every other
                            // actor's Amount decays to 0, clamped in both directions.
                            if (i == dialogue[currentEntry].Actor)
                            {
                                entry.Amount += Elapsed*actorRate;
                                if (entry.Amount > 1)
                                {
                                    entry.Amount = 1;
                                }
                            }
                            else
                            {
                                entry.Amount -= Elapsed * actorRate;
                                if (entry.Amount < 0)
                                {
                                    entry.Amount = 0;
                                }
                            }
                            // At Amount 0 a portrait is light slate gray at (±3.25, 2.75); at
                            // Amount 1 it is white and shifted to (±3, 2.5), 0.25 closer to x 0
                            // and 0.25 along y.
                            entry.Actor.Color = Color.Lerp(Color.LightSlateGray, Color.White, Easing.Transform(Ease.CubicInOut, entry.Amount));
                            entry.Actor.Position = Vector2.Lerp(new Vector2(3.25f * (entry.Side == DialogueSide.Right ? 1 : -1), 2.75f), new Vector2(3 * (entry.Side == DialogueSide.Right ? 1 : -1), 2.5f), Easing.Transform(Ease.SineInOut, entry.Amount));

                        }
                    }

                    break;
            }
        }

        private void NextLine()
        {
            // Stepping past the last entry exits with the choose cue instead of showing a line, so
            // a dialogue of N entries closes on the Nth press of Jump.
            currentEntry++;
            if (currentEntry >= dialogue.Entries.Count)
            {
                AudioManager.PlayCue("MenuChoose");
                ExitScene();
            }
            else
            {
                AudioManager.PlayCue("MenuDown");
                // On a speaker change the two name texts swap before SetDialogue, so the new name
                // is written into the text that Update fades in, while the old name stays in the
                // text fading out; resetting nameAmount restarts that crossfade. For the same
                // speaker nothing is swapped and the name is rewritten in place without animation.
                if (dialogue[currentEntry - 1].Actor != dialogue[currentEntry].Actor)
                {
                    nameAmount = 0;
                    Text tmp = actorNameOld;
                    actorNameOld = actorName;
                    actorName = tmp;
                }
                SetDialogue(dialogue[currentEntry]);
            }
        }

        /// <summary>
        /// Writes the name into whichever Text is currently actorName, wraps the message to a width
        /// of 1000, and, if the actor has a portrait, moves it to the entry's emotion; currentEntry
        /// is left unchanged.
        /// </summary>
        public void SetDialogue(DialogueEntry entry)
        {
            actorName.SetText(dialogue.Actors[entry.Actor].ActorName);
            dialogueText.SetText(SplitString(1000, entry.Message));
            if (dialogue.Actors[entry.Actor].Actor != null)
            {
                dialogue.Actors[entry.Actor].Actor.SetExpression(entry.Emotion, ExpressionTransitionTime);
            }
        }

        /// <summary>
        /// Greedy word wrap on single spaces. Each word is added to the current line; if the line's
        /// measured width times dialogueText.ScaleX exceeds width, a newline goes before the word
        /// and the line restarts from it. With width 1000 and ScaleX 0.75, a line may measure up to
        /// about 1333 before scaling. A word wider than the limit is never split, the first word
        /// never has a break before it, repeated spaces give empty words, an empty message returns
        /// an empty string, and a null message throws.
        /// </summary>
        private string SplitString(float width, string msg)
        {
            string[] words = msg.Split(new[] { ' ' });
            System.Text.StringBuilder line = new System.Text.StringBuilder(words[0]);
            System.Text.StringBuilder sb = new System.Text.StringBuilder(words[0]);
            for (int i = 1; i < words.Length; i++)
            {
                line.Append(' ');
                line.Append(words[i]);
                if (dialogueText.MeasureString(line.ToString()).X * dialogueText.ScaleX > width)
                {
                    sb.Append("\n");
                    line.Length = 0;
                    line.Append(words[i]);
                }
                else
                {
                    sb.Append(' ');
                }
                sb.Append(words[i]);
            }
            return sb.ToString();
        }
    }
}
