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
    }
}
