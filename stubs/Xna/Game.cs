// Replacement for the game host of XNA 3.1 (Game, GraphicsDeviceManager, GameTime), written for
// this project. Run opens a Windows Forms window, feeds its keyboard and mouse events to Keyboard
// and Mouse, and calls Update and Draw at a fixed 60 Hz. Without Run (tests), Initialize still
// creates the stand-in device and the game counts as active.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice(IntPtr windowHandle)
        {
            PresentationParameters parameters = new PresentationParameters { BackBufferWidth = PreferredBackBufferWidth, BackBufferHeight = PreferredBackBufferHeight };
            GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, windowHandle, parameters);
        }
    }

    /// <summary>
    /// The game host. Initialize, LoadContent, Update, Draw and OnExiting are protected in XNA; here
    /// they are also internal, so the tests (a friend assembly) can drive a game without a window.
    /// </summary>
    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphicsDeviceManager;
        private readonly ContentManager content = new ContentManager(null);
        private GameForm window;
        private bool exitRequested;

        public ContentManager Content { get { return content; } }
        public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; } }
        public bool IsActive { get { return window == null || window.ContainsFocus; } }
        public bool IsMouseVisible { get; set; }

        public void Run()
        {
            window = new GameForm { Text = GetType().Name, KeyPreview = true, FormBorderStyle = FormBorderStyle.FixedSingle, MaximizeBox = false };
            window.ClientSize = graphicsDeviceManager == null ? new System.Drawing.Size(800, 600)
                : new System.Drawing.Size(graphicsDeviceManager.PreferredBackBufferWidth, graphicsDeviceManager.PreferredBackBufferHeight);
            window.LostFocus += delegate { Keyboard.HeldKeys.Clear(); };
            window.FormClosed += delegate { exitRequested = true; };
            window.KeyDown += delegate(object sender, KeyEventArgs e) { SetKey(e.KeyCode, true); };
            window.KeyUp += delegate(object sender, KeyEventArgs e) { SetKey(e.KeyCode, false); };
            window.MouseMove += delegate(object sender, MouseEventArgs e) { Mouse.X = e.X; Mouse.Y = e.Y; };
            window.MouseDown += delegate(object sender, MouseEventArgs e) { SetButton(e.Button, ButtonState.Pressed); };
            window.MouseUp += delegate(object sender, MouseEventArgs e) { SetButton(e.Button, ButtonState.Released); };
            Mouse.Window = window;
            window.Show();

            Initialize();
            TimeSpan step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60), total = TimeSpan.Zero;
            Stopwatch clock = Stopwatch.StartNew();
            while (!exitRequested)
            {
                Application.DoEvents();
                if (clock.Elapsed < total)
                {
                    Thread.Sleep(1);
                    continue;
                }
                // After a long stall (e.g. a level load) the clock moves on instead of catching up.
                total = clock.Elapsed - total > TimeSpan.FromSeconds(0.5) ? clock.Elapsed : total + step;
                GameTime gameTime = new GameTime(clock.Elapsed, step, total, step);
                Update(gameTime);
                if (!exitRequested)
                    Draw(gameTime);
            }
            OnExiting(this, EventArgs.Empty);
            Mouse.Window = null;
            window.Dispose();
        }

        public void Exit()
        {
            exitRequested = true;
        }

        public void Dispose()
        {
            if (window != null)
                window.Dispose();
            if (GraphicsDevice != null)
                GraphicsDevice.Dispose();
        }

        protected internal virtual void Initialize()
        {
            if (graphicsDeviceManager != null && graphicsDeviceManager.GraphicsDevice == null)
                graphicsDeviceManager.CreateDevice(window == null ? IntPtr.Zero : window.Handle);
            LoadContent();
        }

        protected internal virtual void LoadContent() { }
        protected internal virtual void Update(GameTime gameTime) { }
        protected internal virtual void Draw(GameTime gameTime) { }
        protected internal virtual void OnExiting(object sender, EventArgs args) { }

        // Windows Forms has one code for either Shift, Ctrl or Alt key; it holds both XNA keys.
        private static void SetKey(System.Windows.Forms.Keys code, bool down)
        {
            Input.Keys[] keys;
            if (code == System.Windows.Forms.Keys.ShiftKey)
                keys = new Input.Keys[] { Input.Keys.LeftShift, Input.Keys.RightShift };
            else if (code == System.Windows.Forms.Keys.ControlKey)
                keys = new Input.Keys[] { Input.Keys.LeftControl, Input.Keys.RightControl };
            else if (code == System.Windows.Forms.Keys.Menu)
                keys = new Input.Keys[] { Input.Keys.LeftAlt, Input.Keys.RightAlt };
            else
                keys = new Input.Keys[] { (Input.Keys)code };
            foreach (Input.Keys key in keys)
            {
                if (down)
                    Keyboard.HeldKeys.Add(key);
                else
                    Keyboard.HeldKeys.Remove(key);
            }
        }

        private static void SetButton(MouseButtons button, ButtonState state)
        {
            if (button == MouseButtons.Left)
                Mouse.LeftButton = state;
            else if (button == MouseButtons.Middle)
                Mouse.MiddleButton = state;
            else if (button == MouseButtons.Right)
                Mouse.RightButton = state;
        }

        // Arrow keys, Tab and the like reach KeyDown instead of moving the focus.
        private class GameForm : Form
        {
            protected override bool IsInputKey(System.Windows.Forms.Keys keyData) { return true; }
        }
    }
}

// Imported by some engine files but unused; the namespaces have to exist.
namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice { }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide { }
}
