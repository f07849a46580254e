/*
 * Exposes one physics body; ExplosiveCrate scales gib velocities through it.
 */
using FarseerGames.FarseerPhysics.Dynamics;

namespace Telveza.Gameplay
{
    public interface IPlayerAttackable
    {
        Body AttackableBody { get; }
    }
}
