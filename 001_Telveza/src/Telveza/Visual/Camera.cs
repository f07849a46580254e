using Microsoft.Xna.Framework;
using Telveza.Application;

namespace Telveza.Visual
{
    /// <summary>
    /// Position, scaled by parallax, maps to the screen centre, and Zoom scales world units into
    /// virtual pixels.
    /// </summary>
    public class Camera
    {
        #region Constructors
        public Camera(Vector2 pos)
        {
            this.Position = pos;
            resolution = ApplicationMgr.Instance.Resolution;
        }
        public Camera(Resolution resolution)
        {
            // Position stays at zero.
            this.resolution = resolution;
        }
        public Camera(Vector2 pos, Resolution resolution)
        {
            this.Position = pos;
            this.resolution = resolution;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Determines if a given point/square is visible to the camera.
        /// </summary>
        /// <param name="origin">Origin point or center of the square</param>
        /// <param name="size">Size of the square</param>
        /// <returns>True if the square is visible to the camera, false otherwise</returns>
        public bool IsVisible(Vector2 origin, Vector2 size)
        {
            Resolution res = resolution.VirtualResolution;
            // These are the half-extents of the view in world units: a 1024×768 virtual view at
            // zoom 2 spans ±256 by ±192. Edges that only touch count as visible, and parallax is
            // not applied.
            float left = Position.X - res.ScreenWidth / (2.0f * Zoom);
            float right = Position.X + res.ScreenWidth / (2.0f * Zoom);
            float bottom = Position.Y - res.ScreenHeight / (2.0f * Zoom);
            float top = Position.Y + res.ScreenHeight / (2.0f * Zoom);

            if (origin.X - size.X / 2.0f > right)
            {
                return false;
            }
            if (origin.X + size.X / 2.0f < left)
            {
                return false;
            }
            if (origin.Y + size.Y / 2.0f < bottom)
            {
                return false;
            }
            if (origin.Y - size.Y / 2.0f > top)
            {
                return false;
            }

            return true;
        }
        #endregion
        #region Converters
        /// <summary>
        /// Converts a virtual coordinate to a screen coordinate
        /// </summary>
        /// <param name="p">Virtual coordinate</param>
        /// <returns>The corresponding screen coordinate</returns>
        public Vector2 VirtualToScreen(Vector2 p, float parallax)
        {
            Resolution virt = resolution.VirtualResolution;
            // The screen centre (using integer halves) plus the offset from the parallax-scaled
            // position. With virtual 1024×768, Position (100,0), parallax 0.5 and zoom 1, p (50,0)
            // maps to (512,384) before Scale.
            Vector2 dst = new Vector2(virt.ScreenWidth / 2, virt.ScreenHeight / 2) + (p - parallax * Position) * Zoom;
            dst *= resolution.Scale;
            return dst;
        }

        /// <summary>
        /// Gets the conversion factor
        /// </summary>
        /// <returns>The conversion factor</returns>
        public float VirtualToScreen()
        {
            return resolution.Scale * Zoom;
        }

        /// <summary>
        /// Converts a screen point to a virtual point
        /// </summary>
        /// <param name="point">Screen point</param>
        /// <returns>The virtual point</returns>
        public Vector2 ScreenToVirtual(Vector2 point, float parallax)
        {
            Resolution virt = resolution.VirtualResolution;

            // This undoes VirtualToScreen step by step in reverse order.
            Vector2 dst = point / resolution.Scale;
            dst -= new Vector2(virt.ScreenWidth / 2, virt.ScreenHeight / 2);
            dst /= Zoom;
            dst += parallax * Position;
            return dst;
        }

        public float ScreenToVirtual()
        {
            // Infinite when Zoom or Scale is zero.
            return 1 / VirtualToScreen();
        }

        public Vector2 Size
        {
            // The virtual view size shrunk by Zoom. Layer pairs it with Position times parallax
            // for culling.
            get { Resolution virt = resolution.VirtualResolution; Vector2 size = new Vector2(virt.ScreenWidth, virt.ScreenHeight); size /= Zoom; return size; }
        }

        #endregion

        public float Zoom = 1.0f;
        public Vector2 Position = Vector2.Zero;
        public Resolution Resolution { get { return resolution; } }

        private Resolution resolution; //The current resolution
    }
}
