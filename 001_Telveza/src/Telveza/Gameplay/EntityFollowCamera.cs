/*
 * Camera controller that eases the camera toward a followed entity on each update, leading ahead
 * of physical entities in their direction of motion.
 */
using Telveza.Utilities;
using Microsoft.Xna.Framework;
using Telveza.Application;

namespace Telveza.Gameplay
{
    /// <summary>
    /// This class describes a linear interpolation-based camera controller.
    /// </summary>
    public class EntityFollowCamera : CameraController
    {
        private Entity followEntity;
        public static float CAMERA_CATCHUP = 0.03f;
        public static float VELOCITY2_FACTOR = 0.0003f;

        public Entity FollowEntity
        {
            get { return followEntity; }
            set { followEntity = value; }
        }

        public override void UpdateCamera()
        {
            if (followEntity != null)
            {
                Vector2 goalPos = followEntity.Position;
                // take entity's linear velocity into account
                if (followEntity is PhysicalEntity)
                {
                    Vector2 velocity = ((PhysicalEntity)followEntity).GrabBody.LinearVelocity;
                    float speed = velocity.Length();
                    // Lead grows with speed squared: velocity (100, 0) gives 0.0003 * 100 * 100 =
                    // 3 units ahead.
                    goalPos += VELOCITY2_FACTOR * speed * velocity;
                }

                goalPos -= Camera.Position * followEntity.Layer.Parallax;
                // With the parallax-scaled camera position subtracted, goalPos is the gap, and the
                // camera moves 3% of it per call: a gap of 100 moves it 3.
                Camera.Position += CAMERA_CATCHUP * goalPos;
            }
        }
    }
}
