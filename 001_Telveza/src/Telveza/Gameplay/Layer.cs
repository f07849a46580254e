using System.Collections.Generic;
using System.Runtime.Serialization;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;

using Telveza.Visual;

namespace Telveza.Gameplay
{
    /// <summary>
    /// Represents one layer(plane) in a level.
    /// Each layer may only contain one player.
    /// </summary>
    public class Layer
    {
        #region Members

        /// <summary>
        /// LayerID rule: brushes hold IDs 0 to BrushCount-1, and each non-brush entity holds
        /// BrushCount plus its index in nonBrushEntities. Save keys, GetEntity(int) and references
        /// stored by ID, such as the elevator cage's parent, all depend on this.
        /// </summary>
        FarseerGames.FarseerPhysics.PhysicsSimulator layerPhysics;

        //Instance vars.
        private string name; //Each layer must also have a unique name so it can be tracked.
        private IList<IGrabbable> grabbableEntities = new List<IGrabbable>(); //Entities that can be picked up and moved by the player.
        private Player player; // The player for the layer.
        private float parallax = 1.0f; //The parallaxification factor for the layer
        private bool postProcess; //Whether or not to apply the post-processing effects.
        private Color tint = Color.White; //A color mask to apply to the layer.

        private BrushTree brushTree = new BrushTree(); //Brushes are uniformly sorted
        private IList<Entity> nonBrushEntities = new List<Entity>(); //Non uniform entities are sorted non hierarchically

        /// <summary>
        /// The subset of nonBrushEntities that implements IRayTraceableEntity, scanned by
        /// Intersect. It must be updated on every add, load and removal.
        /// </summary>
        private IList<Entity> nonBrushTraceEntities = new List<Entity>();
        private Body brushBody;

        //Store entities that need to be processed
        private List<Entity> entitiesToProcess = new List<Entity>();
        private List<Brush> brushesToProcess = new List<Brush>();

        #endregion

        /// <summary>
        /// The number of physics sub-steps per Update. The frame time is split evenly across them.
        /// </summary>
        public static int NUM_PHYSICS_ITERS = 4;

        /// <summary>
        /// Collision categories by role: the world, non-solid effects, the player, enemies and
        /// props.
        /// </summary>
        public static class Categories
        {
            public const CollisionCategories Scenery = CollisionCategories.Cat1;
            public const CollisionCategories Env1 = CollisionCategories.Cat2;
            public const CollisionCategories Player = CollisionCategories.Cat3;
            public const CollisionCategories Enemies = CollisionCategories.Cat4;
            public const CollisionCategories Neutral = CollisionCategories.Cat5;
            /// <summary>
            /// This uses the same bit as Neutral, so the two cannot be told apart by category.
            /// </summary>
            public const CollisionCategories PlaceableBlockade = CollisionCategories.Cat5;
        }

        #region Initialization/Deconstruction

        /// <summary>
        /// Constructor for a layer. This variant does not take an XNA ContentManager as an argument.
        /// </summary>
        /// <param name="name">The name of the layer</param>
        public Layer(string name)
        {
            this.name = name;

            // Gravity of 600 along +Y.
            layerPhysics = new PhysicsSimulator(new Vector2(0.0f, 600.0f));
            layerPhysics.FrictionType = FrictionType.Minimum;
            layerPhysics.MaxContactsToDetect = 4;

            layerPhysics.SetBroadPhaseCollider(new SweepAndPruneCollider(layerPhysics));

            // A static body exposed as BrushBody.
            brushBody = new Body();
            brushBody.IsStatic = true;
            layerPhysics.Add(brushBody);
        }
        #endregion

        #region Serialization

