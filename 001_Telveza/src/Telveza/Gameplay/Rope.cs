/*
 * Simulates a rope as a chain of ROPE_LINKS small circle bodies joined by pin joints, with one
 * extra joint at each end that pins the chain to an IRopeable entity's anchor body. Initialize
 * builds the bodies and the interior joints, ConnectEnds adds the end joints, and OnBirth puts all
 * of them into the layer's simulator and the shared Instances list; OnDeath undoes both.
 * Lengthening and shortening move the interior joints' target distances, while cutting removes a
 * joint and sets its slot to null. Draw and SaveState read the rope's connectivity back from which
 * slots are still non-null.
 */
#region File Description

#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Telveza.Application;
using Telveza.Visual;
using Telveza.Utilities;
using System.Runtime.Serialization;
#endregion

namespace Telveza.Gameplay
{
    /// <summary>
    /// A rope plays out from the LeftEntity to the RightEntity up
    /// to a maximum length. Only the left entity has control of
    /// the rope, the second entity may just be stuck in it.
    /// </summary>
    [AutoContentLoader]
    public sealed class Rope : Entity
    {
        #region Fields

        /// <summary>
        /// Link bodies are built from these values; THICKNESS is the diameter of a link circle,
        /// because Initialize uses THICKNESS / 2 as the radius.
        /// </summary>
        public static float THICKNESS = 4;
        public static float SPACING = 2;
        public static float LINK_MASS = .1f;
        public static float SPRING_CONST = 7800;
        public static float DAMP_CONST = .1f;
        public static float INITIAL_TENSION_MULT = .95f;
        public static float JOINT_SOFTNESS = .3f;
        public static float JOINT_BIAS = .04f;

        /// <summary>
        /// Holds every rope between its OnBirth and its OnDeath.
        /// </summary>
        private static List<Rope> allRopes = new List<Rope>();

        /// <summary>
        /// Sets the size of every per-rope array, so a rope's links list needs ROPE_LINKS + 1
        /// entries: Draw and both length methods index up to ROPE_LINKS.
        /// </summary>
        public static int ROPE_LINKS = 20;
        public static float ROPE_SPEED = 0.085f;	// in 1/ms, links/ms, 0.085
        private static Shader ropeShader = null;

        private Body[] bodies;
        private Geom[] geoms;
        /// <summary>
        /// joints[0] pins bodies[0] to the left anchor, and joints[i] for i from 1 to ROPE_LINKS -
        /// 1 ties bodies[i - 1] to bodies[i]. The last joint pins the final body to the right
        /// anchor. A null slot is a link that was cut or an end that was detached.
        /// </summary>
        private PinJoint[] joints;
        private float length;
        private Entity leftEntity, rightEntity;
        private RopeSprite sprite;
        private Vector2[] positions;
        /// <summary>
        /// Draw rebuilds connectivity[i] each time from whether joints[i + 1], the link after
        /// bodies[i], still exists.
        /// </summary>
        private bool[] connectivity;
        /// <summary>
        /// Set when any interior link is cut; detaching an end in Think leaves it false.
        /// </summary>
        private bool broken;

        #endregion // Fields

        #region Initialization

        /// <summary>
        /// Parameterless constructor for use in deserialization.
        /// </summary>
        public Rope() {
            broken = false;
            sprite = new RopeSprite();
            positions = new Vector2[ROPE_LINKS];
            connectivity = new bool[ROPE_LINKS - 1];
        }
        
