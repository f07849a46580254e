using System;
using Soopah.Xna.Input;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Telveza.Audio;

namespace Telveza.Interface
{
	/// <summary>
	/// The game's main menu
	/// </summary>
	public class MainMenu : MenuPerspective
	{
		/// <summary>
		/// Menu Items
		/// </summary>
		private MenuItem newgame;
		private MenuItem loadgame;
		private MenuItem loadcustom;
		private MenuItem options;
		private MenuItem credits;
		private MenuItem loadstage;
		private MenuItem quitgame;
		
		/// <summary>
		/// A very, very special cheat code that loads the
		/// "LoadStageMenu"
		/// </summary>
		private static Keys[] cheatcode =
			{ Keys.I, Keys.L, Keys.M };
		
		/// <summary>
		/// Whether the cheat has been activated already
		/// </summary>
		private bool cheatActivated;
		
		/// <summary>
		/// Default constructor; initializes item objects and adds
		/// them to the menu's list.
		/// </summary>
		public MainMenu()
		{
			// Clears any loaded game state before the menu builds itself, so returning here from a
			// level starts from a clean slate.
			GamePerspective.Unload();
			
			cheatActivated = false;
			
			//Create items
			int x = ApplicationMgr.Instance.Resolution.VirtualResolution.ScreenWidth / 2;
			// Each rectangle is width wide and starts at x - width/2, so items are centred on
			// the screen midline.
			int width = 250;
			int height = 50;
			
			//Load background
			Background = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\mu_background");
			
			//Load menu item art
			Texture2D btnSprite = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\mu_selections");
			// Created here but never attached to any item; the text items draw with the pixel font
			// instead.
			AnimatedSprite btnAnim = new AnimatedSprite(btnSprite, width, height);
			
			//New Game
			newgame = new TextMenuItem("New Game",
			                           Renderer.PixelFont,
			                           new Rectangle(x-(width/2), 325, width, height),
			                           Color.White, Color.Yellow);
			newgame.Selected += new EventHandler(newgame_Selected);
			AddMenuItem(newgame);
			
			//Load Game
			loadgame = new TextMenuItem("Load Game",
			                            Renderer.PixelFont,
			                            new Rectangle(x-(width/2), 375, width, height),
			                            Color.White, Color.Yellow);
			loadgame.Selected += new EventHandler(loadgame_Selected);
			AddMenuItem(loadgame);

			//Load Custom Level
			loadcustom = new TextMenuItem("Custom Level",
			                              Renderer.PixelFont,
			                              new Rectangle(x - (width / 2), 425, width, height),
			                              Color.White, Color.Yellow);
			loadcustom.Selected += new EventHandler(loadcustom_Selected);
			AddMenuItem(loadcustom);
			
			//Options
			options = new TextMenuItem("Options",
			                           Renderer.PixelFont,
			                           new Rectangle(x-(width/2), 475, width, height),
			                           Color.White, Color.Yellow);
			options.Selected += new EventHandler(options_Selected);
			AddMenuItem(options);
			
			//Credits
			credits = new TextMenuItem("Credits",
			                           Renderer.PixelFont,
			                           new Rectangle(x-(width/2), 525, width, height),
			                           Color.White, Color.Yellow);
			credits.Selected += new EventHandler(credits_Selected);
			AddMenuItem(credits);
			
			//Stage(menu item is added on cheatcode entry)
			loadstage = new TextMenuItem("Load Stage",
			                             Renderer.PixelFont,
			                             new Rectangle(x-(width/2), 575, width, height),
			                             Color.White, Color.Yellow);
			// The handler is wired now but the item is only added to the menu once the cheat keys
			// are pressed in Update.
			loadstage.Selected += new EventHandler(loadstage_Selected);
			
			//Exit
			quitgame = new TextMenuItem("Quit Game",
			                            Renderer.PixelFont,
			                            new Rectangle(x-(width/2), 625, width, height),
			                            Color.White, Color.Yellow);
			quitgame.Selected += new EventHandler(quitgame_Selected);
			AddMenuItem(quitgame);
			
			//Play music!
			AudioMgr.Instance.PlayMusic("LabMonkeyMusic");
		}
		
		public override void Update(float dt)
		{
			base.Update(dt);
			
			//Cheatz
			if (!cheatActivated &&
			    ApplicationMgr.Instance.MenuControl.KeysPressed(cheatcode))
			{
				cheatActivated = true;
				AddMenuItem(loadstage);
			}
		}
		
		private void loadcustom_Selected(Object sender, EventArgs e)
		{
			ApplicationMgr.Instance.CurrentPerspective = new CustomLevelLoadMenu();
		}

		/// <summary>
		/// Loads the stage select menu for cheaters
		/// </summary>
		private void loadstage_Selected(Object sender, EventArgs e)
		{
			ApplicationMgr.Instance.CurrentPerspective = new LoadStageMenu();
		}
		
		/// <summary>
		/// Creates a new game when the "newgame" item is selected
		/// </summary>
		private void newgame_Selected(Object sender, EventArgs e)
		{
			// New Game goes to the tutorial screen first rather than straight into a level.
			ApplicationMgr.Instance.CurrentPerspective = new TutorialMenu();
		}
		
		/// <summary>
		/// Loads a previous game when the "loadgame" item is selected
		/// </summary>
		private void loadgame_Selected(Object sender, EventArgs e)
		{
			ApplicationMgr.Instance.CurrentPerspective = new LoadGameMenu();
		}
		
		/// <summary>
		/// Quits the game when the "quitgame" item is selected
		/// </summary>
		private void quitgame_Selected(Object sender, EventArgs e)
		{
			ApplicationMgr.Instance.Shutdown();
		}
		
		/// <summary>
		/// Opens up the Options menu when the "options" item is selected
		/// </summary>
		private void options_Selected(Object sender, EventArgs e)
		{
			// The Options entry opens the controls menu.
			ApplicationMgr.Instance.CurrentPerspective = new ControlsMenu();
		}
		
		/// <summary>
		/// Shows the credits when the "credits" item is selected
		/// </summary>
		private void credits_Selected(Object sender, EventArgs e)
		{
			ApplicationMgr.Instance.CurrentPerspective = new CreditsMenu();
		}
	}

}