        public void LoadState(SerializationInfo info, string prefix)
        {
            try
            {
                // A missing or unreadable tint key is ignored and leaves the current tint, which
                // is white for a new layer.
                this.tint = (Color)info.GetValue(prefix + "layerTint", typeof(Color));
            }
            catch (System.Exception) { }

            // Unlike the tint, these keys are required; GetSingle and GetBoolean throw if they are
            // absent.
            this.parallax = info.GetSingle(prefix + "layerParallax");
            this.postProcess = info.GetBoolean(prefix + "postProcess");

            List<string> entityTypes = (List<string>)info.GetValue(prefix + "entityTypeList", typeof(List<string>));

            List<Entity> allEntities = new List<Entity>(entityTypes.Count);

            // These lists are rebuilt from scratch, so no entity from a previous load is carried
            // over.
            brushTree = new BrushTree();
            nonBrushEntities = new List<Entity>();
            nonBrushTraceEntities = new List<Entity>();

            if (ApplicationMgr.Instance.EditorMode)
            {
                grabbableEntities = new List<IGrabbable>();
            }

            //Load in the brushes
            List<Brush> brushes = new List<Brush>();
            BrushIO.LoadBrushes(info, prefix + "brushes_", brushes);

            // Brushes go into allEntities first, so each later entity's index there equals its
            // final LayerID.
            foreach (Brush brush in brushes)
            {
                allEntities.Add(brush);
            }
            
            //Restore each entity
            for(int i = 0; i < entityTypes.Count; ++i)
            {
                // Each entity is created from the full type name SaveState wrote, in the saved
                // order.
                Entity entity = (Entity)ApplicationMgr.Instance.Instantiate(entityTypes[i], null);
                allEntities.Add(entity);
                entity.LayerID = allEntities.Count - 1;
                
                // If there are several players, the last one wins.
                if(entity is Player)
                {
                    this.player = entity as Player;
                }
            }

            //Sort entities into respective lists
            foreach(Entity entity in allEntities)
            {
                if(entity is Brush)
                {
                    brushTree.Add(entity as Brush);
                }
                else
                {
                    nonBrushEntities.Add(entity);
                    if(entity is IRayTraceableEntity)
                    {
                        nonBrushTraceEntities.Add(entity);
                    }
                    if(ApplicationMgr.Instance.EditorMode && entity is IGrabbable)
                    {
                        grabbableEntities.Add(entity as IGrabbable);
                    }
                }
            }
            // These are the final IDs. They are set before any LoadState below so that references
            // stored by ID can resolve.
            for(int i = 0; i < nonBrushEntities.Count; ++i)
            {
                nonBrushEntities[i].LayerID = brushTree.BrushCount + i;
            }

            for (int i = 0; i < allEntities.Count; ++i)
            {
                //Grab each entity's name
                if (!(allEntities[i] is Brush))
                {
                    // The name key uses LayerID and the state key uses i. Both give the same
                    // number because brushes precede entities in allEntities.
                    allEntities[i].Name = info.GetString(prefix + "entity" + allEntities[i].LayerID + "_name");
                }
                //Create the entity
                allEntities[i].Create(this);
                //Grab its state
                if (!(allEntities[i] is Brush))
                {
                    allEntities[i].LoadState(info, prefix + "entity" + i + "_");
                }
                // Create runs before LoadState, so the layer is reachable while state loads.
                // OnBirth runs after, so it sees restored fields such as an elevator's noslave.
                // Entities added through AddEntity during OnBirth go straight into
                // nonBrushEntities.
                allEntities[i].OnBirth();
            }

            // The acceleration structure is built once, after every loaded brush is in the tree.
            brushTree.BuildAccelerationStructure();

        }

        public void Unload()
        {
            // The loop repeats until the list is empty, because OnDeath may add entities that the
            // snapshot misses. It only ends once a pass adds none.
            while (nonBrushEntities.Count > 0)
            {
                entitiesToProcess.Clear();
                entitiesToProcess.AddRange(nonBrushEntities);
                foreach (Entity entity in entitiesToProcess)
                {
                    entity.OnDeath();
                    nonBrushEntities.Remove(entity);
                }
            }
        }

