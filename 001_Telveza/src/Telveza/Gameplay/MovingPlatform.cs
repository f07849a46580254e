/*
 * Physics platform that moves by jobs, with the movement logic supplied by a MoveController chosen
 * through mvType. OnBirth builds an upright, gravity-free rectangle body and geom and creates the
 * controller, which it reaches back through the IMoveControllable members. Each Think lets the
 * controller act before the jobs run and pins rotation to zero, and HandleJob hands every job to
 * the controller. Mass, dampness and speed are combined into ForceConstant and DampingCoefficient
 * for the controller, and the editable settings are saved and loaded by name.
 */
#region using statements

using System;
using System.Collections.Generic;

using Telveza.Utilities;
using Telveza.Application;
using Telveza.Visual;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;

#endregion

namespace Telveza.Gameplay
{
    [EntityGroup("Physics Props")]
    [AutoContentLoader]
    public sealed class MovingPlatform : JobQueueEntity, IRayTraceableEntity, IRopeable, IMoveControllable
    {
        private const float WIDTH = 144;
        private const float HEIGHT = 96;
        private const float FRICTION = 2;
        private static Texture2D cubeTexture;

        /// <summary>
        /// Default ForceConstant is 1000 * 2.5 * 200 = 500000 and DampingCoefficient is 2500.
        /// </summary>
        private float massK = 1000;
        private float dampness = 2.5f;
        private float speed = 200;
        private MoveControlEnum mvType = MoveControlEnum.WaypointPlatform;
        private Boolean ropeable = true;

        /// <summary>
        /// Created in OnBirth; Think, HandleJob and OnDeath assume it is set.
        /// </summary>
        public MoveController mvCtl;

        public override void OnBirth()
        {
            PhysicsSimulator smulator = this.Layer.PhysicsSim;

            // The overloads taking the simulator register the body and geom in it, which is why
            // OnDeath removes them without an Add here.
            body = BodyFactory.Instance.CreateRectangleBody(smulator, WIDTH, HEIGHT, massK);
            body.IgnoreGravity = true;
            body.Position = position;
            geom = GeomFactory.Instance.CreateRectangleGeom(smulator, body, WIDTH, HEIGHT);
            geom.CollisionCategories = CollisionCategories.Cat5;
            geom.CollidesWith = CollisionCategories.Cat3 | CollisionCategories.Cat1 | CollisionCategories.Cat4 | CollisionCategories.Cat5;
            geom.FrictionCoefficient = FRICTION;
            geom.Tag = this;

            // mvType is read only here, so changing MovementController after birth keeps the old
            // controller; the same holds for Mass, which sets the body's mass only at creation.
            mvCtl = MoveController.construct(this, mvType);
            mvCtl.OnBirth();
        }

        public override void OnDeath()
        {
            this.Layer.PhysicsSim.Remove(body);
            this.Layer.PhysicsSim.Remove(geom);
            mvCtl.OnDeath();
        }

        public override void Think()
        {
            // The controller acts before rotation is pinned and before jobs run.
            this.mvCtl.PreJobUpdate();
            this.body.AngularVelocity = 0;
            // Rotation and spin are cleared each tick so contacts never tip the platform.
            this.body.Rotation = 0;
            
            ProcessJobs();
        }

        public override void LoadState(System.Runtime.Serialization.SerializationInfo info, string prefix)
        {
            base.LoadState(info, prefix);

            massK = (float)info.GetValue(prefix + "massK", typeof(float));
            dampness = (float)info.GetValue(prefix + "dampness", typeof(float));
            speed = (float)info.GetValue(prefix + "speed", typeof(float));

            mvType = (MoveControlEnum)info.GetValue(prefix + "mvType", typeof(MoveControlEnum));
            // Keys and types match SaveState one for one; a missing key makes GetValue throw.
            ropeable = (Boolean) info.GetValue(prefix + "ropeable", typeof(Boolean));
        }

        public override void SaveState(System.Runtime.Serialization.SerializationInfo info, string prefix)
        {
            base.SaveState(info, prefix);

            info.AddValue(prefix + "massK", massK);
            info.AddValue(prefix + "dampness", dampness);
            info.AddValue(prefix + "speed", speed);

            info.AddValue(prefix + "mvType", mvType);
            info.AddValue(prefix + "ropeable", ropeable);
        }

        protected override bool HandleJob(Job j)
        {
            // Whether a job is finished is decided entirely by the controller.
            return mvCtl.HandleJob(j);
        }

        #region Editable Property
        [EditableProperty]
        public float Mass
        {
            get { return this.massK; }
            set { this.massK = value; }
        }

        [EditableProperty]
        public MoveControlEnum MovementController
        {
            get { return this.mvType; }
            set { this.mvType = value; }
        }

        [EditableProperty]
        public float Dampness
        {
            get { return this.dampness; }
            set { this.dampness = value; }
        }

        [EditableProperty]
        public float Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        public float ForceConstant
        {
            // Divided by DampingCoefficient this gives back Speed; both read the current values on
            // every call.
            get { return this.massK * this.dampness * this.speed; }
        }

        public float DampingCoefficient
        {
            get { return this.massK * this.dampness; }
        }
        #endregion

        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            // Scales the texture to 144 by 96 around its center, whatever the texture's size.
            renderer.DrawSprite(cubeTexture, this.position, tint, this.rotation, new Vector2(cubeTexture.Width / 2, cubeTexture.Height / 2), new Vector2(MovingPlatform.WIDTH / (float)cubeTexture.Width, MovingPlatform.HEIGHT / (float)cubeTexture.Height), SpriteEffects.None, 0, camera, parallax, false);
        }

        #region IRopeable Members

        public FarseerGames.FarseerPhysics.Dynamics.Body RopeAnchor
        {
            // When ropeable is false no anchor body is returned.
            get { return this.ropeable ? this.body : null; }
        }

        #endregion

        public static void LoadContent()
        {
            // Must run before Draw, which reads cubeTexture.
            MovingPlatform.cubeTexture = ApplicationMgr.Instance.LoadContent<Texture2D>("images\\pr_companion");
        }

        #region IRayTraceableEntity Members

        public FarseerGames.FarseerPhysics.Collisions.Geom RayTraceGeom
        {
            get { return this.geom; }
        }

        #endregion

        #region IMoveControllable Members

        /// <summary>
        /// These three give the controller the simulator, the body to move and the entity whose
        /// jobs it handles.
        /// </summary>
        public FarseerGames.FarseerPhysics.PhysicsSimulator PSim
        {
            get { return this.Layer.PhysicsSim; }
        }

        public FarseerGames.FarseerPhysics.Dynamics.Body MovingBody
        {
            get { return this.body; }
        }

        public JobQueueEntity JQEntity
        {
            get { return this; }
        }

        #endregion
    }
}
