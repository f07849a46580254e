/*
 * Particle source that is advanced by time, reports whether it can emit, then fills in a particle.
 */
namespace Telveza.Visual
{
    public interface IParticleEmitter
    {
        void Update(float dtMillis);

        bool CanEmit { get; }
        void Emit(ref Particle particle);
    }
}
