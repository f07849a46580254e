/*
 * Defines static scenery drawn from an animated sprite sheet, with optional rectangular collision
 * attached to the layer's shared brush body. The constructor loads the texture and records its
 * content name in a static map, so GetTextureSource can return that name later. OnBirth creates
 * the geom from the sprite size and the current position, and OnDeath removes it. Think advances
 * the animation, and Draw turns the camera transform into a screen rectangle. The state methods
 * always throw, and Clone builds copies that get their own geom at birth.
 */
using System;
using System.Runtime.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Telveza.Application;
using Telveza.Utilities;
using Telveza.Visual;

using Simulation = FarseerGames.FarseerPhysics.PhysicsSimulator;


using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using System.Collections.Generic;

namespace Telveza.Gameplay
{
    public class Brush : Entity, ICloneable, IRopeable, IRayTraceableEntity
    {
        /// <summary>
        /// Shared by every brush and keyed by texture instance. If two names yield the same
        /// texture, only the first name is kept.
        /// </summary>
        private static IDictionary<Texture2D, string> textureSource = new Dictionary<Texture2D, string>();

        [Serializable]
        public enum CollisionType
        {
            None,
            Rectangle
        }

        protected AnimatedSprite sprite;
        protected Animation animation;

        protected CollisionType collisionType;
        protected bool ropeAttachable;
        protected float friction;
        protected Geom geom;

        protected bool deadly;

        /// <summary>
        /// Leaves sprite and animation null. Clone uses this constructor and then fills in every
        /// field itself.
        /// </summary>
        public Brush()
        {
            
        }

        public Brush(string textureName, int frameSizeX, int frameSizeY, float frameRate, int startFrame, int numFrames,
            CollisionType collisionType, bool ropeAttachable, float friction)
        {
            Texture2D texture = ApplicationMgr.Instance.LoadContent<Texture2D>(textureName);
            if (!textureSource.ContainsKey(texture)) textureSource.Add(texture, textureName);

            sprite = new AnimatedSprite(texture, frameSizeX, frameSizeY);
            animation = new Animation(frameRate, startFrame, numFrames);

            this.collisionType = collisionType;
            this.ropeAttachable = ropeAttachable;
            this.friction = friction;
        }

        public override void Think()
        {
            this.animation.Update(ApplicationMgr.Instance.DT);
        }

        public override void OnBirth()
        {
            // Only Rectangle creates a geom. With None, geom stays null, so the brush has no
            // collision and RayTraceGeom returns null.
            if (this.collisionType == CollisionType.Rectangle)
            {
                // Sized to one sprite frame and placed at position, so position must be set before
                // OnBirth. The geom hangs off the shared Layer.BrushBody rather than a body of its
                // own.
                geom = GeomFactory.Instance.CreateRectangleGeom(Layer.PhysicsSim, Layer.BrushBody,
                        this.sprite.Width, this.sprite.Height, position, 0.0f);
            }
            if (geom != null)
            {
                geom.FrictionCoefficient = friction;
                // Piston.CollisionHandler recognises brushes through this tag (Tag is Brush).
                geom.Tag = this;
                geom.CollisionCategories = CollisionCategories.Cat1;
                // CollidesWith is None, so collision is decided by the other geom's mask, for
                // example the piston head includes Cat1.
                geom.CollidesWith = CollisionCategories.None;
            }
        }

        public override void OnDeath()
        {
            if (this.geom != null)
            {
                this.Layer.PhysicsSim.Remove(this.geom);
            }
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            Rectangle r = GetBrushRectangle(camera, parallax);

            renderer.DrawSprite(sprite, r,
                tint, 0.0f, Vector2.Zero,
                SpriteEffects.None, 0.0f, animation.Frame, false);
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            throw new Exception("BrushIO should be used to handle all brush loading/saving");
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            throw new Exception("BrushIO should be used to handle all brush loading/saving");
        }

        /// <summary>
        /// Shares the sprite reference but clones the animation, so each copy advances frames
        /// independently. The geom is not copied, so the clone gets its own geom when it is born.
        /// </summary>
        public virtual object Clone()
        {
            Brush bs = new Brush();
            bs.sprite = this.sprite;
            bs.animation = this.animation.Clone() as Animation;
            bs.collisionType = this.collisionType;
            bs.ropeAttachable = this.ropeAttachable;
            bs.friction = this.friction;
            bs.position = this.position;
            bs.deadly = this.deadly;

            return bs;
        }

        /// <summary>
        /// Scales the sprite origin by the camera zoom around the projected position. For example,
        /// origin (20,20), zoom 2 and screen position (100,100) give low (60,60), high (140,140)
        /// and the rectangle 60,60,80,80.
        /// </summary>
        protected Rectangle GetBrushRectangle(Camera camera, float parallax)
        {
            Vector2 screenPos = camera.VirtualToScreen(position, parallax);
            float zoom = camera.VirtualToScreen();

            Vector2 low = screenPos - zoom * sprite.Origin;
            Vector2 high = screenPos + zoom * sprite.Origin;

            Rectangle r = new Rectangle((int)low.X, (int)low.Y, sprite.Width, sprite.Height);

            // At zoom 1 the frame size is used directly instead of high minus low.
            if (zoom != 1.0f)
                r = new Rectangle((int)low.X, (int)low.Y, (int)high.X - (int)low.X, (int)high.Y - (int)low.Y);

            return r;
        }

        public string GetTextureSource()
        {
            // The dictionary indexer throws KeyNotFoundException for a texture that was never
            // recorded by the constructor.
            return textureSource[sprite.Texture];
        }

        public AnimatedSprite Sprite { get { return sprite; } }
        public Animation Animation { get { return animation; } }
        public CollisionType Collision { get { return collisionType; } }
        public bool RopeAttachable { get { return ropeAttachable; } }
        public float Friction { get { return friction; } }
        public virtual Body RopeAnchor
        {
            get
            {
                // Attachable brushes all return the same layer body, so every rope on any brush
                // anchors to that one body.
                if (!ropeAttachable) return null;

                return Layer.BrushBody;
            }
        }
        public Vector2 Origin { get { return this.sprite.Origin; } }

        public Geom RayTraceGeom { get { return this.geom; } }

        public bool Deadly
        {
            get
            {
                return deadly;
            }
            set
            {
                deadly = value; 
            }
        }
    }
}
