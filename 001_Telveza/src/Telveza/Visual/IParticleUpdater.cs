/*
 * Modifies one particle in place each time it is called.
 */
namespace Telveza.Visual
{
    public interface IParticleUpdater
    {
        void UpdateParticle(ref Particle particle);
    }
}
