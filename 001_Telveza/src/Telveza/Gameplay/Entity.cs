using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Visual;

namespace Telveza.Gameplay
{
    /// <summary>
    /// Anything that lives in a layer. The layer calls Create, then LoadState (when loading), then
    /// OnBirth; Think every tick; and OnDeath when the entity is removed, killed or unloaded.
    /// </summary>
    public abstract class Entity
    {
        protected Vector2 position;
        protected float rotation;

        private string name;
        private int layerID;
        private Layer layer;
        private bool alive = true;
        private Entity killer;

        public void Create(Layer layer)
        {
            this.layer = layer;
        }

        /// <summary>
        /// Marks the entity dead; the layer removes it, calling OnDeath, on its next update.
        /// </summary>
        public void Kill()
        {
            alive = false;
        }

        public void Kill(Entity killer)
        {
            this.killer = killer;
            Kill();
        }

        public abstract void Think();
        public abstract void Draw(Renderer renderer, Camera camera, float parallax, Color tint);
        public abstract void LoadState(SerializationInfo info, string prefix);
        public abstract void SaveState(SerializationInfo info, string prefix);

        public virtual void OnBirth() { }
        public virtual void OnDeath() { }

        public Vector2 Position { get { return position; } set { position = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public string Name { get { return name; } set { name = value; } }
        public int LayerID { get { return layerID; } set { layerID = value; } }
        public Layer Layer { get { return layer; } }
        public bool IsAlive { get { return alive; } }
        protected Entity Killer { get { return killer; } }
    }
}
