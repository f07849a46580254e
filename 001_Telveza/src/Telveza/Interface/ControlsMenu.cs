#region File Description
//-----------------------------------------------------------------------------
// ControlsMenu.cs
//
// The controls menu has a list of buttons that can be changed.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Telveza.Application;
using Telveza.Visual;
using Soopah.Xna.Input;
#endregion

namespace Telveza.Interface
{
    /// <summary>
    /// Controls menu.
    /// </summary>
    public class ControlsMenu : MenuPerspective
    {
        #region Control Menu Items
        /// <summary>
        /// Shows and edits the player's control bindings: ten action rows, each with a selectable
        /// label and three slots that show up to three current bindings from the active
        /// controller's ControlBindings. Choosing a label picks a capture delegate from the input
        /// device by comparing the label's text with these constants, highlights the label and arms
        /// a capture. Update then calls that delegate once per call, until it reports a new binding
        /// or a 200-call countdown runs out. A gamepad checkbox swaps ApplicationMgr's
        /// PlayerControl between the keyboard and gamepad controllers and changes which rows can be
        /// chosen. UpdateAllKeys is the shared refresh step that redraws the slots and saves the
        /// controls, so it must run after any change to the bindings or to the active controller.
        /// </summary>
        private const string ATTACKTEXT = "Attack";
        /// <summary>
        /// Each of these texts, like ATTACKTEXT, is both the label shown on screen and the value
        /// CaptureKey_Selected compares against to choose a capture method. Changing one therefore
        /// changes both the display and the dispatch, which is consistent because both read the
        /// same constant.
        /// </summary>
        private const string JUMPTEXT = "Jump";
        private const string ROPETEXT = "Shoot Rope";
        private const string LEFTTEXT = "Move Left";
        private const string UPTEXT = "Decrease Rope Length";
        private const string RIGHTTEXT = "Move Right";
        private const string DOWNTEXT = "Increase Rope Length";
        private const string ROTATELEFTTEXT = "Rotate Aim Left";
        private const string ROTATERIGHTTEXT = "Rotate Aim Right";
        private const string PAUSETEXT = "Pause";
        /// <summary>
        /// True from the moment a label is chosen until the capture delegate reports success or the
        /// countdown reaches zero. While it is true, Update returns early and base.Update is not
        /// called.
        /// </summary>
        private bool capturingInput = false;
        /// <summary>
        /// Capture countdown, reset to 200 by CaptureKey_Selected and lowered by one on each Update
        /// call during capture. When it is no longer above zero, the next Update ends the capture.
        /// </summary>
        private int capturingDelay = 200;
        /// <summary>
        /// Running total of dt since gamepads were last reloaded. Update reloads the gamepad list
        /// and resets this to 0 once it reaches 1.
        /// </summary>
        private float gamepadrefresh = 0;
        /// <summary>
        /// Toggle records whether the gamepad controller is the active PlayerControl; it is set
        /// only through ToggleGamepad. Enabled follows whether Update finds at least one gamepad.
        /// </summary>
        private CheckboxMenuItem gamepad_checkbox;
        private TextMenuItem gamepadText;
        /// <summary>
        /// The invert texts and checkboxes stay greyed and disabled unless gamepad mode is on, and
        /// ToggleGamepad switches them between the two states.
        /// </summary>
        private TextMenuItem invertLeftText;
        private TextMenuItem invertRightText;
        private CheckboxMenuItem invertleft_checkbox;
        private CheckboxMenuItem invertright_checkbox;

        /// <summary>
        /// Selecting the label starts a capture for that action. The three numbered items only show
        /// text: they have no Selected handler and are filled by UpdateKeys. The same pattern
        /// repeats for every row below.
        /// </summary>
        private TextMenuItem attackLabel;
        private TextMenuItem attack1;
        private TextMenuItem attack2;
        private TextMenuItem attack3;
        
        private TextMenuItem jumpLabel;
        private TextMenuItem jump1;
        private TextMenuItem jump2;
        private TextMenuItem jump3;
        
        private TextMenuItem ropeLabel;
        private TextMenuItem rope1;
        private TextMenuItem rope2;
        private TextMenuItem rope3;
        
