// Replacement of the Farseer Physics members this project calls, written for this project:
// the enums, and the types that make the namespaces the engine imports exist.
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Enums
{
    /// <summary>
    /// Collision category bits. A pair of geoms collides when either one's CollidesWith includes
    /// the other's category.
    /// </summary>
    [Flags]
    public enum CollisionCategories
    {
        None = 0,
        Cat1 = 1, Cat2 = 2, Cat3 = 4, Cat4 = 8, Cat5 = 16,
        All = int.MaxValue
    }

    /// <summary>
    /// How the friction of two touching geoms is combined.
    /// </summary>
    public enum FrictionType
    {
        Average,
        Minimum
    }
}

namespace FarseerGames.FarseerPhysics.Interfaces
{
    /// <summary>
    /// A broad phase that can be handed to the simulator. The simulator always uses its own grid.
    /// </summary>
    public interface IBroadPhaseCollider
    {
    }
}

namespace FarseerGames.FarseerPhysics.Mathematics
{
    /// <summary>
    /// 2D vector helpers used by the simulator.
    /// </summary>
    public static class Calculator
    {
        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// The velocity of a point at offset r on a body turning at w.
        /// </summary>
        public static Vector2 Cross(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }

        public static Vector2 Rotate(Vector2 v, float angle)
        {
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            return new Vector2(cos * v.X - sin * v.Y, sin * v.X + cos * v.Y);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Factories
{
    using FarseerGames.FarseerPhysics.Collisions;

    /// <summary>
    /// Builds the outlines of the shapes the geom factory makes.
    /// </summary>
    public static class VerticesFactory
    {
        /// <summary>
        /// Corners of a w by h rectangle centred on the origin, in the winding every geom uses.
        /// </summary>
        public static Vertices CreateRectangle(float width, float height)
        {
            Vertices v = new Vertices();
            v.Add(new Vector2(-width / 2, -height / 2));
            v.Add(new Vector2(width / 2, -height / 2));
            v.Add(new Vector2(width / 2, height / 2));
            v.Add(new Vector2(-width / 2, height / 2));
            return v;
        }

        /// <summary>
        /// A regular polygon with vertex k at angle 2πk/edges.
        /// </summary>
        public static Vertices CreateCircle(float radius, int edges)
        {
            Vertices v = new Vertices();
            for (int k = 0; k < edges; ++k)
            {
                double a = 2 * Math.PI * k / edges;
                v.Add(new Vector2(radius * (float)Math.Cos(a), radius * (float)Math.Sin(a)));
            }
            return v;
        }
    }
}
