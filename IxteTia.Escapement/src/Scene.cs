using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement
{
    /// <summary>
    /// Owns entities, layers and cameras. Entity adds and removes are only queued and applied by
    /// ResolveEntityChanges, so they may be requested while entities are being updated.
    /// </summary>
    public class Scene
    {
        private TimeSpan transitionOnTime = TimeSpan.Zero;
        private TimeSpan transitionOffTime = TimeSpan.Zero;
        /// <summary>
        /// Transition progress: 0 is fully on, 1 fully off. Starting at 1 makes a new scene
        /// transition on from fully off.
        /// </summary>
        private float transitionPosition = 1;
		private bool isPaused;
        private bool isPopup;
        private SceneState sceneState = SceneState.Idle;
        private bool isExiting = false;
        private bool otherSceneHasFocus = false;
		private double totalTime = 0;
        private PlayerIndex? playerIndex = null;

        // Elapsed Time
        private float elapsedTime = 1.0f / 60.0f;
        private float timeMultiplier = 1.0f;
        
        // Entities
        private readonly Collections.HashSet<Entity> entities;
        private readonly List<Entity> entitiesToAdd;
        private readonly List<Entity> entitiesToRemove;

        // Layers
        public static readonly string DefaultLayerName ="Main";
        private ComponentLayer mainLayer;
        private readonly List<Layer> layers;
        
        // Cameras, This probably is a list to maintain cameras in different viewports (eg, multiplayer)
        private Camera mainCamera;
        private readonly List<Camera> cameras;
        

        public bool IsPaused
		{
            get { return isPaused; }
            set { isPaused = value; }
        }

        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }


        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }

        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }

        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        public SceneState SceneState
        {
            get { return sceneState; }
            protected set { sceneState = value; }
        }

        public ComponentLayer MainLayer {
            get { return mainLayer; }
            protected set { mainLayer = value; }
        }

        public Camera MainCamera {
            get { return mainCamera; }
            protected set { mainCamera = value; }
        }

        internal List<Camera> Cameras {
            get { return cameras; }
        }

        public PlayerIndex? PlayerIndex {
            get { return playerIndex; }
            set { playerIndex = value; }
        }


        /// <summary>
        /// Seconds for the last update, scaled by TimeMultiplier; 1/60 until the first Update.
        /// </summary>
        public float Elapsed{
            get { return elapsedTime; }
        }
        
        /// <summary>
		/// float multipler for the elapsed time.
		/// </summary>
        public float TimeMultiplier{
            get {
                return timeMultiplier;
            }
            set {
                timeMultiplier = MathHelper.Clamp(value, 0.01f, 10);
            }
        }

        /// <summary>
        /// Only Idle, Active and TransitionOff count. Entities are not updated while transitioning
        /// on, hidden or Loaded, but keep updating while transitioning off.
        /// </summary>
        public bool IsActive {
            get {
                return !otherSceneHasFocus &&
                       !isPaused &&
                       ( sceneState == SceneState.Idle ||
                       sceneState == SceneState.Active ||
                       sceneState == SceneState.TransitionOff);
            }
        }



		public Scene ()
		{
            entities = new Collections.HashSet<Entity>();
            entitiesToAdd = new List<Entity>();
            entitiesToRemove = new List<Entity>();

            layers = new List<Layer>();
            cameras = new List<Camera>();

        }

        /// <summary>
        /// The main layer takes DefaultLayerName so the main camera's compositor, which looks
        /// layers up by that name, draws it.
        /// </summary>
        public virtual void Begin(){
            mainLayer = new ComponentLayer(DefaultLayerName);
            AddLayer(mainLayer);
            mainCamera = new Camera();

            mainCamera.Compositor = new LayerCompositor ()
            {
                        UseBackbuffer = true,
                        ClearColor = Color.Transparent,
                        LayerNames =  new List<string>() { DefaultLayerName }
            };

            AddCamera(mainCamera);
        }

        /// <summary>
        /// Queues every registered entity for removal and drops pending adds, so after the resolve
        /// the scene holds no entities.
        /// </summary>
        public virtual void End(){
            RemoveAll();
            entitiesToAdd.Clear();
            ResolveEntityChanges();
        }

        //Handle Input
        public virtual void HandleInput()
		{

		}

        // Update Entities And Handle Transition
        public virtual void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            // Milliseconds to seconds, then scaled: a 16.67 ms frame at multiplier 2 gives 0.0333.
            // totalTime below stays unscaled, in milliseconds.
            elapsedTime = (float) (gameTime.ElapsedGameTime.TotalMilliseconds * 0.001) * timeMultiplier;
            this.otherSceneHasFocus = otherSceneHasFocus;

            if (isExiting)
            {
                // Were exiting
                sceneState = SceneState.TransitionOff;

                // Removal waits until the off transition reaches 1, when UpdateTransition returns
                // false.
                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    Engine.RemoveScene(this);
                }
            }
            else if (coveredByOtherScene)
            {
                // We're covered by another popup
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Scene is doing an Off Transition
                    sceneState = SceneState.TransitionOff;
                }
                else
                {
                    // Scene is Hidden
                    sceneState = SceneState.Hidden;
                }
            }
            else if (UpdateTransition(gameTime, transitionOnTime, -1))
            {
                // Direction -1 moves the position toward 0, fully on; once it gets there the scene
                // becomes Active.
                sceneState = SceneState.TransitionOn;
            }
            else
            {
                sceneState = SceneState.Active;
            }


            // Are we active
            if (IsActive)
            {
                // Counted only while active, so paused or hidden time is excluded.
                totalTime += gameTime.ElapsedGameTime.TotalMilliseconds;

                // Update cameras first
                foreach (var camera in cameras)
                {
                    camera.Update();
                }

                foreach (Entity entity in entities)
                {
                    // Entities removed this frame, even by an earlier entity in this loop, are
                    // skipped while still enumerated.
                    if (!entity.MarkedForRemoval)
                    {
                        entity.Update();
                    }
                }

                // Resolve any changes for the next frame
                ResolveEntityChanges();
            }
        }

        /// <summary>
        /// Moves transitionPosition by elapsed/time in the given direction, -1 toward on and +1
        /// toward off. Returns true while still moving, and false once an end is reached, clamping
        /// to 0..1. A zero time finishes in one call; 500 ms at 16.67 ms per frame takes about 30
        /// calls.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            transitionPosition += transitionDelta * direction;

            if (((direction < 0) && (transitionPosition <= 0)) ||
                ((direction > 0) && (transitionPosition >= 1)))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            return true;
        }
        
        // Details about this haging around:
        // Removal is necessary because
        // we can remove entities from groups/layers when iterating over them,
        // but also to cache component list lookups between frames where
        // different types of entities are shared between cameras / viewports
        // in the same scene
        /// <summary>
        /// Resolves and Changes to add/remove entities. This method
        /// is called mostly called before the next update cycle is executed.
        /// </summary>
        public void ResolveEntityChanges()
        {
            // Removals run before additions, and each list is drained from its end, so entities
            // are handled in reverse of queue order.
            if (entitiesToRemove.Count > 0)
            {
                while (entitiesToRemove.Count > 0)
                {
                    var entity = entitiesToRemove[entitiesToRemove.Count - 1];
                    entitiesToRemove.RemoveAt(entitiesToRemove.Count - 1);

                    // Raise Removed Event
                    entity.Removed();

                    // Unregisters from Entity Manager
                    entities.Remove(entity);

                    // Reset only after Removed() has run, so its handler still sees this Scene and
                    // the removal flag.
                    entity.MarkedForRemoval = false;
                    entity.Scene = null;
                }

            }

            // Scene is set and the entity registered before Added() is raised, so the handler can
            // use the scene.
            if (entitiesToAdd.Count > 0)
            {
                // Register entities that want to be added
                while (entitiesToAdd.Count > 0)
                {
                    var entity = entitiesToAdd[entitiesToAdd.Count - 1];
                    entitiesToAdd.RemoveAt(entitiesToAdd.Count - 1);

                    // Associate With Scene
                    entity.Scene = this;

                    // Registers Entity to this Scene
                    entities.Add(entity);

                    // Raise Added Event
                    entity.Added();
                }
            }
        }

        // Please note also hidden or idle (exiting) states (Fire draw when visible only)
        public virtual void Draw()
        {
            foreach (var camera in cameras) {
                if (camera.IsVisible)
                    camera.Draw ();
            }
        }

        #region Entities
        /// <summary>
        /// Adds an entity.
        /// </summary>
        public T Add <T> (T entity) where T : Entity
        {
            // Only queued. The entity is not updated or returned by GetAll until the next
            // ResolveEntityChanges.
            entitiesToAdd.Add(entity);
            return entity;
        }

        public Entity Add (Entity entity)
        {
            return Add<Entity> (entity);
        }

        /// <summary>
        /// Adds multiple entities
        /// </summary>
        public void Add(params Entity[] entities)
        {
            foreach (var entity in entities)
            {
                Add(entity);
            }
        }

        /// <summary>
        /// Adds a collection of Entities
        /// </summary>
        public void Add(IEnumerable<Entity> entities)
        {
            foreach (var entity in entities)
            {
                Add(entity);
            }
        }


        // Entities passed to remove are only marked here and
        // taken out of this Scene on the next resolve of entity changes;
        // one still waiting to be added is just not added.

        /// <summary>
        /// Removes the entity.
        /// </summary>
        /// <param name="entity">Entity.</param>
        public T Remove <T> (T entity) where T : Entity
        {
            // A pending add is dropped here without being marked and without Removed() being
            // raised.
            if (entitiesToAdd.Remove(entity))
                return entity;
            entitiesToRemove.Add(entity);
            entity.MarkedForRemoval = true;
            return entity;
        }

        public Entity Remove (Entity entity)
        {
            return Remove<Entity> (entity);
        }

        /// <summary>
        /// Removes multiple entities.
        /// </summary>
        public void Remove(params Entity[] entities)
        {
            foreach (var entity in entities)
            {
                Remove(entity);
            }
        }

        /// <summary>
        /// Removes a collection of Entities.
        /// </summary>
        public void Remove(IEnumerable<Entity> entities)
        {
            foreach (var entity in entities)
            {
                Remove(entity);
            }
        }


        /// <summary>
        /// Removes all Entities that match the specified matcher delegate
        /// </summary>
        public void Remove(Predicate<Entity> matcher)
        {
            // Remove only touches the queues, so entities is not modified during this enumeration.
            foreach(var entity in entities)
            {
                if (matcher(entity))
                {
                    Remove(entity);
                }
            }
        }

        /// <summary>
        /// Removes all entities in this scene.
        /// </summary>
        public void RemoveAll()
        {
            // Clearing first keeps an entity already queued from being queued twice. Entities
            // still waiting to be added stay queued.
            if (entitiesToRemove.Count!=0) {
                entitiesToRemove.Clear();
            }
            foreach (Entity entity in entities) {
                entity.MarkedForRemoval = true;
                entitiesToRemove.Add (entity);
            }
        }
        
        /// <summary>
        /// Gets all entities matching the specified type.
        /// </summary>
        /// <returns>The entities of the specified type.</returns>
        public IEnumerable<T> GetAll <T> () where T : Entity {
            // Lazy: filtering runs as the caller enumerates, over registered entities only, not
            // pending adds.
            foreach (var entity in entities) {
                if (entity is T) {
                    yield return (T)entity;
                }
            }
        }

        /// <summary>
        /// Gets all entities matching the specified type and delegate match method.
        /// </summary>
        /// <returns>The entities of the specified type matching the delegate condition.</returns>
        public IEnumerable<T> GetAll <T> (Predicate<T> matcher) where T : Entity {
            foreach (var entity in entities) {
                if (entity is T && matcher((T)entity))
                    yield return ((T)entity);
            }
        }

        #endregion

