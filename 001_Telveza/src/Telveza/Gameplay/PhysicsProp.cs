using System.Runtime.Serialization;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;

namespace Telveza.Gameplay
{
    /// <summary>
    /// A loose object that physics alone moves. Ray tests see it, so ropes can attach to it.
    /// </summary>
    public abstract class PhysicsProp : PhysicalEntity, IRayTraceableEntity
    {
        /// <summary>
        /// Builds body and geom through the factory overloads that add them to the simulation.
        /// </summary>
        protected abstract void CreatePhysics(PhysicsSimulator sim);

        public override void OnBirth()
        {
            CreatePhysics(Layer.PhysicsSim);
            body.Position = position;
            body.Rotation = rotation;
            body.LinearVelocity = tveloc;
        }

        public override void OnDeath()
        {
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
        }

        public override void Think()
        {
            position = body.Position;
            rotation = body.Rotation;
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);
            rotation = info.GetSingle(prefix + "rotation");
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);
            info.AddValue(prefix + "rotation", body.Rotation);
        }

        public Geom RayTraceGeom { get { return geom; } }
    }
}
