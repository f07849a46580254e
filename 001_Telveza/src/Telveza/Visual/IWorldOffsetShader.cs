/*
 * Shader that holds a world offset vector that can be read and written.
 */
using Microsoft.Xna.Framework;

namespace Telveza.Visual
{
    public interface IWorldOffsetShader
    {
        Vector2 WorldOffset { get; set; }
    }
}