        /// <summary>
        /// Construct a rope that connects to the anchors of two entities.
        /// </summary>
        /// <param name="leftEntity">leftEntity</param>
        /// <param name="rightEntity">rightEntity</param>
        public Rope(Entity leftEntity, Vector2 leftOffset, Entity rightEntity, Vector2 rightOffset) : this() {
            this.leftEntity = leftEntity;
            this.rightEntity = rightEntity;
            int sliceCount = ROPE_LINKS;
            Body anchorL = ((IRopeable)leftEntity).RopeAnchor;
            Body anchorR = ((IRopeable)rightEntity).RopeAnchor;

			Vector2 srcL = (anchorL == null ? leftEntity.Position : anchorL.Position) + leftOffset;
			Vector2 srcR = (anchorR == null ? rightEntity.Position : anchorR.Position) + rightOffset;
            Vector2 dir = srcR - srcL;
            length = dir.Length();
            dir.Normalize();

            // Entries 1 to ROPE_LINKS - 1 are true, so Initialize builds an unbroken chain. The
            // two end entries are false and are left to ConnectEnds.
            List<bool> links = new List<bool>();
            for (int i = 0; i < sliceCount + 1; i++)
                links.Add(i > 0 && i < sliceCount);
            Initialize(links);

            // For example, length 200 with 20 links gives a spacing of 10 and a theta of 6. The
            // bodies then sit at 3, 13, ..., 193 from srcL and each interior joint targets 10,
            // which leaves end gaps of 3 and 7 for ConnectEnds to measure.
            float spacing = length / sliceCount;
            float theta = spacing - THICKNESS;
            for (int i = 0; i < bodies.Length; i++) {
                bodies[i].Position = srcL + dir * (theta / 2 + spacing * i);
                if (i < bodies.Length - 1) joints[i + 1].TargetDistance = spacing;
            }
            
            // The end joints are created only here and join the simulation later, when OnBirth
            // calls AddToSimulator.
            ConnectEnds(leftOffset, rightOffset);
        }
    	/// <summary>
    	/// Returns the shared list itself, so it shows births and deaths as they happen.
    	/// </summary>
    	public static IEnumerable<Rope> Instances {
			get {
		    	return allRopes;
			}
		}
        #endregion // Initialization

        #region Logic
        /// <summary>
        /// Shorten the rope by ROPE_SPEED.
        /// </summary>
        /// <param name="f">Multiplier for ROPE_SPEED.</param>
        public void decreaseLength(float f)
        {
            // A cut rope is left unchanged; a rope whose ends were only detached is still
            // shortened.
            if (Broken) return;

            for (int i = 1; i < ROPE_LINKS; i++)
            {
                // With f = 1, each interior target drops by 0.085 and is floored at 0, so 10
                // becomes 9.915, while length drops by 1.7.
                joints[i].TargetDistance = Math.Max(joints[i].TargetDistance - ROPE_SPEED * f, 0);
            }
            // length follows the inner joint targets, scaled by f as they are.
            length -= ROPE_SPEED * f * ROPE_LINKS;
            length = Math.Max(length, 0);
        }

        /// <summary>
        /// Lengthen the rope by ROPE_SPEED.
        /// </summary>
        /// <param name="f">Multiplier for ROPE_SPEED.</param>
        public void increaseLength(float f)
        {
            if (Broken) return;

            for (int i = 1; i < ROPE_LINKS; i++)
            {
                // Each interior target is capped at MAX_ROPE_LENGTH / ROPE_LINKS, and length is
                // capped on its own at MAX_ROPE_LENGTH.
                joints[i].TargetDistance = Math.Min(joints[i].TargetDistance + ROPE_SPEED * f, Player.MAX_ROPE_LENGTH / ROPE_LINKS);
            }
            length += ROPE_SPEED * f * ROPE_LINKS;
            length = Math.Min(length, Player.MAX_ROPE_LENGTH);
        }

        /// <summary>
        /// Check to see if one of the anchors has been destroyed.
        /// </summary>
        public override void Think()
        {
            // break the joint at the start of the rope if the left anchor is dead
            if (leftEntity != null && (!leftEntity.IsAlive || (leftEntity as IRopeable).RopeAnchor == null))
            {
                // ConnectEnds makes sure joints[0] exists whenever leftEntity is non-null.
                // Removing it leaves the end body hanging loose without setting broken, so
                // Connected becomes false while Broken stays false.
                Layer.PhysicsSim.Remove(joints[0]);
                joints[0] = null;
                leftEntity = null;
            }
            // rope end
            if (rightEntity != null && (!rightEntity.IsAlive || (rightEntity as IRopeable).RopeAnchor == null))
            {
                Layer.PhysicsSim.Remove(joints[joints.Length - 1]);
                joints[joints.Length - 1] = null;
                rightEntity = null;
            }
        }

        /// <summary>
        /// Sends a set of shaded rope links to the renderer.
        /// </summary>
        public override void Draw(Renderer renderer, Camera camera, float parallax, Color tint)
        {
            for (int i = 0; i < ROPE_LINKS; i++)
            {
                positions[i] = bodies[i].Position;
                if (i < ROPE_LINKS - 1)
                {
                    if (joints[i + 1] != null)
                    {
                        connectivity[i] = true;
                    }
                    else
                    {
                        connectivity[i] = false;
                    }
                }
            }
            sprite.SetRopeLinks(camera, parallax, positions, connectivity, 4);
            // ropeShader is set only by LoadContent, which must run before the first Draw.
            ropeShader.SetResolution(camera.Resolution);
            renderer.DrawShadedSprite(sprite, ropeShader);
        }

