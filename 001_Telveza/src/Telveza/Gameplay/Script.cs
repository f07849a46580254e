using System;
using Telveza.Application;
using Telveza.Interface;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    /// <summary>
    /// A level's script, named in the level by its full type name. GamePerspective calls Begin after
    /// every load of the level, checkpoints included, then Update every frame.
    /// </summary>
    public abstract class Script
    {
        /// <summary>
        /// Ticks the gibs fly before a dead player revives.
        /// </summary>
        private const int DEATH_TICKS = 60;
        /// <summary>
        /// Ticks the exit lift carries the player before the level ends.
        /// </summary>
        private const int RIDE_TICKS = 240;

        private Level level;
        private bool levelFinished;
        private int deathTicks;
        private int rideTicks;

        /// <summary>
        /// Creates a script by its full type name, searching the script assembly too. An empty name
        /// gives no script.
        /// </summary>
        public static Script Load(string fullTypeName)
        {
            if (fullTypeName == "")
                return null;
            return (Script)ApplicationMgr.Instance.Instantiate(fullTypeName, null);
        }

        public void SetLevel(Level level)
        {
            this.level = level;
        }

        /// <summary>
        /// Gives the player control back, which rides and cutscenes take away, and ends the level
        /// when the player reaches the EndOfLevel trigger.
        /// </summary>
        public virtual void Begin()
        {
            ApplicationMgr.Instance.PlayerControl.Enabled = true;

            Trigger end = level.GetLayer("Gameplay").GetEntity("EndOfLevel") as Trigger;
            if (end != null)
                end.OnTrip += new EventHandler(EndOfLevel_OnTrip);
        }

        /// <summary>
        /// Trips happen inside the physics step, and loading a level unloads the layer whose step
        /// is running, so the level changes on the next Update.
        /// </summary>
        private void EndOfLevel_OnTrip(object sender, EventArgs e)
        {
            levelFinished = true;
        }

        public virtual void Update()
        {
            if (rideTicks > 0 && --rideTicks == 0)
                levelFinished = true;

            if (levelFinished)
            {
                levelFinished = false;
                LoadNextLevel();
            }
            else if (deathTicks > 0 && --deathTicks == 0)
            {
                Revive();
            }
        }

        /// <summary>
        /// Called once when the player dies; the player revives at the last checkpoint.
        /// </summary>
        public void OnDeath()
        {
            deathTicks = DEATH_TICKS;
        }

        private void Revive()
        {
            if (!CheckpointRepository.Instance.LoadCheckpoint())
            {
                byte[] data = GamePerspective.Current.LevelData;
                GamePerspective perspective = new GamePerspective();
                ApplicationMgr.Instance.CurrentPerspective = perspective;
                perspective.LoadLevel(data, true);
            }
        }

        public void Draw(Renderer renderer)
        {
            Resolution r = ApplicationMgr.Instance.Resolution;
            renderer.BeginLayer(false);
            DrawCustomText(renderer, r.ScreenWidth, r.ScreenHeight);
            renderer.EndLayer();
        }

        protected virtual void DrawCustomText(Renderer renderer, int w, int h) { }

        /// <summary>
        /// Called by the base Script when the level is finished.
        /// </summary>
        protected abstract void LoadNextLevel();

        /// <summary>
        /// Switches to a new game perspective playing the named level.
        /// </summary>
        /// <param name="name">The level's path, relative to the content folder's Levels</param>
        protected void LoadLevel(string name)
        {
            GamePerspective perspective = new GamePerspective();
            ApplicationMgr.Instance.CurrentPerspective = perspective;
            perspective.LoadLevel(name, true);
        }

        /// <summary>
        /// Fills the journal with this name on the Gameplay layer, if the level has one.
        /// </summary>
        protected void SetJournalText(string journalName, params string[] pages)
        {
            JournalTrigger journal = level.GetLayer("Gameplay").GetEntity(journalName) as JournalTrigger;
            if (journal != null)
                journal.SetText(pages);
        }

        /// <summary>
        /// The exit lift carries the player up with controls off, then the level ends.
        /// </summary>
        protected void BeginElevatorRide()
        {
            ApplicationMgr.Instance.PlayerControl.Enabled = false;
            rideTicks = RIDE_TICKS;
        }

        protected Level Level { get { return level; } }
    }
}
