/*
 * Implemented by entities that react when another entity attacks them.
 */
namespace Telveza.Gameplay
{
    public interface IAttackable
    {
        void Attack(Entity attacker);
    }
}
