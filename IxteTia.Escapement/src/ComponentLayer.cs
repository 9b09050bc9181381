/*
 * Keeps an ordered list of components for one layer and draws the visible ones in list order
 * between Batcher.Begin and Batcher.End, using the layer's optional Effect. When SortComparer is
 * set, Draw re-sorts the list in place first, so that order replaces manual placement; otherwise
 * order comes from Add, MoveUp and MoveDown. Add, Remove and Clear keep each component's Layer
 * property in step with membership.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement
{
    public class ComponentLayer : Layer
    {
        #region Fields.

        private List<Component> componentsToDraw;

        #endregion

        #region Properties.

        public Effect Effect
        {
            get;
            set;
        }

        public IComparer<Component> SortComparer
        {
            get;
            set;
        }

        #endregion

        #region Constructors.

        public ComponentLayer() : this ("New Layer", 20, null)
        { }

        public ComponentLayer(string name) : this (name, 20, null)
        { }

        public ComponentLayer(string name, IComparer<Component> sortComparer) : this (name, 20, sortComparer)
        { }

        public ComponentLayer(string name, int capacity) : this(name, capacity, null)
        { }

        public ComponentLayer(string name, int capacity, IComparer<Component> sortComparer) : base(name)
        {
            this.componentsToDraw = new List<Component>(capacity);
            this.SortComparer = sortComparer;
        }

        #endregion

        #region Inherited.

        public override void Draw(Camera camera)
        {
            // Insertion sort in place. An element moves only past neighbours that compare strictly
            // greater, so equal components keep their relative order, and a list still sorted from
            // the last frame costs one comparison per element.
            if (SortComparer != null)
            {
                int i;

                for (int j = 1; j < componentsToDraw.Count; j++)
                {
                    Component temp = componentsToDraw[j];

                    for (i = j - 1; (i >= 0) && (SortComparer.Compare(componentsToDraw[i], temp) > 0); i--)
                    {
                        componentsToDraw[i + 1] = componentsToDraw[i];
                    }

                    componentsToDraw[i + 1] = temp;
                }
            }

            Batcher.Begin(camera, Effect);

            for (int i = 0; i < componentsToDraw.Count; i++)
            {
                // Hidden components keep their place in the list and are only skipped this frame.
                if (componentsToDraw[i].IsVisible)
                {
                    componentsToDraw[i].Draw();
                }
            }

            Batcher.End();
        }

        #endregion

        #region Methods.

        /// <summary>
        /// There is no duplicate check, so adding the same component twice draws it twice.
        /// </summary>
        public void Add(Component component)
        {
            component.Layer = this;
            componentsToDraw.Add(component);
        }

        public void Remove(Component component)
        {
            component.Layer = null;
            // Layer is set to null whether or not the component was found; List.Remove drops only
            // the first occurrence.
            this.componentsToDraw.Remove(component);
        }

        public void Clear()
        {
            // Walking backwards means each RemoveAt takes the last element and never shifts the
            // ones still to visit.
            for (int i = componentsToDraw.Count - 1; i >= 0; i--)
            {
                componentsToDraw[i].Layer = null;
                componentsToDraw.RemoveAt(i);
            }
        }

        /// <summary>
        /// Swaps the component with the one before it, so it is drawn one step earlier; a component
        /// that is missing or already first is left alone. A SortComparer, if set, overrides this
        /// on the next Draw.
        /// </summary>
        public void MoveUp(Component component)
        {
            int index = componentsToDraw.IndexOf(component);

            if ((index == -1) || (index == 0))
            {
                return;
            }

            componentsToDraw[index] = componentsToDraw[index - 1];
            componentsToDraw[index - 1] = component;
        }

        public void MoveDown(Component component)
        {
            int index = componentsToDraw.IndexOf(component);

            if ((index == -1) || (index == componentsToDraw.Count - 1))
            {
                return;
            }

            componentsToDraw[index] = componentsToDraw[index + 1];
            componentsToDraw[index + 1] = component;
        }

        #endregion
    }
}
