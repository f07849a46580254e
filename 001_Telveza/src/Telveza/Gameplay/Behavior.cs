/*
 * Enumeration of six named behavior states, declared in two groups.
 */
namespace Telveza.Gameplay
{
    public enum Behavior
    {
        Default,
        Killer,
        Cutter,

        Confused,
        Afraid,
        Suicidal
    }
}
