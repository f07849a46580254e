using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Visual
{
    /// <summary>
    /// A value type, so Camera keeps its own copy.
    /// </summary>
    public struct Resolution
    {
        #region Static members
        //Common resolutions
        private static Resolution nativeResolution = new Resolution(1024, 768);
        #endregion

        #region Instance members
        //Instance vars
        private int screenWidth, screenHeight; //The resolution of the screen
        private float aspectRatio; //The screen's aspect ratio
        #endregion

        #region Properties
        public static Resolution Native { get { return nativeResolution; } }
        #endregion

        #region Initialization/Deconstruction
        /// <summary>
        /// Constructor for a resolution struct
        /// </summary>
        /// <param name="width">The screen's width</param>
        /// <param name="height">The screen's height</param>
        public Resolution(int width, int height)
        {
            screenWidth = width;
            screenHeight = height;
            // A zero height gives an infinite or NaN ratio.
            aspectRatio = (float)width / (float)height;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the scale factor of the resolution relative to the engine's native resolution
        /// </summary>
        public float Scale
        {
            // Scale depends on height alone, relative to 768: a height of 1080 gives 1.40625.
            get { return (float)screenHeight / (float)Resolution.Native.screenHeight; }
        }

        /// <summary>
        /// Gets the resolution to render the level at
        /// </summary>
        public Resolution VirtualResolution
        {
            get
            {
                Resolution native = Resolution.Native;
                // The height is fixed at 768 and the width follows the aspect ratio, truncated:
                // 1920×1080 gives 1365×768.
                return new Resolution((int)(native.ScreenHeight * aspectRatio), Resolution.Native.ScreenHeight);
            }
        }

        /// <summary>
        /// Gets the offset to draw the screen
        /// </summary>
        public int XOffset
        {
            get
            {
                Resolution virt = VirtualResolution;
                // Half the width beyond 1024: 1365 gives 170. Views narrower than 4:3 go negative,
                // so 1280×1024 gives -32.
                return (virt.ScreenWidth - Resolution.Native.ScreenWidth) / 2;
            }
        }

        public int ScreenWidth { get { return screenWidth; } }
        public int ScreenHeight { get { return screenHeight; } }
        public float AspectRatio { get { return aspectRatio; } }
        #endregion
    }
}
