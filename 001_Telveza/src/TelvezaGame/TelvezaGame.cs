/*
 * Hosts the game on XNA. The constructor asks for a 1024 by 768 back buffer, and LoadContent
 * initializes the engine singleton with the same size, loads the script assembly, content and
 * updaters, installs the controllers and starts the game. Each Update exits once shutdown has
 * begun; otherwise it polls the menu controls, then the player controls, runs the updaters and
 * updates the current perspective with the elapsed seconds. Draw clears to black and draws that
 * perspective.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Telveza.Application;
using Telveza.Interface;

namespace TelvezaGame
{
    /// <summary>
    /// The game's host: creates the XNA device, starts the engine and drives the current
    /// perspective.
    /// </summary>
    public class TelvezaGame : Game
    {
        private GraphicsDeviceManager graphics;

        public TelvezaGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1024;
            graphics.PreferredBackBufferHeight = 768;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            // Called directly from here, so this assembly is recorded as the engine assembly.
            ApplicationMgr.Instance.Initialize(GraphicsDevice, Content, 1024, 768, false, 16.666666f);
            ApplicationMgr.Instance.LoadScriptAssembly("ForgottenSky.dll");
            ApplicationMgr.Instance.LoadContent();
            // Updaters must exist before the first Update, which runs them every frame.
            ApplicationMgr.Instance.LoadUpdaters();

            ApplicationMgr.Instance.KeyboardControl = new KeyboardController(this);
            ApplicationMgr.Instance.GamepadControl = new GamepadController(this);
            // The keyboard starts as the player control; the gamepad controller is created but not
            // selected here.
            ApplicationMgr.Instance.PlayerControl = ApplicationMgr.Instance.KeyboardControl;
            ApplicationMgr.Instance.MenuControl = new PCMenuController();

            ApplicationMgr.Instance.StartGame();
        }

        protected override void Update(GameTime gameTime)
        {
            // Once Shutdown has run, the next frame exits the game instead of updating.
            if (ApplicationMgr.Instance.ShuttingDown)
            {
                Exit();
                return;
            }
            ApplicationMgr.Instance.MenuControl.Poll();
            ApplicationMgr.Instance.PlayerControl.Poll();
            ApplicationMgr.Instance.RunUpdaters();
            // Read after polling: Poll may switch the perspective.
            ApplicationMgr.Instance.CurrentPerspective.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            ApplicationMgr.Instance.CurrentPerspective.Draw();
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            // Closing the window saves checkpoints the way Quit Game does.
            if (!ApplicationMgr.Instance.ShuttingDown)
                ApplicationMgr.Instance.Shutdown();
            base.OnExiting(sender, args);
        }

        [STAThread]
        static void Main()
        {
            using (TelvezaGame game = new TelvezaGame())
            {
                game.Run();
            }
        }
    }
}
