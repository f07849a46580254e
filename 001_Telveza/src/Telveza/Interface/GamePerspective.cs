using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Telveza.Audio;
using Telveza.Visual;
using Telveza.Gameplay;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Interface
{
    /// <summary>
    /// The main game perspective
    /// </summary>
    public class GamePerspective : Perspective
    {
        private static GamePerspective current;
        public static GamePerspective Current { get { return current; } }

        private Camera camera;
        private CameraController cameraControl; //The camera controller
        private Renderer renderer;

        private Level level; //The level geometry and objects
        private byte[] levelData; //The data the level was loaded from

        private bool calledOnDeath; //Whether we've called the player on death or not

        public GamePerspective()
        {
            // The level of the previous Current perspective is unloaded before this one replaces
            // it.
            Unload();
            current = this;
            renderer = ApplicationMgr.Instance.Renderer;
            camera = new Camera(ApplicationMgr.Instance.Resolution);
            ApplicationMgr.Instance.PlayerControl.SetCamera(camera);
        }

        public static void Unload()
        {
            if (current != null && current.level != null)
            {
                current.level.Unload();
            }
        }

        public void LoadCustomLevel(string name, bool createCheckpoint)
        {
            FileStream stream = File.OpenRead(name);
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, (int)stream.Length);
            stream.Close();
            
            LoadLevel(data, createCheckpoint);
        }

        /// <summary>
        /// Loads a new level into the game perspective
        /// </summary>
        /// <param name="name">The name of the level to load</param>
        public void LoadLevel(string name, bool createCheckpoint = true)
        {
            // Levels are loaded as raw bytes from the content path Levels\.
            byte[] data = ApplicationMgr.Instance.LoadContent<byte[]>(@"Levels\" + name);
            LoadLevel(data, createCheckpoint);
        }

        /// <summary>
        /// Loads a new level into the game perspective
        /// </summary>
        /// <param name="data">The level's binary data</param>
        public void LoadLevel(byte[] data, bool createCheckpoint)
        {
            if (level != null)
            {
                // The old level is unloaded before the new one replaces it.
                level.Unload();
            }

            // Kept so that LevelData can restart the level from its initial state.
            levelData = data;

            //Create a binary formatter with a binary buffer
            MemoryStream stream = new MemoryStream(data);
            stream.Position = 0;
            BinaryFormatter format = new BinaryFormatter();
            // The binder resolves the type names in the stream while the Level is rebuilt.
            format.Binder = new LevelBinder();
            level = (Level)format.Deserialize(stream);

            //Set up camera
            cameraControl = new EntityFollowCamera();
            cameraControl.Camera = camera;
            (cameraControl as EntityFollowCamera).FollowEntity = level.Player;
            // FollowEntity may be null; the camera only jumps to the player when one exists.
            if (level.Player != null)
            {
                camera.Position = level.Player.Position;
            }

            //Load in script
            if (level.Script != null)
            {
                level.Script.SetLevel(level);
                level.Script.Begin();
            }

            //Play music
            if (level.Music != null && level.Music != "")
            {
                AudioMgr.Instance.PlayMusic(level.Music);
            }

            //Call the player on death if he's already dead
            calledOnDeath = false;
            // A level without a player counts as already dead, so the script's OnDeath never fires
            // for it.
            if (level.Player == null)
            {
                calledOnDeath = true;
            }

            //Create a new checkpoint.
            if (createCheckpoint)
            {
                CheckpointRepository.Instance.NewLevelLoaded();
            }
        }

        #region Rendering

        public void RequestScreenShot(ScreenShot screenShot)
        {
            renderer.PendScreenshot(screenShot);
        }
        
        /// <summary>
        /// Draws the level
        /// </summary>
        public void Draw()
        {
            if (level == null) return;
            ApplicationMgr.Instance.Graphics.Clear(level.BGColor); //Clear to the background color

            //Draw the level layers
            foreach (Layer layer in level.Layers)
            {
                layer.Draw(renderer, camera, Color.White);
            }
            if (level.Script != null) level.Script.Draw(renderer);

            //If the editor isn't active, draw the player controls
            if (ApplicationMgr.Instance.PlayerControl != null && level.Player != null && ApplicationMgr.Instance.CurrentPerspective == this)
            {
                // Player controls are drawn only while this perspective is the current one.
                ApplicationMgr.Instance.PlayerControl.Draw(level.Player);
            }

            // Pending screenshots are taken after the layers, script and controls are drawn, and
            // before checkpoint drawing.
            renderer.TakeScreenShots();

            CheckpointRepository.Instance.Draw(renderer);
        }
        #endregion
        #region Simulation

        /// <summary>
        /// Updates the game perspective
        /// </summary>
        /// <param name="dt">The number of MS since the last frame</param>
        public void Update(float dt)
        {
            // Update needs a loaded level, unlike Draw, which returns when there is none.
            CheckpointRepository.Instance.Update();

            if (level.Script != null)
            {
                level.Script.Update(); //Update the level's script
            }

            //Update the level itself
            level.Update(camera, dt);

            //Update the camera behavior
            if (this.cameraControl != null)
            {
                cameraControl.UpdateCamera();
            }
            
            //Check player death (mainly to call OnDeath at the right time)
            if (!calledOnDeath)
            {
                // This fires at most once per load; LoadLevel resets calledOnDeath.
                if (level.Player == null || !level.Player.IsAlive)
                {
                    if(level.Script != null) level.Script.OnDeath();
                    calledOnDeath = true;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The game's current level. May be null.
        /// </summary>
        public Level Level { get { return level; } }

        /// <summary>
        /// The data the current level was loaded from, to play it again from the start.
        /// </summary>
        public byte[] LevelData { get { return levelData; } }

        /// <summary>
        /// The game's current camera.
        /// </summary>
        public Camera Camera { get { return camera; } }

        /// <summary>
        /// Sets the current camera control algorithm
        /// </summary>
        public CameraController CameraControl { get { return cameraControl; } set { cameraControl = value; } }
        #endregion
    }
}
