// Stand-in for the graphics part of XNA 3.1 (Microsoft.Xna.Framework.Graphics), written for this
// project: the device, sprite batch, effects and vertex types accept the calls and draw nothing.
// Textures know their size: it is read from a PNG file's header, and Save writes a blank PNG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Stands in for XNA's graphics device and resources: the device keeps its presentation
    /// parameters and a viewport sized to the back buffer. Texture.FromFile builds a Texture2D from
    /// the width and height it reads. Save turns that size into a whole PNG file: the signature,
    /// then IHDR, IDAT and IEND chunks, each with a CRC-32. GraphicsDevice.Dispose raises
    /// Disposing.
    /// </summary>
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }
    public enum DepthFormat { Unknown, Depth24Stencil8 }
    public enum DeviceType { Hardware = 1, Reference = 2 }
    public enum ImageFileFormat { Bmp, Jpg, Tga, Png }
    public enum MultiSampleType { None }
    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SurfaceFormat { Unknown = -1, Color = 1 }
    public enum SwapEffect { Discard = 1, Flip = 2, Copy = 3 }

    public interface IGraphicsDeviceService
    {
        event EventHandler DeviceCreated;
        event EventHandler DeviceDisposing;
        event EventHandler DeviceReset;
        event EventHandler DeviceResetting;
        GraphicsDevice GraphicsDevice { get; }
    }

    public sealed class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();

        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter; } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public SwapEffect SwapEffect { get; set; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public sealed class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CullMode CullMode { get; set; }
    }

    public class GraphicsDevice : IDisposable
    {
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
            PresentationParameters = presentationParameters;
            Viewport = new Viewport { Width = presentationParameters.BackBufferWidth, Height = presentationParameters.BackBufferHeight };
            RenderState = new RenderState();
        }

        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;
        public event EventHandler DeviceResetting;
        public event EventHandler Disposing;

        public PresentationParameters PresentationParameters { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public Viewport Viewport { get; set; }

        public void Clear(Color color) { }
        public void Clear(ClearOptions options, Color color, float depth, int stencil) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
        public void Present(Rectangle? sourceRectangle, Rectangle? destinationRectangle, IntPtr overrideWindowHandle) { }
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget) { }

        public void Dispose()
        {
            // DeviceLost, DeviceReset and DeviceResetting are never raised here, whereas XNA
            // raises them when the device is lost or reset.
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
        }
    }

    public abstract class GraphicsResource : IDisposable
    {
        /// <summary>
        /// This is empty in the stub, while XNA's Dispose releases the resource, sets IsDisposed
        /// and raises Disposing.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class Texture : GraphicsResource
    {
        internal int width, height;

        /// <summary>
        /// Reads the size from the PNG header (IHDR); the pixels are not kept.
        /// </summary>
        public static Texture FromFile(GraphicsDevice graphicsDevice, string filename)
        {
            // Width and height are taken from offsets 16 and 20 of the first 24 bytes, without
            // checking the signature. A BMP or JPG file therefore gives whatever those bytes hold,
            // while XNA decodes those formats.
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(filename))
                stream.Read(header, 0, 24);
            return new Texture2D(BigEndian(header, 16), BigEndian(header, 20));
        }

        /// <summary>
        /// Writes a blank (transparent) PNG of the texture's size.
        /// </summary>
        public void Save(string filename, ImageFileFormat format)
        {
            // The format argument is ignored and a PNG is always written, unlike XNA, which writes
            // the requested format.
            MemoryStream pixels = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(pixels, CompressionMode.Compress, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++)
                    deflate.Write(row, 0, row.Length);
            }
            MemoryStream idat = new MemoryStream();
            idat.WriteByte(0x78);
            idat.WriteByte(0x01);
            pixels.WriteTo(idat);
            // Adler-32 of all-zero rows: a stays 1, b grows by 1 per byte.
            long size = (long)height * (1 + width * 4);
            WriteBigEndian(idat, (uint)((size % 65521) << 16 | 1));

            MemoryStream ihdr = new MemoryStream();
            WriteBigEndian(ihdr, (uint)width);
            WriteBigEndian(ihdr, (uint)height);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);

            using (FileStream file = File.Create(filename))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(file, "IHDR", ihdr.ToArray());
                WriteChunk(file, "IDAT", idat.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
                body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(stream, (uint)data.Length);
            stream.Write(body, 0, body.Length);
            WriteBigEndian(stream, ~crc);
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static int BigEndian(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }
    }

    public class Texture2D : Texture
    {
        internal Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
    }

    public sealed class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(width, height) { }
    }

    public class SpriteFont
    {
        private const float CharWidth = 8f, LineSpacing = 16f;

        internal SpriteFont() { }

        /// <summary>
        /// A fixed-pitch approximation: the longest line's length times a cell width, by the line count.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(longest * CharWidth, lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        /// <summary>
        /// Begin, End and Draw keep no state here, so drawing without Begin or calling Begin twice
        /// goes unnoticed, whereas XNA throws InvalidOperationException.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) { }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
    }

    public sealed class EffectPool { }

    public class Effect : GraphicsResource
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechnique technique = new EffectTechnique();

        internal Effect() { }

        public EffectParameterCollection Parameters { get { return parameters; } }
        public EffectTechnique CurrentTechnique { get { return technique; } }

        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) { }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool LightingEnabled { get; set; }
    }

    public sealed class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        public EffectParameter this[string name]
        {
            get
            {
                // Any name gets a new, inert parameter, so a misspelt name passes silently, while
                // XNA returns null for a name the effect does not declare.
                if (!parameters.ContainsKey(name))
                    parameters[name] = new EffectParameter();
                return parameters[name];
            }
        }
    }

    public sealed class EffectParameter
    {
        public void SetValue(float value) { }
        public void SetValue(Matrix value) { }
        public void SetValue(Vector2 value) { }
        public void SetValue(Texture value) { }
    }

    public sealed class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();

        public EffectPassCollection Passes { get { return passes; } }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        /// <summary>
        /// There is always one pass, whatever the effect, while XNA lists the technique's own
        /// passes.
        /// </summary>
        private readonly EffectPass[] passes = { new EffectPass() };

        public IEnumerator<EffectPass> GetEnumerator() { return ((IEnumerable<EffectPass>)passes).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return passes.GetEnumerator(); }
    }

    public sealed class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public struct VertexElement { }

    public sealed class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public struct VertexPositionColorTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[3];

        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }
    }

    public struct VertexPositionTexture
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[2];

        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }
}
