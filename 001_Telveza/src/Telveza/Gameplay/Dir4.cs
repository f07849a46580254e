/*
 * Four directions, declared in the order Right, Down, Left, Up.
 */
namespace Telveza.Gameplay
{
    public enum Dir4
    {
        Right,
        Down,
        Left,
        Up
    }
}