        /// <summary>
        /// Saves all of the current layer's entities to a binary buffer
        /// </summary>
        /// <param name="info">The serialization info to save the layer to.</param>
        public void SaveState(SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "layerTint", tint);
            info.AddValue(prefix + "layerParallax", parallax);
            info.AddValue(prefix + "postProcess", postProcess);
            
            //Save all non-brush entity types.
            List<string> entityNames = new List<string>(nonBrushEntities.Count);
            foreach(Entity entity in nonBrushEntities)
            {
                // LoadState instantiates from this full type name. The order here fixes the load
                // order and therefore the LayerIDs.
                entityNames.Add(entity.GetType().FullName);
            }
            info.AddValue(prefix + "entityTypeList", entityNames);
            
            //Save out the brushes.
            BrushIO.SaveBrushes(info, prefix + "brushes_", brushTree.Brushes);

            foreach(Entity entity in nonBrushEntities)
            {
                // Keys use LayerID, which equals BrushCount plus the list index, matching how
                // LoadState reads them back.
                entity.SaveState(info, prefix + "entity" + entity.LayerID + "_");
                // A null name is replaced on the entity itself. GetEntity(string) calls
                // Name.Equals, which throws on a null name.
                if (entity.Name == null) entity.Name = "Unnamed";
                info.AddValue(prefix + "entity" + entity.LayerID + "_name", entity.Name);
            }
        }

        #endregion

        #region Simulation
        /// <summary>
        /// Renders all entities in the current layer that can be seen by the camera.
        /// </summary>
        /// <param name="camera">The current camera frustum</param>
        public void Draw(Renderer renderer, Camera camera, Color tint)
        {
            // This is the per-channel product of the layer tint and the caller's tint; a white
            // caller tint leaves the layer tint unchanged.
            Microsoft.Xna.Framework.Graphics.Color realTint = new Color(this.tint.ToVector4() * tint.ToVector4());

            brushesToProcess.Clear();
            // Only brushes inside the camera box, with the position scaled by parallax, are drawn,
            // while every non-brush entity is drawn. Brushes are submitted first.
            brushTree.GetBrushesWithinBox(camera.Position * parallax, camera.Size, brushesToProcess);

            //Set up the renderer for the layer
            renderer.BeginLayer(postProcess);

            foreach (Brush brush in brushesToProcess)
            {
                brush.Draw(renderer, camera, parallax, realTint);
            }
            foreach (Entity entity in nonBrushEntities)
            {
                entity.Draw(renderer, camera, parallax, realTint);
            }

            renderer.EndLayer();
        }

        /// <summary>
        /// Runs the level simulation.
        /// </summary>
        public void Update(Camera camera, float dt)
        {
            //Run collision detection
            if (nonBrushEntities.Count > 0)
            {
                // Physics steps only while non-brush entities exist. DT is in milliseconds, so DT
                // 16 with 4 iterations gives four steps of 0.004 s.
                for (int i = 0; i < NUM_PHYSICS_ITERS; ++i)
                {
                    layerPhysics.Update(ApplicationMgr.Instance.DT / (NUM_PHYSICS_ITERS * 1000.0f));
                }
            }

            //For each entity, run the think method
            entitiesToProcess.Clear();
            // Iterates over a snapshot, so Think can add or remove entities without breaking the
            // loop.
            entitiesToProcess.AddRange(nonBrushEntities);
            foreach (Entity entity in entitiesToProcess)
            {
                entity.Think();
            }

            //Cull brushes to the camera frustum and think for each
            if (camera != null)
            {
                brushesToProcess.Clear();
                // With a camera, only brushes in its box think; without one, every brush does.
                brushTree.GetBrushesWithinBox(camera.Position * parallax, camera.Size, brushesToProcess);
                foreach (Brush brush in brushesToProcess)
                {
                    brush.Think();
                }
            }
            else
            {
                foreach (Brush brush in brushTree.Brushes)
                {
                    brush.Think();
                }
            }

            //For each entity, if its no longer alive, remove it
            //Update all entities' LayerIDs
            for (int i = 0; i < nonBrushEntities.Count; )
            {
                // Dead entities get OnDeath and leave the lists. i only advances past survivors,
                // whose IDs are renumbered to stay contiguous.
                if (!nonBrushEntities[i].IsAlive)
                {
                    nonBrushEntities[i].OnDeath();
                    if (nonBrushEntities[i] is IRayTraceableEntity)
                    {
                        nonBrushTraceEntities.Remove(nonBrushEntities[i]);
                    }
                    nonBrushEntities.RemoveAt(i);
                }
                else
                {
                    nonBrushEntities[i].LayerID = brushTree.BrushCount + i;
                    ++i;
                }
            }
        }

