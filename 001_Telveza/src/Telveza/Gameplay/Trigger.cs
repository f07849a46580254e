/*
 * Rectangular sensor that raises OnTrip whenever a geom tagged Player touches it while it is
 * enabled. Its collision handler always returns false, so nothing physically collides with it. The
 * body is pinned on each Think and the rectangle geom is built at birth, then rebuilt whenever
 * Width or Height changes. It draws as a translucent box only in editor mode. JournalTrigger
 * builds on it to disable itself on its first trip and open a journal dialog showing its pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Enums;
using Telveza.Visual;
using Telveza.Application;
using Telveza.Utilities;

namespace Telveza.Gameplay
{
    [EntityGroup("Triggers")]
    [AutoContentLoader()]
    public class Trigger : PhysicalEntity
    {
        /// <summary>
        /// Every color set through the Color property is forced to this alpha.
        /// </summary>
        static byte ALPHA = 128;
        static AnimatedSprite plainSprite = null;

        bool enabled;
        int width = 64;
        int height = 64;
        Color color = new Color(0, 255, 255, ALPHA);

        public Trigger()
        {
            enabled = true;
            body = new Body();
            body.IgnoreGravity = true;
        }

        #region EditableProeprty Members

        [EditableProperty]
        public bool TrigEnabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public override void Think()
        {
            body.LinearVelocity = Vector2.Zero;
            body.Position = position;
            // Zeroes both angular velocity and rotation so the rectangle stays axis-aligned.
            body.AngularVelocity = body.Rotation = 0;
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            Color spotcolor = new Color(color.ToVector4() * tint.ToVector4());
            if (ApplicationMgr.Instance.EditorMode)
                renderer.DrawSprite(plainSprite, position, spotcolor,
                    rotation, plainSprite.Origin,
                    new Vector2((float)width / plainSprite.Width,
                                (float)height / plainSprite.Height),
                    SpriteEffects.None, 0, 0, camera, parallax, false);
        }

        public override void OnBirth()
        {
            body.Position = position;
            body.Rotation = 0;
            // Built at birth after LoadState, so the loaded width and height decide the
            // rectangle's size.
            geom = CreateGeom();
            Layer.PhysicsSim.Add(body);
            Layer.PhysicsSim.Add(geom);
        }

        public override void OnDeath()
        {
            Layer.PhysicsSim.Remove(body);
            Layer.PhysicsSim.Remove(geom);
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            enabled = (bool)info.GetValue(prefix + "enabled", typeof(bool));
            position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
            // Assigns the fields directly rather than through Width/Height, so no geom is rebuilt
            // before OnBirth.
            width = info.GetInt32(prefix + "width");
            height = info.GetInt32(prefix + "height");
            color = (Color)info.GetValue(prefix + "color", typeof(Color));
        }
        
        public override void SaveState(SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "enabled", enabled);
            info.AddValue(prefix + "position", position);
            info.AddValue(prefix + "width", width);
            info.AddValue(prefix + "height", height);
            info.AddValue(prefix + "color", color);
        }

        #endregion

        #region EditableProperty

        [EditableProperty]
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                // Keeps R, G and B but replaces alpha with 128, e.g. (255,0,0,255) becomes
                // (255,0,0,128).
                color = new Color(color.R, color.G, color.B, ALPHA);
            }
        }

        [EditableProperty]
        public int Width
        {
            get { return width; }
            set
            {
                // The rectangle's size is fixed when CreateGeom builds it, so a resize swaps in a
                // new geom in Layer.PhysicsSim.
                width = value;
                // Hacky, but allows us to resize:
                Layer.PhysicsSim.Remove(geom);
                geom = CreateGeom();
                Layer.PhysicsSim.Add(geom);
            }
        }

        [EditableProperty]
        public int Height
        {
            get { return height; }
            set
            {
                height = value;
                // Hacky, but allows us to resize:
                Layer.PhysicsSim.Remove(geom);
                geom = CreateGeom();
                Layer.PhysicsSim.Add(geom);
            }
        }

        #endregion

        public static void LoadContent()
        {
            if (ApplicationMgr.Instance.EditorMode)
            {
                Texture2D dev_white = ApplicationMgr.Instance.LoadContent<Texture2D>("Images\\dev_white");
                plainSprite = new AnimatedSprite(dev_white, 8, 8);
            }
        }

        private Geom CreateGeom()
        {
            Geom g = FarseerGames.FarseerPhysics.Collisions.GeomFactory.Instance.CreateRectangleGeom(body, width, height);
            // Category 2, colliding only with category 3 geoms.
            g.CollisionCategories = CollisionCategories.Cat2;
            g.CollidesWith = CollisionCategories.Cat3;
            g.CollisionHandler = new Geom.CollisionHandlerDelegate(CollisionHandler);
            return g;
        }

        #region Events

        /// <summary>
        /// Raised with the trigger as sender and null EventArgs.
        /// </summary>
        public event EventHandler OnTrip;

        private bool CollisionHandler(Geom geom1, Geom geom2, ContactList contacts)
        {
            if (ApplicationMgr.Instance.EditorMode) return false;

            if (enabled)
            {
                // Fires on every reported contact while enabled. A player standing inside raises
                // OnTrip repeatedly unless a handler disables the trigger.
                if (geom1.Tag is Player || geom2.Tag is Player)
                {
                    if (OnTrip != null)
                        OnTrip(this, null);
                }
            }
            // False lets everything pass through, so the trigger acts purely as a sensor.
            return false;
        }

        #endregion
    }

    [EntityGroup("Triggers")]
    public class JournalTrigger : Trigger
    {

        ArrayList text;
        public JournalTrigger() : base()
        {
            // Subscribed in the constructor, so this handler runs before any handler added later.
            OnTrip += new EventHandler(JournalTrigger_OnTrip);
            text = new ArrayList();
            // Goes through the Color setter, so the journal marker is red at alpha 128.
            Color = new Color((byte)255,(byte)0,(byte)0);
        }

        private void JournalTrigger_OnTrip(object sender, EventArgs e)
        {
            // Disabled before opening the dialog so it opens only once. The pages are shown in a
            // journal-icon DialogPerspective, in a 512x192 box at (256,32).
            TrigEnabled = false;
            // Passes in the current perspective so the dialog goes back to it when closed.
            ApplicationMgr.Instance.CurrentPerspective = new Interface.DialogPerspective((string[])text.ToArray(typeof(string)),Interface.DialogPerspective.Icon.Journal,new Rectangle(256,32,512,192),ApplicationMgr.Instance.CurrentPerspective);
        }
        /// <summary>
        /// Replaces any earlier pages with the given strings, in order. The text is not written by
        /// the inherited SaveState.
        /// </summary>
        public void SetText(string[] loremipsum)
        {
            text.Clear();
            foreach (string s in loremipsum)
                text.Add(s);
        }
    }
}