        #endregion // Logic

        #region Births and Deaths

        public override void OnBirth()
        {
            // Needs Layer set, because its PhysicsSim receives the bodies, geoms and non-null
            // joints before the rope is listed in allRopes.
            AddToSimulator(Layer.PhysicsSim);
            allRopes.Add(this);
        }

        public override void OnDeath()
        {
            for (int i = 0; i < bodies.Length; i++)
                Layer.PhysicsSim.Remove(bodies[i]);

            // The geoms are loans from GeomBank and go back to it here. Setting the array to null
            // stops a second OnDeath from returning them twice.
            if (geoms != null)
            {
                for (int i = 0; i < geoms.Length; i++)
                {
                    Layer.PhysicsSim.Remove(geoms[i]);
                    GeomBank.Instance.ReturnGeom(geoms[i]);
                }
                geoms = null;
            }

            // Null slots are skipped because the cut or Think that emptied them already removed
            // those joints from the simulator.
            for (int i = 0; i < joints.Length; i++)
                if (joints[i] != null)
                    Layer.PhysicsSim.Remove(joints[i]);

            allRopes.Remove(this);
        }

        #endregion // Births and Deaths

        #region Breaking

        /// <summary>
        /// Break a link in the rope given a line segment as parameters.
        /// </summary>
        /// <param name="begin">Starting point of the cut.</param>
        /// <param name="ending">Ending point of the cut.</param>
        public void Break(Vector2 begin, Vector2 ending) {
            // Tests only the interior links, skipping any that are already cut, and cuts every one
            // the segment crosses, so a single stroke can cut several.
            Vector2 ab = ending - begin;
            for (int i = 0; i < bodies.Length - 1; i++) {
            	if (joints[i + 1] == null) 
					continue;
                // Loop through each link in the rope and see if any intersects
                // the line segment.
                Vector2 j = bodies[i].Position;
                Vector2 k = bodies[i + 1].Position;
                Vector2 jk = k - j;
                Vector2 bj = begin - j;

                // div is the reciprocal of the 2D cross product of the two directions. For
                // parallel segments it is infinite, which makes l and m infinite or NaN, so the
                // range test below fails and nothing is cut.
                float div = 1f / (ab.X * jk.Y - ab.Y * jk.X);
                float Asb = -ab.Y;
                float Ask = -jk.Y;
                float Abs = ab.X;
                float Abk = jk.X;
                // For example, a cut from (0,-1) to (0,1) across a link from (-1,0) to (1,0) gives
                // ab (0,2), jk (2,0), bj (1,-1) and div -0.25, so l = m = 0.5.
                float l = div * (bj.X * Asb + bj.Y * Abs);        // segment ab
                float m = div * (bj.X * Ask + bj.Y * Abk);        // segment jk

                // lkjh is slightly larger cuz its nicer
                if (l >= -.1 && l <= 1.1 && m >= -.1 && m <= 1.1) {
                    Layer.PhysicsSim.Remove(joints[i + 1]);
                    joints[i + 1] = null;
                    broken = true;
                }
            }
        }

        /// <summary>
        /// Cuts the link after the hit body, or the link before it when the hit body is the last
        /// one: geom 5 cuts joints[6], and geom 19 of 20 cuts joints[19]. A geom that is not in the
        /// rope, or a link that is already cut, changes nothing.
        /// </summary>
        public void Break(Geom brokenGeom) {
            for (int i = 0; i < geoms.Length; i++)
            {
                if (geoms[i] == brokenGeom)
                {
                    int j = (i == geoms.Length - 1) ? i : i + 1;

                    if (joints[j] == null) return;
                    Layer.PhysicsSim.Remove(joints[j]);
                    joints[j] = null;
                    broken = true;
                    return;
                }

            }
        }

        /// <summary>
        /// Break the rope in the middle.
        /// </summary>
        public void Break()
        {
            // Cuts joints[1], the link between bodies[0] and bodies[1]; a second call does
            // nothing.
            if (joints[1] != null)
            {
                Layer.PhysicsSim.Remove(joints[1]);
                joints[1] = null;
                broken = true;
            }
        }

        #endregion // Breaking

        #region State

