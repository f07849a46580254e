/*
 * Applies a fixed force vector to one physics body on every update; callers set the public force
 * field, which starts at zero, and Validate does nothing.
 */
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;


namespace Telveza.Gameplay
{
    public class SimpleController : Controller
    {
        public Body body;
        public Vector2 force;

        public SimpleController(Body b)
        {
            body = b;
            force = Vector2.Zero;
        }

        public override void Update(float dt)
        {
            body.ApplyForce(force);
        }

        public override void Validate()
        {
        }

        
    }
}
