/*
 * Before each job update, zeroes the body's velocity and snaps the body to the entity's position;
 * both are taken from the parent at construction.
 */
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace Telveza.Gameplay
{
    public class StationaryController : MoveController
    {
        private JobQueueEntity e;
        private Body b;

        public StationaryController(IMoveControllable parent)
        {
            e = parent.JQEntity;
            b = parent.MovingBody;
        }

        public override void PreJobUpdate()
        {
            b.LinearVelocity = Vector2.Zero;
            b.Position = e.Position;
        }
    }
}
