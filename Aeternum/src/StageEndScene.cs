/*
 * Final stage that hides the player and builds a doorway from three background sprites on the
 * session scene. It then plays a scripted ending: fade in, dialogue, a sound cue, a growing
 * overlay reveal over an Interpolator of 8 and a fade out. The script is a coroutine of
 * IInstruction values, and one WaitForSeconds instance is indexed with each delay.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class StageEndScene : Stage
    {
        private WaitForSeconds Wait = new WaitForSeconds();

        private Entity doorway;
        private Sprite bgDoor;
        private Sprite bgDoorFrame;
        private Sprite bgDoorOverlay;

        private Dialogue dialogueEnding;

        public StageEndScene()
        {
            ShowPlayer = false;

            doorway = new Entity()
            {
                Position = Global.PixelsToMeters(0, 0)
            };

            doorway.Add(bgDoor = new Sprite(content.Load<Texture2D>(@"Textures\Backgrounds\doorway-door"), new Vector2(0f, 2f * 90f))
            {
                Scale = new Vector2(2f),
                SamplerState = SamplerState.PointClamp
            });
            doorway.Add(bgDoorFrame = new Sprite(content.Load<Texture2D>(@"Textures\Backgrounds\doorway-frame"), new Vector2(0f, 2f * 90f))
            {
                Scale = new Vector2(2f),
                SamplerState = SamplerState.PointClamp
            });
            doorway.Add(bgDoorOverlay = new Sprite(content.Load<Texture2D>(@"Textures\Backgrounds\doorway-overlay"), new Vector2(0f, 0f))
            {
                Scale = new Vector2(2f),
                SourceRectangle = new Rectangle(0, 360, 640, 0),
                SamplerState = SamplerState.PointClamp
            });

            Session.Scene.Add(doorway);
            Session.Scene.BackgroundLayer.Add(bgDoor);
            Session.Scene.BackgroundLayer.Add(bgDoorFrame);
            Session.Scene.BackgroundLayer.Add(bgDoorOverlay);

            this.dialogueEnding = content.Load<Dialogue>(@"Dialogues\ending01");

            GC.Collect();
        }

        public override IEnumerator<IInstruction> Script()
        {
            Session.Scene.FadeIn();

            yield return Wait[2f];

            Session.ShowDialogue(dialogueEnding);

            yield return null;

            yield return Wait[2f];

            AudioManager.PlayCue("Sting");

            doorway.Add(new Interpolator(8f, Ease.QuadraticInOut, delegate(Interpolator i)
            {
                // The height rises from 75 to 206 pixels as the interpolator value goes from 0 to
                // 1, and the source takes the bottom height rows of the texture. With the 2x
                // scale, the drawn bottom edge stays at (360 - h) * 2 - 360 + 2h = 360 pixels. At
                // value 0 the overlay's top is at 210, and at value 1 it is at -52, so it grows
                // upward.
                int height = (int)(131 * i.Value) + 75;

                bgDoorOverlay.Position = Global.PixelsToMeters(0, (360 - height) * 2 - 360);
                bgDoorOverlay.SourceRectangle = new Rectangle(0, 360 - height, 640, height);
            }));

            yield return Wait[6.0f];

            Session.Scene.FadeOut();

            yield return Wait[6.0f];
        }
    }
}
