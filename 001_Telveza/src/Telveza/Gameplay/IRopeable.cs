/*
 * Exposes one physics body that serves as a rope anchor.
 */
using FarseerGames.FarseerPhysics.Dynamics;

namespace Telveza.Gameplay
{
    interface IRopeable
    {
        Body RopeAnchor { get; }
    }
}
