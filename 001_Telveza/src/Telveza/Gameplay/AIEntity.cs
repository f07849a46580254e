using System.Runtime.Serialization;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
    /// <summary>
    /// An enemy that looks for the player within its ranges and acts by its behavior.
    /// </summary>
    public abstract class AIEntity : JobQueueEntity
    {
        protected float aquisitionRadius = 750;
        protected float attackRange;
        protected float idealAttackRange;
        protected Behavior behavior = Behavior.Killer;

        private bool aiEnabled = true;

        /// <summary>
        /// The editor runs level updates too, so AI stays idle there.
        /// </summary>
        protected bool IAmEnabled
        {
            get { return aiEnabled && !ApplicationMgr.Instance.EditorMode; }
        }

        /// <summary>
        /// Jobs the entity has no use for are dropped.
        /// </summary>
        protected override bool HandleJob(Job j)
        {
            return true;
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);
            aiEnabled = info.GetBoolean(prefix + "aiEnabled");
            behavior = (Behavior)info.GetValue(prefix + "behavior", typeof(Behavior));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);
            info.AddValue(prefix + "aiEnabled", aiEnabled);
            info.AddValue(prefix + "behavior", behavior);
        }

        [EditableProperty]
        public bool AIEnabled
        {
            get { return aiEnabled; }
            set { aiEnabled = value; }
        }

        [EditableProperty]
        public Behavior Behavior
        {
            get { return behavior; }
            set { behavior = value; }
        }
    }
}
