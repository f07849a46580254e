/*
 * Three movement control modes: two waypoint variants and stationary.
 */
namespace Telveza.Gameplay
{
    public enum MoveControlEnum
    {
        WaypointSpringy,
        WaypointPlatform,
        Stationary
    }
}
