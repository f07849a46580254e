/*
 * Left and right stick deflections, each held as a two-dimensional vector.
 */
using Microsoft.Xna.Framework;

namespace Telveza.Interface
{
    public struct MyGamePadThumbSticks
    {
        public Vector2 Left;
        public Vector2 Right;
    }
}
