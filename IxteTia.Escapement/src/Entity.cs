using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Collections;

namespace IxteTia.Escapement
{
    /// <summary>
    /// Enumerating an Entity walks its Components list.
    /// </summary>
    public class Entity : System.Collections.IEnumerable
    {
        #region Serializable Components

        [ContentSerializerIgnore]
        public Scene Scene { get; internal set; }

        [ContentSerializer(CollectionItemName = "Component")]
        public List<Component> Components { get; private set; }

        // Position of this entity
        [ContentSerializer(Optional = true)]
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        [ContentSerializerIgnore]
        public float X
        {
            get { return position.X; }
            set { position.X = value; }
        }

        [ContentSerializerIgnore]
        public float Y
        {
            get { return position.Y; }
            set { position.Y = value; }
        }

        // Rotation of this entity
        [ContentSerializer(Optional = true)]
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        // Scale of this entity
        [ContentSerializer(Optional = true)]
        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        [ContentSerializerIgnore]
        public float ScaleX
        {
            get { return scale.X; }
            set { scale.X = value; }
        }

        [ContentSerializerIgnore]
        public float ScaleY
        {
            get { return scale.Y; }
            set { scale.Y = value; }
        }

        // Color Tint of this entity
        [ContentSerializer(Optional = true)]
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
        #endregion

        #region Protected Properties and Constructors

        private Vector2 position = Vector2.Zero;
        private float rotation;
        private Vector2 scale = Vector2.One;
        private Color color = Color.White;

        public Entity()
            : this(Vector2.Zero)
        {
        }
        public Entity(Vector2 position)
        {
            this.position = position;
            this.color = Color.White;
            this.Components = new List<Component>();
            // Removals are queued in toRemove until UpdateComponentList runs, so components can be
            // removed while the list is being iterated.
            this.toRemove = new Collections.HashSet<Component>();
            this.MarkedForRemoval = false;
        }

        #endregion
        #region Virtual Methods

        public virtual void Added()
        {
        }

        public virtual void Removed()
        {
        }

        /// <summary>
        /// Called when this Entity is being updated
        /// </summary>
        public virtual void Update()
        {
            // Iterates backward and skips null and inactive components. Queued removals are
            // applied only after every component has updated.
            for (int i = this.Components.Count - 1; i >= 0; i--)
            {
                if (this.Components[i] != null && this.Components[i].IsActive)
                    this.Components[i].Update();
            }
            UpdateComponentList();
        }
        #endregion

        #region Entity Mathematics
        
        /// <summary>
        /// Rotates by Rotation, scales each axis, then adds Position converted to pixels with
        /// Global.PixelsPerMeter. Scale comes after rotation, so non-uniform scale acts along world
        /// axes. For example, (1,0) with no rotation, scale (2,2) and position (1,0) becomes (2 +
        /// PixelsPerMeter, 0).
        /// </summary>
        public void Transform(ref Vector2 input)
        {
            var cos = (float)Math.Cos(rotation);
            var sin = (float)Math.Sin(rotation);
            var x = input.X;
            var y = input.Y;
            input.X = ((((x * cos) - (y * sin)) * scale.X) + (position.X * Global.PixelsPerMeter));
            input.Y = ((((y * cos) + (x * sin)) * scale.Y) + (position.Y * Global.PixelsPerMeter));
        }

        /// <summary>
        /// Transforms every point in place.
        /// </summary>
        public void Transform(Vector2[] points)
        {
            var cos = (float)Math.Cos(rotation);
            var sin = (float)Math.Sin(rotation);
            for (var i = 0; i < points.Length; i++)
            {
                var x = points[i].X;
                var y = points[i].Y;
                points[i].X = ((((x * cos) - (y * sin)) * scale.X) + (position.X * Global.PixelsPerMeter));
                points[i].Y = ((((y * cos) + (x * sin)) * scale.Y) + (position.Y * Global.PixelsPerMeter));
            }
        }

        /// <summary>
        /// Transforms points startVertex through startVertex + vertexCount - 1 in place. That range
        /// must lie inside the array.
        /// </summary>
        public void Transform( Vector2[] points, int startVertex, int vertexCount)
        {
            var cos = (float)Math.Cos(rotation);
            var sin = (float)Math.Sin(rotation);
            for (var i = startVertex; i < startVertex + vertexCount; i++)
            {
                var x = points[i].X;
                var y = points[i].Y;
                points[i].X = ((((x * cos) - (y * sin)) * scale.X) + (position.X * Global.PixelsPerMeter));
                points[i].Y = ((((y * cos) + (x * sin)) * scale.Y) + (position.Y * Global.PixelsPerMeter));
            }
        }

        #endregion

        #region Component Managment

        /// <summary>
        /// Add a frame component to the component list
        /// </summary>
        /// <param name="component">Component to add</param>
        /// <returns>Instance of the added component</returns>
        public Component Add(Component component)
        {
            return Add<Component>(component);
        }

