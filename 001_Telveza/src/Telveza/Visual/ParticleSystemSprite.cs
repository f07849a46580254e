/*
 * Builds a flat vertex array for a batch of particles: each particle becomes a rotated textured
 * square made of two triangles, six vertices in all, placed in screen space through the camera
 * with parallax. GetVertices returns the same array Setup fills, so Setup has to run with the
 * current particles before the vertices are used.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Telveza.Visual
{
    public class ParticleSystemSprite : ShadedSprite
    {
        private VertexPositionColorTexture[] vertices;

        public ParticleSystemSprite(int capacity)
        {
            // Six vertices per particle (two triangles of three); Setup writes 6 *
            // particles.Length entries, so particles.Length must not exceed capacity.
            vertices = new VertexPositionColorTexture[capacity * 3 * 2];
        }

        public void Setup(Particle[] particles, Camera camera, float parallax)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                Color c = particles[i].color;
                // Dead particles keep their slot but get fully transparent black, so the array
                // layout stays the same.
                if (!particles[i].alive)
                    c = new Color((byte)0, (byte)0, (byte)0, (byte)0);

                // Rotated half-diagonal offsets; at rot 0 both equal size, giving corners at pos
                // plus or minus (size, size). The corner (size, size) turns to (yr, xr).
                float xr = ((float)Math.Cos(particles[i].rot) + (float)Math.Sin(particles[i].rot)) * particles[i].size;
                float yr = ((float)Math.Cos(particles[i].rot) - (float)Math.Sin(particles[i].rot)) * particles[i].size;

                vertices[6 * i + 0].Position = ZZero(camera.VirtualToScreen(particles[i].pos + new Vector2(-xr, yr), parallax));
                vertices[6 * i + 0].TextureCoordinate = new Vector2(0.0f, 0.0f);
                vertices[6 * i + 0].Color = c;

                vertices[6 * i + 1].Position = ZZero(camera.VirtualToScreen(particles[i].pos + new Vector2(yr, xr), parallax));
                vertices[6 * i + 1].TextureCoordinate = new Vector2(1.0f, 0.0f);
                vertices[6 * i + 1].Color = c;

                vertices[6 * i + 2].Position = ZZero(camera.VirtualToScreen(particles[i].pos + new Vector2(-yr, -xr), parallax));
                vertices[6 * i + 2].TextureCoordinate = new Vector2(0.0f, 1.0f);
                vertices[6 * i + 2].Color = c;

                // The second triangle reuses corners 2 and 1 and adds corner 5, sharing the
                // diagonal with the first triangle.
                vertices[6 * i + 3] = vertices[6 * i + 2];
                vertices[6 * i + 4] = vertices[6 * i + 1];

                vertices[6 * i + 5].Position = ZZero(camera.VirtualToScreen(particles[i].pos + new Vector2(xr ,-yr), parallax));
                vertices[6 * i + 5].TextureCoordinate = new Vector2(1.0f, 1.0f);
                vertices[6 * i + 5].Color = c;
            }
        }

        public override VertexPositionColorTexture[] GetVertices()
        {
            return vertices;
        }

        protected Vector3 ZZero(Vector2 v)
        {
            return new Vector3(v.X, v.Y, 0.0f);
        }
    }
}
