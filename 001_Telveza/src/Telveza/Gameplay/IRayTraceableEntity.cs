/*
 * Exposes one collision geometry used for ray tracing against the entity.
 */
using FarseerGames.FarseerPhysics.Collisions;

namespace Telveza.Gameplay
{
    public interface IRayTraceableEntity
    {
        Geom RayTraceGeom { get; }
    }
}
