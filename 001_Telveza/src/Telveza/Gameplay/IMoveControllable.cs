/*
 * Gives a move controller the physics simulator, the body to drive, the job-queue entity, and
 * force and damping constants.
 */
using FarseerGames.FarseerPhysics.Dynamics;

namespace Telveza.Gameplay
{
    public interface IMoveControllable
    {
        FarseerGames.FarseerPhysics.PhysicsSimulator PSim { get; }
        Body MovingBody { get; }
        JobQueueEntity JQEntity { get; }
        float ForceConstant { get; }
        float DampingCoefficient { get; }
    }
}
