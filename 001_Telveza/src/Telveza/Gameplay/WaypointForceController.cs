using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Telveza.Utilities;
using Microsoft.Xna.Framework;

namespace Telveza.Gameplay
{
    /// <summary>
    /// Designed to be 'accurate' to the old engine's movement. Known bugs::
    /// may shove things out of the way if it can when blocked
    /// </summary>
    public class WaypointForceController : MoveController
    {
        /// <summary>
        /// Not referenced; HandleJob uses its own squared constant.
        /// </summary>
        private const float DEST_EPSILON = 50f;

        private class FCtl : FarseerGames.FarseerPhysics.Dynamics.Controller
        {
            private WaypointForceController p;
            private bool normalize;

            public FCtl(WaypointForceController parent, bool n)
            {
                p = parent;
                normalize = n;
            }

            /// <summary>
            /// Spring force toward dest, damped by velocity. When normalized, the pull has constant
            /// magnitude k whatever the distance.
            /// </summary>
            public override void Update(float dt)
            {
                if (p.gogogo)
                {
                    Vector2 force = p.dest - p.b.Position;
                    // A body exactly at dest gets no pull, since a zero vector has no direction.
                    if (normalize && force != Vector2.Zero) force.Normalize();
                    p.b.ApplyForce((p.k * force) - (p.d * p.b.LinearVelocity));
                }
            }

            public override void Validate()
            {
                
            }
        }


        IMoveControllable p;
        FCtl fctl;
        Body b;
        Vector2 dest;

        float k;
        float d;

        bool gogogo;

        public WaypointForceController(IMoveControllable parent, bool norm)
        {
            p = parent;
            fctl = new FCtl(this, norm);
            b = p.MovingBody;

            k = p.ForceConstant;
            d = p.DampingCoefficient;
        }

        /// <summary>
        /// Copies the physics position back to the job-queue entity before jobs are handled.
        /// </summary>
        public override void PreJobUpdate()
        {
            p.JQEntity.Position = b.Position;
        }

        public override bool HandleJob(Telveza.Utilities.Job j)
        {
            if (j is MoveJob)
            {
                dest = ((MoveJob)j).destination;
                // Once set, the spring keeps pulling toward the latest destination; nothing clears
                // gogogo.
                gogogo = true;
                JobQueue jq = p.JQEntity.JobQueue;
                const float DISTEP2 = 2500f; // 50 ** 2, but whatever
                // Within 50 units, and with other jobs waiting, the move is treated as reached and
                // requeued at the back of the queue.
                if (jq.Count > 1 && (dest - b.Position).LengthSquared() <= DISTEP2)
                {
                    jq.AddLast(j);
                    return true;
                }
                return false;
            }

            return true; // no unhandled move jobs
        }

        /// <summary>
        /// The force controller acts only while registered with the simulation, from birth until
        /// death.
        /// </summary>
        public override void OnBirth()
        {
            p.PSim.Add(fctl);
        }

        public override void OnDeath()
        {
            p.PSim.Remove(fctl);
        }
    }
}
