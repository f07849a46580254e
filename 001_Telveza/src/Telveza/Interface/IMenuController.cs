/*
 * Menu input source: flags for moving up and down, selecting, cursor selecting, escaping and
 * hovering, plus a hover position, Poll, and a query for a set of keys.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Telveza.Interface
{
    public interface IMenuController
    {
        bool MovingDown { get; }
        bool MovingUp { get; }
        bool Selecting { get; }
        bool CursorSelecting { get; }
        bool Escaping { get; }
        bool Hovering { get; }
        bool CanHover { get; }

        Vector2 HoverPosition { get; }

        void Poll();

        bool KeysPressed(Keys[] keys);
    }
}
