using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Telveza.Utilities;
using Microsoft.Xna.Framework;

namespace Telveza.Gameplay
{
    /// <summary>
    /// Abstract class to define the update of an entity controllable by a more spaghetti-esque movement
    /// engine than JobQueueEntity. Reasons for this include the relative non-feasability of implementing the
    /// JobQueue system into FarseerTK, the non/bandwagonism of JobQueueEntity approach, and having a reason to
    /// write spaghetti code while I can.
    /// </summary>
    public abstract class MoveController
    {
        /// <summary>
        /// Returns null for any enum value without a case here.
        /// </summary>
        public static MoveController construct(IMoveControllable p, MoveControlEnum e)
        {
            switch (e)
            {
                case MoveControlEnum.WaypointSpringy:
                    return new WaypointForceController(p, false);
                case MoveControlEnum.WaypointPlatform:
                    return new WaypointForceController(p, true);
                case MoveControlEnum.Stationary:
                    return new StationaryController(p);
                default:
                    return null;
            }
        }
        
        public virtual void OnBirth() { }
        public virtual void OnDeath() { }

        public virtual void PreJobUpdate() { }
        /// <summary>
        /// True means the job needs no further move handling. The base class accepts every job.
        /// </summary>
        public virtual bool HandleJob(Job j) { return true; }
    }
}