        /// <summary>
        /// Loads state from the SerializationInfo.
        /// </summary>
        public override void LoadState(SerializationInfo info, string prefix)
        {
            // Initialize rebuilds the bodies and interior joints from the saved flags, and sets
            // broken again if any interior flag is false.
            List<bool> links = (List<bool>)info.GetValue(prefix + "links", typeof(List<bool>));
            Initialize(links);

            List<Vector2> pos = (List<Vector2>)info.GetValue(prefix + "positions", typeof(List<Vector2>));
            for (int i = 0; i < bodies.Length; i++)
                bodies[i].Position = pos[i];

            List<float> dist = (List<float>)info.GetValue(prefix + "distances", typeof(List<float>));
            // distances holds one value per joint that existed at save time. distIndex also
            // advances on the end flags, where Initialize built no joint, so with both ends
            // attached dist[0] is skipped and joints[1] gets dist[1].
            int distIndex = 0;
            for (int i = 0; i < joints.Length; i++)
            {
                if (!links[i])
                    continue;
                if (joints[i] != null && distIndex < dist.Count)
                    joints[i].TargetDistance = dist[distIndex];
                distIndex++;
            }

            length = info.GetSingle(prefix + "ropeLength");

            int leftEntityID = info.GetInt32(prefix + "leftEntity");
            int rightEntityID = info.GetInt32(prefix + "rightEntity");
            // -1 marks an end that was free, or whose entity had died, when the rope was saved.
            if (leftEntityID != -1)
                leftEntity = Layer.GetEntity(leftEntityID);

            if (rightEntityID != -1)
                rightEntity = Layer.GetEntity(rightEntityID);

            // For a Brush, the end body's world position is passed as the offset; otherwise the
            // offset is measured from the entity position. ConnectEnds then measures new end
            // targets, so the saved end distances go unused.
            Vector2 leftOffset = (leftEntity != null && !(leftEntity is Brush)) ? leftEntity.Position : Vector2.Zero;
            Vector2 rightOffset = (rightEntity != null && !(rightEntity is Brush)) ? rightEntity.Position : Vector2.Zero;

            ConnectEnds(bodies[0].Position - leftOffset, bodies[bodies.Length - 1].Position - rightOffset);
        }

        /// <summary>
        /// Saves the current state into the SerializationInfo.
        /// </summary>
        public override void SaveState(SerializationInfo info, string prefix)
        {
            // links gets one flag for every joint slot, ends included, while distances gets only
            // the non-null joints; LoadState depends on this pairing to line them up again.
            List<bool> links = new List<bool>();
            List<float> dists = new List<float>();
            for (int i = 0; i < joints.Length; i++)
            {
                if (joints[i] != null)
                    dists.Add(joints[i].TargetDistance);

                links.Add(joints[i] != null);
            }

            List<Vector2> pos = new List<Vector2>();
            for (int i = 0; i < bodies.Length; i++)
                pos.Add(bodies[i].Position);

            info.AddValue(prefix + "links", links);
            info.AddValue(prefix + "distances", dists);
            info.AddValue(prefix + "positions", pos);
            info.AddValue(prefix + "ropeLength", length);

            // A dead entity is saved as -1, so the reloaded rope comes back with that end free.
            info.AddValue(prefix + "leftEntity", (leftEntity != null && leftEntity.IsAlive) ? leftEntity.LayerID : -1);
            info.AddValue(prefix + "rightEntity", (rightEntity != null && rightEntity.IsAlive) ? rightEntity.LayerID : -1);
        }

        #endregion // State

        #region Properties

        /// <summary>
        /// For a Brush, the attachment point is the entity position plus the joint's local anchor;
        /// otherwise the anchor body maps that local anchor to the world. A detached end falls back
        /// to the first body's position.
        /// </summary>
        public Vector2 LeftConnection
        {
            get
            {
                if (leftEntity != null && joints[0] != null && (leftEntity as IRopeable).RopeAnchor != null)
                {
                    if (leftEntity is Brush)
                        return leftEntity.Position + joints[0].Anchor2;
                    else
                        return (leftEntity as IRopeable).RopeAnchor.GetWorldPosition(joints[0].Anchor2);
                }
                else
                    return bodies[0].Position;
            }
        }

        public Vector2 RightConnection
        {
            get
            {
                if (rightEntity != null && joints[joints.Length - 1] != null && (rightEntity as IRopeable).RopeAnchor != null)
                {
                    if (rightEntity is Brush)
                        return rightEntity.Position + joints[joints.Length - 1].Anchor2;
                    else
                        return (rightEntity as IRopeable).RopeAnchor.GetWorldPosition(joints[joints.Length - 1].Anchor2);
                }
                else
                    return bodies[bodies.Length - 1].Position;
            }
        }

        /// <summary>
        /// Get the length of the rope.
        /// </summary>
        public float Length
        {
            get { return length; }
        }

