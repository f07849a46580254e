/*
 * Exposes the physics body and geometry to grab, plus a grab-mode switch that can only be set.
 */
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using Telveza.Interface;

namespace Telveza.Gameplay
{
    public interface IGrabbable
    {
        Body GrabBody { get; }
        Geom GrabGeom { get; }

        bool GrabMode { set; }
    }
}
