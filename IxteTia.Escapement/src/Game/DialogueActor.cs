/*
 * Holds the content-loaded data for a dialogue scene: actors drawn as a body sprite with an
 * optional expression sprite, entries that name each actor's asset, side and first expression, and
 * the ordered lines. The reader builds each actor entry and loads its actor. Dialogue.Initialize
 * then mirrors right-side actors and applies their initial expressions, so it needs the entries
 * already read.
 */
namespace IxteTia.Escapement.Game {
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using IxteTia.Escapement.Components;
    using IxteTia.Escapement.Utility;

    public class DialogueActor : Entity {
        public Sprite Body {
            get;
            set;
        }

        [ContentSerializer(Optional=true)]
        public TransitionSprite Expression {
            get;
            set;
        }

        public DialogueActor() {
            Color = Color.Transparent;
        }

        /// <summary>
        /// Body must be set before the actor is added to a scene. It is attached to this entity and
        /// to the scene's main layer at depth 0, and the expression, if there is one, at depth 10.
        /// </summary>
        public override void Added() {
            base.Added();
            Body.Depth = 0;
            Add(Body);
            Scene.MainLayer.Add(Body);
            if (Expression != null) {
                Expression.Depth = 10;
                Add(Expression);
                Scene.MainLayer.Add(Expression);
            }
        }

        public void SetExpression(int index) {
            if (Expression == null) {
                return;
            }

            // Expression frames are 256-pixel squares in a grid four columns wide, read left to
            // right and then top to bottom. Index 6 gives column 2, row 1, which is the rectangle
            // (512, 256, 256, 256).
            int indexX = index % 4;
            int indexY = index / 4;
            // Switches the frame at once, with no blending.
            Expression.Set(new Rectangle(indexX  * 256, indexY  * 256, 256, 256));
        }

        public void SetExpression(int index, float time) {
            if (Expression == null) {
                return;
            }

            int indexX = index % 4;
            int indexY = index / 4;
            // Uses the same frame mapping as above, but the sprite blends from the previous frame
            // over the given time. A time of 0 or less switches without blending.
            Expression.Set(new Rectangle(indexX  * 256, indexY  * 256, 256, 256), time);
        }

    }

    public class DialogueActorEntry {
        public class DialogueActorEntryReader : ContentTypeReader<DialogueActorEntry> {
            protected override DialogueActorEntry Read(ContentReader input, DialogueActorEntry existingInstance) {
                DialogueActorEntry entry = existingInstance;
                if (entry == null) {
                    entry = new DialogueActorEntry();
                }
                // Fields are read in a fixed order (name, content name, side, initial expression),
                // and this order must match how the content was written.
                entry.ActorName = input.ReadString();
                entry.ActorContentName = input.ReadString();
                entry.Side = input.ReadObject<DialogueSide>();
                entry.InitialExpression = input.ReadInt32();
                // The actor asset is loaded from the Actors folder only when a content name is
                // given. Initialize skips any entry whose Actor is null.
                if (!string.IsNullOrEmpty(entry.ActorContentName)) {
                    entry.Actor = input.ContentManager.Load<DialogueActor>(System.IO.Path.Combine("Actors", entry.ActorContentName));
                }
                return entry;
            }
        }

        public string ActorName {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public string ActorContentName {
            get;
            set;
        }

        [ContentSerializerIgnore]
        public DialogueActor Actor {
            get;
            set;
        }

        public DialogueSide Side {
            get;
            set;
        }

        [ContentSerializer(Optional = true)]
        public int InitialExpression {
            get;
            set;
        }

        [ContentSerializerIgnore]
        public float Amount {
            get;
            set;
        }
    }

    public class DialogueEntry {
        public int Actor {
            get;
            set;
        }

        public int Emotion {
            get;
            set;
        }

        public string Message {
            get;
            set;
        }
    }

    public class Dialogue {

        [ContentSerializer(CollectionItemName = "Actor")]
        public List<DialogueActorEntry> Actors {
            get;
            set;
        }

        [ContentSerializer(CollectionItemName = "DialogueEntry")]
        public List<DialogueEntry> Entries {
            get;
            set;
        }

        /// <summary>
        /// Indexes directly into Entries, so an index outside the list throws, as List indexing
        /// does.
        /// </summary>
        public DialogueEntry this[int index] {
            get { return Entries[index]; }
        }

        public void Initialize() {
            for (int i = 0; i < Actors.Count; i++) {
                if (Actors[i].Actor != null) {
                    // Actors on the right side are mirrored horizontally, the expression along
                    // with the body, so both face the same way.
                    Actors[i].Actor.Body.FlipHorizontal = Actors[i].Side == DialogueSide.Right;

                    if (Actors[i].Actor.Expression != null) {
                        Actors[i].Actor.Expression.FlipHorizontal = Actors[i].Side == DialogueSide.Right;
                        Actors[i].Actor.SetExpression(Actors[i].InitialExpression);
                    }
                }
            }
        }
    }
}
