/*
 * Gib kinds; each value is four times its declaration index, and two of them add one.
 */
namespace Telveza.Gameplay
{
    public enum GibType
    {
        CrateGibs           = 0 * 4,
        PlayerGibs          = 1 * 4,
        ExplosiveCrateGibs  = 2 * 4 + 1,
        GrinderGibs         = 3 * 4 + 1,
        FungusGibs          = 4 * 4,
    }
}