        /// <summary>
        /// Add a frame component to the component list
        /// </summary>
        /// <typeparam name="T">Typeof the class to be added</typeparam>
        /// <param name="component">Component to add</param>
        /// <returns>Instance of the added component</returns>
        public T Add<T>(T component) where T : Component
        {
            // Takes effect at once, unlike Remove. There is no duplicate check, so adding the same
            // instance twice lists it twice. Entity is set before Added so that Added can reach
            // its owner.
            Components.Add(component);
            component.Entity = this;
            component.Added();
            return component;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Components.GetEnumerator();
        }

        /// <summary>
        /// Removes a frame from the component list
        /// </summary>
        /// <param name="component">Instance of the component to remove</param>
        /// <returns>Instance of the removed component</returns>
        public Component Remove( Component component)
        {
            // Deferred: the component stays in Components, and Contains, GetFirst and GetAll still
            // see it, until UpdateComponentList runs.
            toRemove.Add(component);
            updateComponentList = true;
            return component;
        }

        /// <summary>
        /// Removes a frame from the component list
        /// </summary>
        /// <param name="index">Index of the component that is to be removed in the component list</param>
        /// <returns>Instance of the removed component</returns>
        public Component RemoveAt(int index)
        {
            // The list doesn't change until UpdateComponentList, so indices stay the same across
            // several RemoveAt calls before then.
            return Remove(Components[index]);
        }

        /// <summary>
        /// Searches component list for a target component
        /// </summary>
        /// <param name="component">Component to search for</param>
        /// <returns>True if component was found</returns>
        public bool Contains(Component component)
        {
            return Components.Contains(component);
        }

        /// <summary>
        /// Checks if a certain component type was found
        /// </summary>
        /// <typeparam name="T">What type of component to search for</typeparam>
        /// <returns>True if a component type is found in the component list</returns>
        public bool Contains<T>()
        {
            // Uses "is", so subclasses match too, including components that are queued for
            // removal.
            for (var i = 0; i < Components.Count; i++)
            {
                if (Components[i] is T)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the first frame component in the component list that matches type
        /// </summary>
        /// <typeparam name="T">Type of component to find</typeparam>
        /// <returns>Instance of the component, null if not found</returns>
        public T GetFirst<T>() where T : Component
        {
            for (var i = 0; i < Components.Count; i++)
            {
                if (Components[i] is T)
                    return (T)Components[i];
            }
            return null;
        }

        /// <summary>
        /// Will allow iteration over a component list of matching type
        /// </summary>
        /// <typeparam name="T">Type of component to find</typeparam>
        /// <returns>Enumerator</returns>
        public IEnumerable<T> GetAll<T>() where T : Component
        {
            // Lazy: Components is read during enumeration, so components appended while iterating
            // are also yielded.
            for (var i = 0; i < Components.Count; i++)
            {
                if (Components[i] is T)
                    yield return (T)Components[i];
            }
        }

        public IEnumerable<T> GetAll<T>(Predicate<T> pred) where T: Component
        {
            var i = 0;
            while (i < Components.Count)
            {
                var component = Components[i] as T;
                if (component != null && pred(component))
                {
                    yield return component;
                }
                i ++;
            }
        }

        /// <summary>
        /// How many frame components are in list
        /// </summary>
        public int ComponentCount { get { return Components.Count; } }

        bool updateComponentList;
        Collections.HashSet<Component> toRemove;

        /// <summary>
        /// Fast clear out all frame components in a component list
        /// </summary>
        public void RemoveAll()
        {
            // Only queues the removals. The list is emptied on the next UpdateComponentList.
            for (var i = Components.Count - 1; i >= 0; i--)
            {
                Remove(Components[i]);
            }
        }

        /// <summary>
        /// Clean up the list of components that are to be removed
        /// </summary>
        public void UpdateComponentList()
        {
            if (updateComponentList)
            {
                // The flag is cleared before the loop, so queued components are processed once and
                // toRemove is emptied.
                updateComponentList = false;
                foreach (var component in toRemove)
                {
                    // Removed is called while Entity is still set, and Entity is cleared
                    // afterward.
                    Components.Remove(component);
                    component.Removed();
                    component.Entity = null;
                }
                toRemove.Clear();
            }
        }
        /// <summary>
        /// Fast remove self and all components
        /// </summary>
        public void RemoveSelf()
        {
            foreach (var component in Components)
            {
                component.RemoveSelf();
            }
            // Applies queued removals now rather than waiting for the next Update.
            UpdateComponentList();
            // Scene is null when the entity isn't in a scene.
            if (Scene != null)
            {
                Scene.Remove(this);
            }
        }
        #endregion

        #region Entity Managment

        // Mark this entityed as removed to not be accounted for in any upates
        [ContentSerializerIgnore]
        public bool MarkedForRemoval
        {
            get;
            internal set;
        }

        #endregion
    }
}
