/*
 * Level entity that only marks a position. It does no work per tick and saves and restores nothing
 * but its position. It draws a shared sprite centred on that point at twice its size, and only
 * while the application is in editor mode.
 */
using Microsoft.Xna.Framework;
using System.Runtime.Serialization;
using Telveza.Visual;
using Telveza.Utilities;
using Telveza.Application;
using Microsoft.Xna.Framework.Graphics;

namespace Telveza.Gameplay
{
    [EntityGroup("Waypoints")]
    [AutoContentLoader]
    public class Waypoint : Entity
    {
        /// <summary>
        /// Shared by every waypoint and filled once by the static LoadContent. Draw reads it with
        /// no null check, so LoadContent must run before any waypoint is drawn in editor mode.
        /// </summary>
        static Texture2D sprite;

        public override void Think()
        {
        }

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // Only draw waypoints in editor mode.
            if (!ApplicationMgr.Instance.EditorMode)
                return;

            // The origin is half the sprite's size, so the sprite is centred on the position
            // instead of hanging from it.
            renderer.DrawSprite(sprite, position, tint, 0, new Vector2(sprite.Width / 2, sprite.Height / 2), 2, SpriteEffects.None, 0, camera, parallax, false);
        }

        public override void LoadState(SerializationInfo info, string prefix)
        {
            // The key is the prefix plus "position", the same key SaveState writes, so the two
            // must stay in step.
            position = (Vector2)info.GetValue(prefix + "position", typeof(Vector2));
        }

        public override void SaveState(SerializationInfo info, string prefix)
        {
            info.AddValue(prefix + "position", position);
        }

        #region Content
        public static void LoadContent()
        {
            sprite = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\dev_waypoint");
        }
        #endregion
    }
}
