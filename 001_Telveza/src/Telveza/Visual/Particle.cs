/*
 * Mutable particle state: position and rotation with their velocities, size, mass, life, an alive
 * flag, color and accumulated force.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Visual
{
    public struct Particle
    {
        public Vector2 pos;
        public float rot;

        public Vector2 vel;
        public float angvel;

        public float size;
        public float mass;

        public float life;
        public bool alive;

        public Color color;
        public Vector2 forceAccum;
    }
}
