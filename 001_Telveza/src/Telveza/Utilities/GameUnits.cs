using Microsoft.Xna.Framework;

namespace Telveza.Utilities
{
    public static class GameUnits
    {
        /// <summary>
        /// Unit vectors indexed in Dir4 order: Right, Down, Left, Up (Y grows downward).
        /// </summary>
        public static readonly Vector2[] UnitDirs = new Vector2[] { new Vector2(1, 0), new Vector2(0, 1), new Vector2(-1, 0), new Vector2(0, -1) };

        /// <summary>
        /// A place far outside any level, for helper entities that are never seen.
        /// </summary>
        public static readonly Vector2 LIMBO = new Vector2(-1000000, -1000000);
    }
}
