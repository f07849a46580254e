/*
 * Builds a textured strip for drawing a rope. SetRopeLinks samples a Catmull-Rom curve through the
 * link points, five samples per link, and carries a texture coordinate that grows with each link's
 * length. It then turns each connected step between samples into two screen-space triangles,
 * texels units wide. GetVertices and GetSkeleton return array copies of the results.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Visual
{
    public abstract class ShadedSprite
    {
        public abstract VertexPositionColorTexture[] GetVertices();
    }

    class RopeSprite : ShadedSprite
    {
        List<VertexPositionColorTexture> verts = new List<VertexPositionColorTexture>();
        List<Vector2> skeleton = new List<Vector2>();
        List<float> texcoords = new List<float>();
        List<bool> connectivity = new List<bool>();
        
         public override VertexPositionColorTexture[] GetVertices()
        {
            return verts.ToArray();
        }

         public Vector2[] GetSkeleton()
         {
             return skeleton.ToArray();
         }

        public void SetRopeLinks(Camera camera, float parallax, Vector2[] v, bool[] connected, int texels)
        {
            int dmul = 5; // 1 to n splitting of control points
            skeleton.Clear();
            texcoords.Clear();
            connectivity.Clear();
            float texCoordX = 0;

            // With n points there are n-1 links and 5(n-1) samples. v[n-1] itself is never sampled
            // because frac stays below 1. connected needs at least n-1 entries.
            for (int i = 0; i < v.Length - 1; i ++)
            {
                // Neighbors are clamped at the ends, and next to a break they are replaced by the
                // link's own endpoint. This keeps the curve from bending toward a disconnected
                // piece.
                int i0 = Math.Max(i - 1, 0);
                int i1 = i;
                int i2 = i + 1;
                int i3 = Math.Min(i + 2, v.Length - 1);

                // Don't use neighboring points on broken points:
                if (!connected[i0]) i0 = i1;
                if (i2 < v.Length - 1 && !connected[i2]) i3 = i2;

                Vector2 p0 = v[i0];
                Vector2 p1 = v[i1];
                Vector2 p2 = v[i2];
                Vector2 p3 = v[i3];

                // The texture repeats once per texels of length: a 64-unit link with texels 32
                // advances the V coordinate by 2.
                float tfactor = (p1 - p2).Length() / texels;

                for (int j = 0; j < dmul; j++)
                {
                    float frac = ((float)j / (float)dmul);
                    skeleton.Add(Vector2.CatmullRom(p0, p1, p2, p3, frac));
                    texcoords.Add(texCoordX + frac * tfactor);
                    // Every sample of link i takes that link's connectivity, so a broken link
                    // emits no quads.
                    connectivity.Add(connected[i]);
                }

                texCoordX += tfactor;
            }

            // Generate quads 
            verts.Clear();
            // Each quad spans sample i to i+1, offset by half of texels (integer division) along
            // each sample's normal. It is split into triangles (pos0,pos1,pos3) and
            // (pos0,pos3,pos2), with U 0 on the + side and 1 on the - side.
            for (int i = 0; i < skeleton.Count - 1; i ++)
            {
                if (connectivity[i])
                {
                    Vector2 n0 = GetNormal(i);
                    Vector2 n1 = GetNormal(i + 1);
                    Vector2 p0 = skeleton[i];
                    Vector2 p1 = skeleton[i + 1];
                    Vector3 pos0 = ZZero(camera.VirtualToScreen(p0 + n0 * (texels / 2), parallax));
                    Vector3 pos1 = ZZero(camera.VirtualToScreen(p0 - n0 * (texels / 2), parallax));
                    Vector3 pos2 = ZZero(camera.VirtualToScreen(p1 + n1 * (texels / 2), parallax));
                    Vector3 pos3 = ZZero(camera.VirtualToScreen(p1 - n1 * (texels / 2), parallax));

                    verts.Add(new VertexPositionColorTexture(pos0, Color.White, new Vector2(0, texcoords[i])));
                    verts.Add(new VertexPositionColorTexture(pos1, Color.White, new Vector2(1, texcoords[i])));
                    verts.Add(new VertexPositionColorTexture(pos3, Color.White, new Vector2(1, texcoords[i + 1])));
                    verts.Add(new VertexPositionColorTexture(pos0, Color.White, new Vector2(0, texcoords[i])));
                    verts.Add(new VertexPositionColorTexture(pos3, Color.White, new Vector2(1, texcoords[i + 1])));
                    verts.Add(new VertexPositionColorTexture(pos2, Color.White, new Vector2(0, texcoords[i + 1])));
                }
            }
        }

        private Vector3 ZZero(Vector2 vect)
        {
            return new Vector3(vect.X, vect.Y, 0);
        }

        /// <summary>
        /// Uses a central difference inside the curve and a one-sided difference at either end.
        /// (dir.Y, -dir.X) is the unit direction turned a quarter turn.
        /// </summary>
        private Vector2 GetNormal(int i)
        {
            Vector2 dir;
            if (i == 0)
                dir = skeleton[i + 1] - skeleton[i];
            else if (i == skeleton.Count - 1)
                dir = skeleton[i] - skeleton[i - 1];
            else
                dir = skeleton[i + 1] - skeleton[i - 1];
            dir.Normalize();
            return new Vector2(dir.Y, -dir.X);
        }
    }
}