        /// <summary>
        /// Adds a new entity to the layer
        /// </summary>
        /// <param name="entity">The entity to add</param>
        public void AddEntity(Entity entity)
        {
            // Create and OnBirth run before the entity is listed or given an ID. Anything OnBirth
            // adds, such as an elevator's cage, is listed first and takes the lower ID.
            entity.Create(this);
            entity.OnBirth();
            if (entity is Brush)
            {
                //Ugly, but necessary to keep indices up to date
                brushTree.Add(entity as Brush);
                // Brush IDs come before all others, so one more brush shifts every non-brush ID up
                // by one.
                foreach (Entity e in nonBrushEntities)
                {
                    e.LayerID += 1;
                }
            }
            else
            {
                // The entity is appended, so its ID is the next one past the end.
                entity.LayerID = nonBrushEntities.Count + brushTree.BrushCount;
                nonBrushEntities.Add(entity);
                if (entity is IRayTraceableEntity)
                {
                    nonBrushTraceEntities.Add(entity);
                }
                if (ApplicationMgr.Instance.EditorMode && entity is IGrabbable)
                {
                    grabbableEntities.Add(entity as IGrabbable);
                }
            }
        }

        /// <summary>
        /// Removes an entity from the layer
        /// </summary>
        /// <param name="entity">The entity to remove</param>
        public void RemoveEntity(Entity entity)
        {
            entity.OnDeath();
            if (entity is Brush)
            {
                brushTree.Remove(entity as Brush);
                foreach (Entity e in nonBrushEntities)
                {
                    e.LayerID -= 1;
                }
            }
            else
            {
                // The entity must be in the layer: otherwise IndexOf gives -1 and RemoveAt throws.
                // Only entities after it need new IDs.
                int id = nonBrushEntities.IndexOf(entity);
                nonBrushEntities.RemoveAt(id);

                for (; id < nonBrushEntities.Count; ++id)
                {
                    nonBrushEntities[id].LayerID = brushTree.BrushCount + id;
                }

                if (entity is IRayTraceableEntity)
                {
                    nonBrushTraceEntities.Remove(entity);
                }
                if (ApplicationMgr.Instance.EditorMode && entity is IGrabbable)
                {
                    grabbableEntities.Remove(entity as IGrabbable);
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns an entity from the layer
        /// </summary>
        /// <param name="point">The 2D point to select with</param>
        /// <returns>The intersected entity, or null</returns>
        public Entity GetEntity(Vector2 point)
        {
            Geom intersected = layerPhysics.Collide(point);

            // Only geoms tagged with an Entity count; anything else gives null.
            if (intersected != null && intersected.Tag is Entity)
            {
                return intersected.Tag as Entity;
            }

            return null;
        }

        /// <summary>
        /// Returns an entity from teh layer
        /// </summary>
        /// <param name="id">The entity's layer id</param>
        /// <returns>The entity, or null</returns>
        public Entity GetEntity(int id)
        {
            // Negative ids also take the brush branch, and ids past the end throw.
            if (id < brushTree.BrushCount)
            {
                return brushTree.GetBrush(id);
            }
            return nonBrushEntities[id - brushTree.BrushCount];
        }

        public Entity GetEntity(string name)
        {
            foreach (Entity entity in nonBrushEntities)
            {
                // The comparison is ordinal and case-sensitive, and the first match wins.
                if (entity.Name.Equals(name))
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// "Raycasts" the layer and returns the first intersected object
        /// </summary>
        /// <param name="pos">The ray position</param>
        /// <param name="dir">The ray direction</param>
        /// <param name="categories">The collision categories to cast against</param>
        /// <param name="maxT">The largest possible tValue</param>
        /// <param name="tValue">The value of t at the intersection if an intersection was found</param>
        /// <returns>True if an entity was intersected, false otherwise</returns>
        public bool Intersect(Vector2 pos, Vector2 dir, CollisionCategories categories, float maxT, out Entity intersected, out float tValue)
        {
            Brush intersectedBrush;
            // Brushes are tested first; their tValue is the bound that entity edges must beat.
            brushTree.Intersect(pos, dir, categories, maxT, out intersectedBrush, out tValue);
            intersected = intersectedBrush;

            //Check through any entities that inherite from IRayTraceable
            foreach (Entity entity in nonBrushTraceEntities)
            {
                Geom g = (entity as IRayTraceableEntity).RayTraceGeom;
                if (g == null || !((g.CollisionCategories & categories) != 0))
                {
                    continue;
                }
                Vertices vs = g.WorldVertices;

                // Each edge is tested as a segment, wrapping from the last vertex back to the
                // first.
                for (int i = 0; i < vs.Count; ++i)
                {
                    Vector2 p1 = vs[i];
                    Vector2 p2 = vs[(i + 1) % vs.Count];

                    Vector2 u = p2 - p1;
                    Vector2 v = pos - p1;

                    // Solves pos + s*dir = p1 + r*u. For a parallel edge the determinant is zero,
                    // so r and s become infinite or NaN, fail the test below, and never register a
                    // hit.
                    float invdetA = 1.0f / (dir.X * u.Y - dir.Y * u.X);

                    float a1 = -dir.Y;
                    float a2 = -u.Y;
                    float a3 = dir.X;
                    float a4 = u.X;

                    // r is the fraction along the edge and s is the distance along dir in units of
                    // dir's length. For example, pos (0,0), dir (0,1) and edge (-1,5) to (1,5)
                    // give r 0.5 and s 5.
                    float rValue = invdetA * (v.X * a1 + v.Y * a3);
                    float sValue = invdetA * (v.X * a2 + v.Y * a4);

                    // s > 0 keeps hits strictly in front of the ray; the nearest hit within maxT
                    // wins.
                    if (rValue >= 0 && rValue <= 1 && sValue > 0 && sValue < tValue && sValue < maxT)
                    {
                        tValue = sValue;
                        intersected = entity;
                    }
                }
            }

            return (intersected == null) ? false : true;
        }

        public void GetBrushesWithinBox(Vector2 pos, Vector2 size, List<Brush> brushes)
        {
            brushTree.GetBrushesWithinBox(pos, size, brushes);
        }
        #endregion

        #region Properties

        public string Name { get { return name; } set { name = value; } }
        public Player Player { get { return player; } }
        public PhysicsSimulator PhysicsSim { get { return layerPhysics; } }
        
        public IEnumerable<Entity> NonBrushEntities { get { return nonBrushEntities; } }
        public IEnumerable<Brush> Brushes { get { return brushTree.Brushes; } }
        public IEnumerable<IGrabbable> Grabbables { get { return grabbableEntities; } }

        public float Parallax { get { return parallax; } set { parallax = value; } }
        public bool PostProcess { get { return postProcess; } set { postProcess = value; } }
        public Body BrushBody { get { return brushBody; } }

        public Color Tint { get { return tint; } set { tint = value; } }
        #endregion
    }
}
