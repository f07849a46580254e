/*
 * Trigger that clears its own TrigEnabled flag and then adds a checkpoint through
 * CheckpointRepository when it trips; the constructor attaches the handler.
 */
#region File Description
#endregion

#region Using Statements
using System;
using Telveza.Gameplay;
#endregion

namespace Telveza.Gameplay
{
    [EntityGroup("Triggers")]
    public class Checkpoint : Trigger
    {
        public Checkpoint()
        {
            this.OnTrip += new EventHandler(Checkpoint_OnTrip);
        }

        void Checkpoint_OnTrip(object sender, EventArgs e)
        {
            this.TrigEnabled = false;

            CheckpointRepository.Instance.AddCheckpoint();
        }
    }
}
