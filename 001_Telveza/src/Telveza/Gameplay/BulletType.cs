/*
 * Names the two bullet kinds: normal and fungus.
 */
namespace Telveza.Gameplay
{
    public enum BulletType
    {
        NormalBullet,
        FungusBullet,
    }
}
