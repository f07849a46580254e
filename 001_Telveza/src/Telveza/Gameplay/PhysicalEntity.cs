using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace Telveza.Gameplay
{
    /// <summary>
    /// An entity driven by a physics body. Subclasses build body and geom and add them to the
    /// layer's simulation in OnBirth.
    /// </summary>
    public abstract class PhysicalEntity : Entity, IGrabbable
    {
        protected Body body;
        protected Geom geom;

        /// <summary>
        /// Starting velocity, kept until OnBirth gives it to the body.
        /// </summary>
        protected Vector2 tveloc;

        /// <summary>
        /// Immobile entities offer no grab body, so neither explosions nor the editor move them.
        /// </summary>
        protected bool mobile = true;

        /// <summary>
        /// The keys are kept apart from "position" and "rotation", which subclasses write
        /// themselves.
        /// </summary>
        public override void LoadState(SerializationInfo info, string prefix)
        {
            position = (Vector2)info.GetValue(prefix + "physPosition", typeof(Vector2));
            tveloc = (Vector2)info.GetValue(prefix + "physVelocity", typeof(Vector2));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            // Some entities never build a body, so the stored values stand in for it.
            info.AddValue(prefix + "physPosition", body != null ? body.Position : position);
            info.AddValue(prefix + "physVelocity", body != null ? body.LinearVelocity : tveloc);
        }

        #region IGrabbable Members

        public Body GrabBody { get { return mobile ? body : null; } }
        public Geom GrabGeom { get { return geom; } }
        public bool GrabMode { set { } }

        #endregion
    }
}
