using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;
using Telveza.Interface;
using Xunit;

// The engine lives in one ApplicationMgr, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telveza.Tests
{
    /// <summary>
    /// Starts the engine the way the game does, on a stand-in device, with the game's Content
    /// folder and ForgottenSky.dll next to the test assembly.
    /// </summary>
    public static class TestEngine
    {
        public static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static ContentManager Content { get; private set; }

        /// <summary>
        /// Runs again for every test, so state left by an earlier test (such as editor mode) is
        /// reset.
        /// </summary>
        public static void Start()
        {
            GraphicsDevice device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero,
                new PresentationParameters { BackBufferWidth = 1024, BackBufferHeight = 768 });
            Content = new ContentManager(null) { RootDirectory = Path.Combine(Folder, "Content") };
            ApplicationMgr.Instance.Initialize(device, Content, 1024, 768, false, 16.666666f);
            ApplicationMgr.Instance.LoadScriptAssembly(Path.Combine(Folder, "ForgottenSky.dll"));
            ApplicationMgr.Instance.LoadContent();
            ApplicationMgr.Instance.LoadUpdaters();
            ApplicationMgr.Instance.PlayerControl = new KeyboardController(new Game());
        }
    }
}
