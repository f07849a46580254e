/*
 * Contract for a stepped task: Update advances it until IsFinished.
 */
namespace Telveza.Gameplay
{
    public interface Process
    {
        bool IsFinished { get; }
        void Update();
    }
}
