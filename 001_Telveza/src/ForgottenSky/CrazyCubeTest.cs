/*
 * Level script that, on start, queues three MoveJobs on the CheeseCube entity toward the positions
 * of Cheese1, Cheese2 and Cheese3, in that order, and names prot_shelter as the next level.
 */
using Telveza;
using Telveza.Gameplay;
using Telveza.Utilities;

namespace ForgottenSky
{
    public class CrazyCubeTest : Script
    {
        Layer gameplay;
        JobQueueEntity cube;

        public override void Begin()
        {
            base.Begin();

            this.gameplay = Level.GetLayer("Gameplay");
            // The cast throws if CheeseCube is not a JobQueueEntity.
            this.cube = (JobQueueEntity)this.gameplay.GetEntity("CheeseCube");
            this.cube.JobQueue.AddLast(new MoveJob(this.gameplay.GetEntity("Cheese1").Position));
            this.cube.JobQueue.AddLast(new MoveJob(this.gameplay.GetEntity("Cheese2").Position));
            this.cube.JobQueue.AddLast(new MoveJob(this.gameplay.GetEntity("Cheese3").Position));
        }

        protected override void LoadNextLevel()
        {
            LoadLevel("prot_shelter");
        }
    }
}