        private TextMenuItem leftLabel;
        private TextMenuItem left1;
        private TextMenuItem left2;
        private TextMenuItem left3;

        private TextMenuItem upLabel;
        private TextMenuItem up1;
        private TextMenuItem up2;
        private TextMenuItem up3;
        
        private TextMenuItem rightLabel;
        private TextMenuItem right1;
        private TextMenuItem right2;
        private TextMenuItem right3;

        private TextMenuItem downLabel;
        private TextMenuItem down1;
        private TextMenuItem down2;
        private TextMenuItem down3;

        private TextMenuItem rotateLeftLabel;
        private TextMenuItem rotateLeft1;
        private TextMenuItem rotateLeft2;
        private TextMenuItem rotateLeft3;

        private TextMenuItem rotateRightLabel;
        private TextMenuItem rotateRight1;
        private TextMenuItem rotateRight2;
        private TextMenuItem rotateRight3;

        private TextMenuItem pauseLabel;
        private TextMenuItem pause1;
        private TextMenuItem pause2;
        private TextMenuItem pause3;
        #endregion

        /// <summary>
        /// Capture delegate chosen by the most recent label selection. Update calls it on each call
        /// while capturingInput is true.
        /// </summary>
        private CaptureMethod capmeth;

        /// <summary>
        /// Returns true once the device has recorded a new binding, which ends the capture.
        /// </summary>
        public delegate bool CaptureMethod();
        //constructor
        public ControlsMenu()
        {
            // Layout works in pixels. horizontalOffset starts at 125 / 6 = 20 because of integer
            // division, so the title sits at (20, 25).
            int ROW_WIDTH = 125;
            int ROW_HEIGHT = 25;
            int verticalOffset = 25;
            int horizontalOffset = ROW_WIDTH / 6;

            #region Load common images

            // The sprite frame is half the texture's width and its full height, and the checkbox
            // rectangles below use the same half width.
            Texture2D checkboxTexture = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\icon_checkbox");
            AnimatedSprite sprite_checkbox = new AnimatedSprite(checkboxTexture, checkboxTexture.Width / 2, checkboxTexture.Height);
            
            #endregion

            Background = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\mu_background_notext");

            TextMenuItem title = new TextMenuItem("Controls", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                Color.White, Color.White, 2);
            AddMenuItem(title);

            // The checkbox row sits at y = 25 + 100 = 125. Its x becomes 20 * 6 = 120, not 125,
            // because the earlier division truncated.
            verticalOffset += ROW_HEIGHT * 4;
            horizontalOffset *= 6;

            // Across this row: "Gamepad" text at x 120, its checkbox at 280, "Invert Left" at 440,
            // its checkbox at 620, "Invert Right" at 720 and its checkbox at 900.
            gamepadText = new TextMenuItem("Gamepad", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
            Color.White, Color.White, 1);
            AddMenuItem(gamepadText);
            horizontalOffset += 160;
            // The checkbox is drawn 8 pixels above the text row, at y 117.
            gamepad_checkbox = new CheckboxMenuItem(sprite_checkbox, new Rectangle(horizontalOffset, verticalOffset-8, checkboxTexture.Width/2, checkboxTexture.Height), 0, 1, false);
            gamepad_checkbox.Selected += new EventHandler(gamepadCheckbox_Selected);
            AddMenuItem(gamepad_checkbox);

            horizontalOffset += 160;
            invertLeftText = new TextMenuItem("Invert Left", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
            Color.White, Color.White, 1);
            AddMenuItem(invertLeftText);
            horizontalOffset += 180;
            invertleft_checkbox = new CheckboxMenuItem(sprite_checkbox, new Rectangle(horizontalOffset, verticalOffset - 8, checkboxTexture.Width / 2, checkboxTexture.Height), 0, 1, false);
            invertleft_checkbox.Selected += new EventHandler(invertLeftCheckbox_Selected);
            AddMenuItem(invertleft_checkbox);

            horizontalOffset += 100;
            invertRightText = new TextMenuItem("Invert Right", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
            Color.White, Color.White, 1);
            AddMenuItem(invertRightText);
            horizontalOffset += 180;
            invertright_checkbox = new CheckboxMenuItem(sprite_checkbox, new Rectangle(horizontalOffset, verticalOffset - 8, checkboxTexture.Width / 2, checkboxTexture.Height), 0, 1, false);
            invertright_checkbox.Selected += new EventHandler(invertRightCheckbox_Selected);
            AddMenuItem(invertright_checkbox);

            // Both invert controls start greyed and disabled. The ToggleGamepad call near the end
            // of the constructor enables them if gamepad mode is active.
            invertLeftText.UnselectedColor = Color.DarkGray;
            invertLeftText.HoverColor = Color.DarkGray;

            invertleft_checkbox.Enabled = false;
            invertRightText.UnselectedColor = Color.DarkGray;
            invertRightText.HoverColor = Color.DarkGray;

            invertright_checkbox.Enabled = false;
            

            #region Attack Row
            // The first action row is at y = 125 + 75 = 200. Its label is at x 125 and its slots
            // are at x 395, 625 and 855. Each later row resets x to 125 and moves down 50.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT * 3;

            attackLabel = new TextMenuItem(ATTACKTEXT, Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                Color.White, Color.Orange, 1);
            // Every action label shares this handler, which tells the rows apart only by the
            // label's Text.
            attackLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(attackLabel);

            horizontalOffset += 270;
            attack1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(attack1);

            horizontalOffset += 230;
            attack2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(attack2);

            horizontalOffset += 230;
            attack3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(attack3);
            

            #endregion

            #region Jump Row
            // Jump row at y 250.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            jumpLabel = new TextMenuItem(JUMPTEXT, Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                Color.White, Color.Orange, 1);
            jumpLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(jumpLabel);

            horizontalOffset += 270;
            jump1 = new TextMenuItem("", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(jump1);

            horizontalOffset += 230;
            jump2 = new TextMenuItem("", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(jump2);

            horizontalOffset += 230;
            jump3 = new TextMenuItem("", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(jump3);
            

            #endregion

            #region Rope Row
            // Rope row at y 300.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            ropeLabel = new TextMenuItem(ROPETEXT, Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            ropeLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(ropeLabel);

            horizontalOffset += 270;
            rope1 = new TextMenuItem("",Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rope1);

            horizontalOffset += 230;
            rope2 = new TextMenuItem("", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rope2);

            horizontalOffset += 230;
            rope3 = new TextMenuItem("", Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rope3);
           
            #endregion

            #region Left Row
            // Move Left row at y 350.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT * 2;
            
            leftLabel = new TextMenuItem(LEFTTEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            leftLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(leftLabel);

            horizontalOffset += 270;
            left1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(left1);

            horizontalOffset += 230;
            left2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(left2);

            horizontalOffset += 230;
            left3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(left3);
            #endregion
            
            #region Right Row
            // Move Right row at y 400.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            rightLabel = new TextMenuItem(RIGHTTEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            rightLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(rightLabel);

            horizontalOffset += 270;
            right1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(right1);

            horizontalOffset += 230;
            right2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(right2);

            horizontalOffset += 230;
            right3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(right3);
           
            #endregion

            #region Down Row
            // The "Increase Rope Length" row is placed at y 450, above the "Decrease Rope Length"
            // row that follows.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            downLabel = new TextMenuItem(DOWNTEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            downLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(downLabel);
            horizontalOffset += 270;
            down1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(down1);

            horizontalOffset += 230;
            down2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(down2);

            horizontalOffset += 230;
            down3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(down3);
            
            #endregion

            #region Up Row
            // "Decrease Rope Length" row at y 500.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            upLabel = new TextMenuItem(UPTEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            upLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(upLabel);

            horizontalOffset += 270;
            up1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(up1);

            horizontalOffset += 230;
            up2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(up2);

            horizontalOffset += 230;
            up3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(up3);
            
            #endregion

            #region Rotate Left Row
            // Rotate Left row at y 550.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            rotateLeftLabel = new TextMenuItem(ROTATELEFTTEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            rotateLeftLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(rotateLeftLabel);

            horizontalOffset += 270;
            rotateLeft1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rotateLeft1);

            horizontalOffset += 230;
            rotateLeft2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rotateLeft2);

            horizontalOffset += 230;
            rotateLeft3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rotateLeft3);
            
            #endregion

            #region Rotate Right Row
            // Rotate Right row at y 600.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            rotateRightLabel = new TextMenuItem(ROTATERIGHTTEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            rotateRightLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(rotateRightLabel);

            horizontalOffset += 270;
            rotateRight1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rotateRight1);

            horizontalOffset += 230;
            rotateRight2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rotateRight2);