#region Layers / Groups

        /// <summary>
        /// Removes and cleans up resources allocated by all layers
        /// </summary>
        public void ClearLayers(){
            // Removed() runs while layer.Scene is still set; the link is cleared after.
            foreach(var layer in layers){
                layer.Removed();
                layer.Scene = null;
            }
            layers.Clear();
        }

        /// <summary>
        /// Adds a new layer
        /// </summary>
        public Layer AddLayer(Layer layer){
            // Scene is set before Added() so the layer's handler can use it.
            layer.Scene = this;
            layer.Added();
            layers.Add(layer);
            return layer;
        }

        /// <summary>
        /// Removes a layer
        /// </summary>
        public void RemoveLayer(Layer layer){
            layer.Removed();
            layer.Scene = null;
            layers.Remove(layer);
        }

        /// <summary>
        /// Gets a layer from it's layer name
        /// </summary>
        /// <returns>The layer with the specifid name.</returns>
        public Layer GetLayerByName(string name){
            // The first match wins; null if no layer has the name.
            foreach(var layer in layers){
                if (layer.Name == name) {
                    return layer;
                }
            }
            return null;
        }
        #endregion

        #region Camera & Cameras

        public Camera AddCamera(Camera camera){
            // Scene is assigned before Initialize so the camera can reach it there.
            camera.Scene = this;
            camera.Initialize();
            cameras.Add(camera);
            return camera;
        }


        public void RemoveCamera(Camera camera){
            // Either right or wrong to do this; either way its not the best for transitions.
            cameras.Remove(camera);
            camera.Dispose();
            camera.Scene = null;
        }
        #endregion

        /// <summary>
        /// causes the scene to exit it's transition (if any) and be 
        /// removed from the scene stack
        /// </summary>
        public void ExitScene()
        {
            // If we have a transition off time greater than zero
            if (transitionOffTime == TimeSpan.Zero)
            {
                // no transition, Scene exits
                Engine.RemoveScene(this);
            }
            else
            {
                // Update then runs the off transition and removes the scene when it completes.
                isExiting = true;
            }
        }
	}
}
