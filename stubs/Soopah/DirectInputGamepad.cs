// Stand-in for the DirectInput game pad library Soopah.Xna.Input, written for this project: it
// finds no game pads.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Soopah.Xna.Input
{
    public struct DirectInputButtons
    {
        public List<ButtonState> List;
    }

    public struct DirectInputDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct DirectInputThumbSticks
    {
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public class DirectInputGamepad
    {
        private static readonly List<DirectInputGamepad> gamepads = new List<DirectInputGamepad>();

        private DirectInputGamepad() { }

        public static List<DirectInputGamepad> Gamepads { get { return gamepads; } }

        /// <summary>
        /// Does nothing here, so Gamepads stays empty; the library re-enumerates the attached
        /// DirectInput devices and refills the list.
        /// </summary>
        public static void ReloadGamepads() { }

        public DirectInputButtons Buttons { get { return new DirectInputButtons(); } }
        public DirectInputDPad DPad { get { return new DirectInputDPad(); } }
        public DirectInputThumbSticks ThumbSticks { get { return new DirectInputThumbSticks(); } }
    }
}