            horizontalOffset += 230;
            rotateRight3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(rotateRight3);
            
            #endregion

            #region Pause Row
            // Pause row at y 650, the last action row.
            horizontalOffset = ROW_WIDTH;
            verticalOffset += ROW_HEIGHT *2;

            pauseLabel = new TextMenuItem(PAUSETEXT,  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Orange, 1);
            pauseLabel.Selected += new EventHandler(CaptureKey_Selected);
            AddMenuItem(pauseLabel);

            horizontalOffset += 270;
            pause1 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(pause1);

            horizontalOffset += 230;
            pause2 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(pause2);

            horizontalOffset += 230;
            pause3 = new TextMenuItem("",  Renderer.PixelFont, new Rectangle(horizontalOffset, verticalOffset, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.White, 1);
            AddMenuItem(pause3);
            #endregion

            // Matches the starting mode to the type of the current PlayerControl. This has to come
            // before UpdateAllKeys, which reads gamepad_checkbox.Toggle and the bindings of
            // whichever controller ToggleGamepad leaves in PlayerControl.
            if (ApplicationMgr.Instance.PlayerControl is GamepadController)
            {
                ToggleGamepad(true);
            }
            else
            {
                ToggleGamepad(false);
            }
            // Fills every slot and sets which rows are enabled. It also saves the controls, even
            // when the menu is only being opened.
            UpdateAllKeys();
            #region Back and Defaults buttons
            // Back sits at the bottom-left, x 20 and y screen height minus 25.
            TextMenuItem back = new TextMenuItem("Back",  Renderer.PixelFont, new Rectangle(ROW_WIDTH / 6, ApplicationMgr.Instance.Resolution.ScreenHeight - ROW_HEIGHT, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Tomato);
            back.Selected += new EventHandler(back_Selected);
            AddMenuItem(back);

            // Defaults is right-aligned at x = screen width − 125 * 7 / 6 = screen width − 145,
            // with the same y as Back.
            TextMenuItem defaults = new TextMenuItem("Defaults",  Renderer.PixelFont, new Rectangle(ApplicationMgr.Instance.Resolution.ScreenWidth - (ROW_WIDTH * 7 / 6), ApplicationMgr.Instance.Resolution.ScreenHeight - ROW_HEIGHT, ROW_WIDTH, ROW_HEIGHT),
                 Color.White, Color.Tomato);
            defaults.Selected += new EventHandler(Default_Selected);
            AddMenuItem(defaults);
            #endregion
        }

        /// <summary>
        /// Redraws all binding slots from the active controller's ControlBindings, sets the invert
        /// checkboxes, and enables either the move/rope-length rows or the rotate rows depending on
        /// the gamepad checkbox. It then saves. It is called after construction, Defaults, a
        /// finished capture and a mode switch.
        /// </summary>
        private void UpdateAllKeys()
        {
            ControlBindings cb = ApplicationMgr.Instance.PlayerControl.InputDevice.Controls;
            UpdateKeys(cb.listRope, rope1, rope2, rope3);
            UpdateKeys(cb.listJump, jump1, jump2, jump3);
            UpdateKeys(cb.listAttack, attack1, attack2, attack3);
            UpdateKeys(cb.listUp, up1, up2, up3);
            UpdateKeys(cb.listRight, right1, right2, right3);
            UpdateKeys(cb.listDown, down1, down2, down3);
            UpdateKeys(cb.listLeft, left1, left2, left3);
            UpdateKeys(cb.listRotateLeft, rotateLeft1, rotateLeft2, rotateLeft3);
            UpdateKeys(cb.listRotateRight, rotateRight1, rotateRight2, rotateRight3);
            UpdateKeys(cb.listPause, pause1, pause2, pause3);
            // The invert values always come from GamepadControl, not PlayerControl, so in keyboard
            // mode the disabled checkboxes still show the gamepad settings.
            invertleft_checkbox.Toggle = ApplicationMgr.Instance.GamepadControl.InputDevice.Controls.invertLeftY;
            invertright_checkbox.Toggle = ApplicationMgr.Instance.GamepadControl.InputDevice.Controls.invertRightX;
           
            // In gamepad mode the two rotate rows can be chosen and the left, up, right and down
            // rows are greyed and disabled. Keyboard mode is the reverse. CaptureKey_Selected
            // ignores disabled labels, so this also decides which actions can be rebound.
            if (gamepad_checkbox.Toggle)
            {
                rotateLeftLabel.HoverColor = Color.Orange;
                rotateLeftLabel.UnselectedColor = Color.White;
                rotateLeftLabel.Enabled = true;
                rotateRightLabel.HoverColor = Color.Orange;
                rotateRightLabel.UnselectedColor = Color.White;
                rotateRightLabel.Enabled = true;

                leftLabel.HoverColor = Color.DarkGray;
                leftLabel.UnselectedColor = Color.DarkGray;
                leftLabel.Enabled = false;
                upLabel.HoverColor = Color.DarkGray;
                upLabel.UnselectedColor = Color.DarkGray;
                upLabel.Enabled = false;
                rightLabel.HoverColor = Color.DarkGray;
                rightLabel.UnselectedColor = Color.DarkGray;
                rightLabel.Enabled = false;
                downLabel.HoverColor = Color.DarkGray;
                downLabel.UnselectedColor = Color.DarkGray;
                downLabel.Enabled = false;
            }
            else
            {
                rotateLeftLabel.HoverColor = Color.DarkGray;
                rotateLeftLabel.UnselectedColor = Color.DarkGray;
                rotateLeftLabel.Enabled = false;
                rotateRightLabel.HoverColor = Color.DarkGray;
                rotateRightLabel.UnselectedColor = Color.DarkGray;
                rotateRightLabel.Enabled = false;

                leftLabel.HoverColor = Color.Orange;
                leftLabel.UnselectedColor = Color.White;
                leftLabel.Enabled = true;
                upLabel.HoverColor = Color.Orange;
                upLabel.UnselectedColor = Color.White;
                upLabel.Enabled = true;
                rightLabel.HoverColor = Color.Orange;
                rightLabel.UnselectedColor = Color.White;
                rightLabel.Enabled = true;
                downLabel.HoverColor = Color.Orange;
                downLabel.UnselectedColor = Color.White;
                downLabel.Enabled = true;
            }


            // Saves through the active controller's device after every refresh. Callers therefore
            // do not save separately after changing bindings or calling SetDefaultControls.
            ApplicationMgr.Instance.PlayerControl.InputDevice.SaveControls();
        }
        /// <summary>
        /// Copies the first three strings of a binding list into the three slots, in list order,
        /// and blanks any slot with no entry. For example, ["Space", "W"] gives one = "Space", two
        /// = "W", three = "". An empty list blanks all three. Because of the foreach cast, any
        /// element that is not a string throws InvalidCastException.
        /// </summary>
        private void UpdateKeys(ArrayList list, TextMenuItem one, TextMenuItem two, TextMenuItem three)
        {
            int count = 0;
            bool fst = false;
            bool snd = false;
            bool trd = false;
            foreach (string item in list)
            {
                if (count == 0)
                {
                    one.Text = item;
                    fst = true;
                }
                else if (count == 1)
                {
                    two.Text = item;
                    snd = true;
                }
                else if (count == 2)
                {
                    three.Text = item;
                    trd = true;
                    // Stops after the third entry, so bindings beyond three are not shown.
                    break;
                }
                count++;
            }
            // Blanking unfilled slots clears text left over from an earlier, longer list, for
            // example after Defaults or a mode switch shortens a list.
            if (!fst)
            {
                one.Text = "";
            }
            if (!snd)
            {
                two.Text = "";
            }
            if (!trd)
            {
                three.Text = "";
            }
        } 

        #region Menu events
        /// <summary>
        /// Calls SetDefaultControls on the active controller's device, then redraws and saves
        /// through UpdateAllKeys.
        /// </summary>
        private void Default_Selected(object sender, EventArgs e)
        {
            ApplicationMgr.Instance.PlayerControl.InputDevice.SetDefaultControls();
            UpdateAllKeys();
        }
        /// <summary>
        /// Arms a capture for the chosen row. It works only if the label's Text exactly equals one
        /// of the constants. Disabled labels are ignored entirely, so greyed rows cannot start a
        /// capture.
        /// </summary>
        private void CaptureKey_Selected(object sender, EventArgs e)
        {
            TextMenuItem mi = (TextMenuItem)sender;
            if (mi.Enabled)
            {
                if (mi.Text == ATTACKTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewAttackButton);
                }
                else if (mi.Text == JUMPTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewJumpButton);
                }
                else if (mi.Text == ROPETEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewRopeButton);
                }
                else if (mi.Text == LEFTTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewLeftButton);
                }
                else if (mi.Text == UPTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewUpButton);
                }
                 else if (mi.Text == RIGHTTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewRightButton);
                }
                else if (mi.Text == DOWNTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewDownButton);
                }
                else if (mi.Text == ROTATELEFTTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewRotateLeftButton);
                }
                else if (mi.Text == ROTATERIGHTTEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewRotateRightButton);
                }
                else if (mi.Text == PAUSETEXT)
                {
                    capmeth = new CaptureMethod(ApplicationMgr.Instance.PlayerControl.InputDevice.CaptureNewPauseButton);
                }
                // The Aqua hover marks the row being captured until Update's non-capture path sets
                // it back to Orange.
                mi.HoverColor = Color.Aqua;
                // Each new selection restarts the countdown at 200.
                capturingDelay = 200;
                capturingInput = true;
            }
        }

        #endregion
        /// <summary>
        /// Each call reloads the gamepad list once accumulated dt reaches 1, and enables the
        /// gamepad checkbox only while at least one gamepad is present. Then it either services an
        /// active capture or runs normal menu updating.
        /// </summary>
        public override void Update(float dt)
        {
            gamepadrefresh += dt;
            if(gamepadrefresh >=1)
            {
                DirectInputGamepad.ReloadGamepads();
                gamepadrefresh = 0;
            }
            // Only the checkbox's Enabled state and the text colour change here. Its Toggle and
            // ApplicationMgr's PlayerControl are left as they are.
            if (DirectInputGamepad.Gamepads.Count > 0)
            {
                gamepad_checkbox.Enabled = true;
                gamepadText.HoverColor = Color.White;
                gamepadText.UnselectedColor = Color.White;
            }
            else
            {
                gamepad_checkbox.Enabled = false;
                gamepadText.HoverColor = Color.DarkGray;
                gamepadText.UnselectedColor = Color.DarkGray;
            }
            // Capture lasts at most 200 calls after selection. When capturingDelay is no longer
            // above zero, the next call falls through to the reset below and abandons the capture
            // without calling UpdateAllKeys. The early return skips base.Update, so the menu does
            // no navigation or selection while waiting for the new input.
            if (capturingInput && capturingDelay >0)
            {
                // capmeth returns true once the device has recorded a new binding. Only then are
                // the displayed keys refreshed and saved. The Enter that chose the row is not
                // taken as the new binding while it is still held.
                bool done = !Keyboard.GetState().IsKeyDown(Keys.Enter) && capmeth();
                if (done)
                {
                    capturingInput = false;
                    capturingDelay = 0;
                    UpdateAllKeys();
                }
                // On the call that finishes the capture, this takes capturingDelay from 0 to -1.
                // The > 0 test treats that the same as 0.
                capturingDelay--;
                return;
            }
            // Resetting every label's hover colour clears the Aqua highlight that
            // CaptureKey_Selected put on the label being captured. This runs on every frame in
            // which no capture is active; rows greyed by UpdateAllKeys are disabled and keep
            // their grey.
            attackLabel.HoverColor = Color.Orange;
            ropeLabel.HoverColor = Color.Orange;
            jumpLabel.HoverColor = Color.Orange;
            // Rows that UpdateAllKeys disabled keep their DarkGray hover.
            if (leftLabel.Enabled) leftLabel.HoverColor = Color.Orange;
            if (upLabel.Enabled) upLabel.HoverColor = Color.Orange;
            if (downLabel.Enabled) downLabel.HoverColor = Color.Orange;
            if (rightLabel.Enabled) rightLabel.HoverColor = Color.Orange;
            if (rotateLeftLabel.Enabled) rotateLeftLabel.HoverColor = Color.Orange;
            if (rotateRightLabel.Enabled) rotateRightLabel.HoverColor = Color.Orange;
            pauseLabel.HoverColor = Color.Orange;
            // Clearing both flags here also ends a capture whose countdown ran out.
            capturingDelay = 0;
            capturingInput = false;

            // Reached only when no capture is active.
            base.Update(dt);
        }
        /// <summary>
        /// Flips the checkbox and stores the new value in the gamepad bindings' invertRightX, then
        /// saves. The checkbox is enabled only by ToggleGamepad(true), which also makes
        /// GamepadControl the PlayerControl, so the save goes through the device that holds this
        /// setting.
        /// </summary>
        private void invertRightCheckbox_Selected(object sender, EventArgs e)
        {
            if (((CheckboxMenuItem)sender).Enabled)
            {
                bool toggle = !((CheckboxMenuItem)sender).Toggle;
                ((CheckboxMenuItem)sender).Toggle = toggle;
                ApplicationMgr.Instance.GamepadControl.InputDevice.Controls.invertRightX = toggle;
                ApplicationMgr.Instance.PlayerControl.InputDevice.SaveControls();
            }
        }
        /// <summary>
        /// Same as the right-stick handler, but for invertLeftY.
        /// </summary>
        private void invertLeftCheckbox_Selected(object sender, EventArgs e)
        {
            if (((CheckboxMenuItem)sender).Enabled)
            {
                bool toggle = !((CheckboxMenuItem)sender).Toggle;
                ((CheckboxMenuItem)sender).Toggle = toggle;
                ApplicationMgr.Instance.GamepadControl.InputDevice.Controls.invertLeftY = toggle;
                ApplicationMgr.Instance.PlayerControl.InputDevice.SaveControls();
            }
        }
        /// <summary>
        /// Sets the mode: true makes GamepadControl the PlayerControl and enables the invert
        /// controls, false selects KeyboardControl and greys them out. It does not redraw binding
        /// slots or row states, so callers run UpdateAllKeys afterwards.
        /// </summary>
        private void ToggleGamepad(bool toggle)
        {
            if (toggle)
            {
                invertLeftText.UnselectedColor = Color.White;
                invertLeftText.HoverColor = Color.White;
                invertleft_checkbox.Enabled = true;
                invertRightText.UnselectedColor = Color.White;
                invertRightText.HoverColor = Color.White;
                invertright_checkbox.Enabled = true;
                ApplicationMgr.Instance.PlayerControl = ApplicationMgr.Instance.GamepadControl;
            }
            else
            {
                invertLeftText.UnselectedColor = Color.DarkGray;
                invertLeftText.HoverColor = Color.DarkGray;
                invertleft_checkbox.Enabled = false;
                invertRightText.UnselectedColor = Color.DarkGray;
                invertRightText.HoverColor = Color.DarkGray;
                invertright_checkbox.Enabled = false;
                ApplicationMgr.Instance.PlayerControl = ApplicationMgr.Instance.KeyboardControl;
            }
            // Set last; UpdateAllKeys reads this Toggle to decide which rows to enable.
            gamepad_checkbox.Toggle = toggle;            
        }
        /// <summary>
        /// Negates the checkbox's current Toggle and passes the result to ToggleGamepad, which
        /// writes the Toggle itself. UpdateAllKeys then shows the newly active controller's
        /// bindings.
        /// </summary>
        private void gamepadCheckbox_Selected(object sender, EventArgs e)
        {
            if (((CheckboxMenuItem)sender).Enabled)
            {
                bool toggle = !((CheckboxMenuItem)sender).Toggle;
                ToggleGamepad(toggle);
                UpdateAllKeys();
            }
        }
        /// <summary>
        /// Replaces the current perspective with a new MainMenu. No save is needed here because
        /// every change on this screen saves when it is made.
        /// </summary>
        private void back_Selected(object sender, EventArgs e)
        {
            ApplicationMgr.Instance.CurrentPerspective = new MainMenu();
        }
    }
}
