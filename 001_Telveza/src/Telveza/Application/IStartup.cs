/*
 * Contract for a startup object whose single method runs the game.
 */
namespace Telveza.Application
{
    interface IStartup
    {
        void RunGame();
    }
}