        public bool Broken
        {
            get { return broken; }
        }

		public bool Connected {
			get { return !broken && leftEntity != null && rightEntity != null; }
		}

        public Entity LeftEntity
        {
            get { return leftEntity; }
        }

        public Entity RightEntity
        {
            get { return rightEntity; }
        }

        #endregion // Properties

        #region Static methods

        /// <summary>
        /// Load graphical content to be used by all instances of
        /// this class.
        /// </summary>
        public static void LoadContent()
        {
            Texture2D ropeTex = ApplicationMgr.Instance.LoadContent<Texture2D>(@"Images\fx_rope");
            ropeShader = new TexturedShader(ropeTex);
        }
        
        #endregion // Static methods

        #region Private methods

        /// <summary>
        /// Initialize the bodies and joints of the rope.
        /// </summary>
        /// <param name="links">A list containing true where a
        /// joint should exist and false where the rope is broken.</param>
        private void Initialize(List<bool> links) {
            // Makes links.Count - 1 bodies and geoms and links.Count joint slots; the two end
            // flags are not read here.
            bodies = new Body[links.Count - 1];
            geoms = new Geom[links.Count - 1];
            joints = new PinJoint[links.Count];

            for (int i = 0; i < links.Count - 1; i++)
            {
				bodies[i] = BodyFactory.Instance.CreateCircleBody(THICKNESS / 2, LINK_MASS);
                bodies[i].ApplyForce(new Vector2((i % 2 == 0) ? -.5f : .5f, 0));

                geoms[i] = GeomBank.Instance.LoanCircleGeom(this, bodies[i], THICKNESS / 2, 8);
                geoms[i].FrictionCoefficient = 0.3f;

                geoms[i].CollisionCategories = CollisionCategories.Cat2;
                geoms[i].CollidesWith = CollisionCategories.Cat1;

                geoms[i].Tag = this;
            }

            for (int i = 1; i < links.Count - 1; i++) {
                // A false interior flag leaves its slot null and marks the rope broken.
                if (links[i]) {
                    joints[i] = new PinJoint(bodies[i - 1], Vector2.Zero, bodies[i], Vector2.Zero);
					joints[i].Softness = JOINT_SOFTNESS;
					joints[i].BiasFactor = JOINT_BIAS;
                } else broken = true;
            }
        }

        private void AddToSimulator(PhysicsSimulator simulator) {
            foreach (Body body in bodies)
                simulator.Add(body);

            foreach (Geom geom in geoms)
                simulator.Add(geom);

            for (int i = 0; i < joints.Length; i++)
                if (joints[i] != null)
                    simulator.Add(joints[i]);
        }

        /// <summary>
        /// Turns each offset, taken from the anchor body's position, into the anchor's local frame,
        /// so the pin point moves and turns with the anchor. Each end target is set to the current
        /// distance. An entity that is not IRopeable, or has no anchor body, is dropped, and that
        /// end stays free.
        /// </summary>
        private void ConnectEnds(Vector2 leftOffset, Vector2 rightOffset)
        {
            Body leftBody = null;
            Body rightBody = null;
            if (leftEntity is IRopeable)
                leftBody = ((IRopeable)leftEntity).RopeAnchor;
            if (rightEntity is IRopeable)
                rightBody = ((IRopeable)rightEntity).RopeAnchor;

            if (leftBody != null)
            {
                leftOffset = leftBody.GetLocalPosition(leftBody.Position + leftOffset);
                joints[0] = new PinJoint();
                joints[0].Body1 = bodies[0];
                joints[0].Body2 = leftBody;
                joints[0].Anchor1 = Vector2.Zero;
                joints[0].Anchor2 = leftOffset;
                joints[0].TargetDistance = (leftBody.GetWorldPosition(leftOffset) - bodies[0].Position).Length();
            }
            else
                leftEntity = null;

            if (rightBody != null)
            {
                rightOffset = rightBody.GetLocalPosition(rightBody.Position + rightOffset);
                joints[joints.Length - 1] = new PinJoint();
                joints[joints.Length - 1].Body1 = bodies[bodies.Length - 1];
                joints[joints.Length - 1].Body2 = rightBody;
                joints[joints.Length - 1].Anchor1 = Vector2.Zero;
                joints[joints.Length - 1].Anchor2 = rightOffset;
                joints[joints.Length - 1].TargetDistance = (rightBody.GetWorldPosition(rightOffset) - bodies[bodies.Length - 1].Position).Length();
            }
            else
                rightEntity = null;
        }

        #endregion
    }
}
