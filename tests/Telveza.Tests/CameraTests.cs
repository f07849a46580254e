using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Telveza.Visual;
using Xunit;

namespace Telveza.Tests
{
    public class CameraTests
    {
        [Fact]
        public void VirtualToScreenAppliesParallaxZoomAndScaleAndScreenToVirtualUndoesIt()
        {
            // 1280x720: scale 720/768 = 0.9375, virtual screen 1365x768, centre (682, 384).
            Camera camera = new Camera(new Vector2(100, 50), new Resolution(1280, 720)) { Zoom = 2f };

            // ((130, 80) - 0.5 * (100, 50)) * 2 + (682, 384) = (842, 494), times 0.9375.
            Vector2 screen = camera.VirtualToScreen(new Vector2(130, 80), 0.5f);
            Assert.Equal(new Vector2(789.375f, 463.125f), screen);

            Vector2 back = camera.ScreenToVirtual(screen, 0.5f);
            Assert.Equal(130f, back.X, 3);
            Assert.Equal(80f, back.Y, 3);
        }
    
        [Fact]
        public void ViewBoundsAreInVirtualUnitsAtAnyScreenSize()
        {
            // At 1280x720 the view is 1365x768 virtual units, 384 above and below the centre.
            Camera camera = new Camera(new Vector2(0, 0), new Resolution(1280, 720));

            Assert.True(camera.IsVisible(new Vector2(0, 370), Vector2.Zero));
            Assert.False(camera.IsVisible(new Vector2(0, 390), Vector2.Zero));
        }

        [Fact]
        public void RotatedParticleIsDrawnAsARotatedSquare()
        {
            Camera camera = new Camera(Vector2.Zero, new Resolution(1024, 768));
            ParticleSystemSprite sprite = new ParticleSystemSprite(1);
            sprite.Setup(new[] { new Particle { pos = Vector2.Zero, rot = (float)Math.PI / 4, size = 10, alive = true } }, camera, 1);

            // Corners 0, 1, 2 and 5 lie on a circle of radius 10 * sqrt(2) around the centre,
            // 90 degrees apart.
            Vector2[] corners = new[] { 0, 1, 5, 2 }.Select(i => sprite.GetVertices()[i].Position)
                .Select(p => new Vector2(p.X - 512, p.Y - 384)).ToArray();
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(10 * Math.Sqrt(2), corners[i].Length(), 3);
                Assert.Equal(0f, Vector2.Dot(corners[i], corners[(i + 1) % 4]), 2);
            }
        }

        [Fact]
        public void RopeCurveTakesItsEndTangentFromTheFollowingLink()
        {
            // The sprite is internal to the engine; it is made the way Rope makes it.
            Type ropeSprite = typeof(Camera).Assembly.GetType("Telveza.Visual.RopeSprite");
            object sprite = Activator.CreateInstance(ropeSprite, true);
            Vector2[] links = { new Vector2(0, 0), new Vector2(10, 0), new Vector2(20, 10), new Vector2(30, 20) };
            ropeSprite.GetMethod("SetRopeLinks").Invoke(sprite, new object[] { new Camera(Vector2.Zero, new Resolution(1024, 768)), 1f, links, new[] { true, true, true }, 8 });

            // The middle link's curve runs through links 1 and 2, shaped by links 0 and 3.
            Vector2[] skeleton = (Vector2[])ropeSprite.GetMethod("GetSkeleton").Invoke(sprite, null);
            Assert.Equal(Vector2.CatmullRom(links[0], links[1], links[2], links[3], 0.6f), skeleton[8]);
        }
    }
}
