// Replacement of the Farseer Physics members this project calls, written for this project:
// bodies, the body factory, controllers and joints.
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>
    /// A rigid body. Static bodies have infinite mass and are never moved by the simulator.
    /// </summary>
    public class Body
    {
        internal Vector2 position;
        internal float rotation;
        internal Vector2 linearVelocity;
        internal float angularVelocity;
        internal Vector2 force;
        // Velocities that only correct penetration; added to the motion of one step and dropped.
        internal Vector2 biasVelocity;
        internal float biasAngularVelocity;
        private float mass = 1;
        internal float momentOfInertia = 1;

        public Vector2 Position { get { return position; } set { position = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public Vector2 LinearVelocity { get { return linearVelocity; } set { linearVelocity = value; } }
        public float AngularVelocity { get { return angularVelocity; } set { angularVelocity = value; } }
        public float Mass { get { return mass; } set { mass = value; } }
        public bool IsStatic { get; set; }
        public bool IgnoreGravity { get; set; }

        internal float InverseMass { get { return IsStatic ? 0 : 1 / mass; } }
        internal float InverseMomentOfInertia { get { return IsStatic ? 0 : 1 / momentOfInertia; } }

        /// <summary>
        /// Adds a force that acts until the body's velocity is next integrated.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            this.force += force;
        }

        public Vector2 GetWorldPosition(Vector2 localPosition)
        {
            return position + Calculator.Rotate(localPosition, rotation);
        }

        public Vector2 GetLocalPosition(Vector2 worldPosition)
        {
            return Calculator.Rotate(worldPosition - position, -rotation);
        }

        internal void ApplyImpulse(Vector2 impulse, Vector2 offset)
        {
            linearVelocity += impulse * InverseMass;
            angularVelocity += InverseMomentOfInertia * Calculator.Cross(offset, impulse);
        }

        internal Vector2 VelocityAt(Vector2 offset)
        {
            return linearVelocity + Calculator.Cross(angularVelocity, offset);
        }
    }

    public class BodyFactory
    {
        private static BodyFactory instance = new BodyFactory();

        public static BodyFactory Instance { get { return instance; } }

        public Body CreateBody(float mass, float momentOfInertia)
        {
            Body body = new Body();
            body.Mass = mass;
            body.momentOfInertia = momentOfInertia;
            return body;
        }

        public Body CreateCircleBody(float radius, float mass)
        {
            return CreateBody(mass, mass * radius * radius / 2);
        }

        public Body CreateCircleBody(PhysicsSimulator simulator, float radius, float mass)
        {
            Body body = CreateCircleBody(radius, mass);
            simulator.Add(body);
            return body;
        }

        public Body CreateRectangleBody(float width, float height, float mass)
        {
            return CreateBody(mass, mass * (width * width + height * height) / 12);
        }

        public Body CreateRectangleBody(PhysicsSimulator simulator, float width, float height, float mass)
        {
            Body body = CreateRectangleBody(width, height, mass);
            simulator.Add(body);
            return body;
        }
    }

    /// <summary>
    /// Applies forces to bodies once per simulator step, before velocities are integrated.
    /// </summary>
    public abstract class Controller
    {
        public abstract void Update(float dt);

        public abstract void Validate();
    }

    /// <summary>
    /// Keeps two body-local anchors TargetDistance apart. Softness lets the distance give under
    /// load, and BiasFactor sets how fast a distance error is corrected.
    /// </summary>
    public class PinJoint : Joint
    {
        private Vector2 r1, r2, normal;
        private float bias, effectiveMass, impulse;

        public PinJoint()
        {
            BiasFactor = 0.2f;
        }

        public PinJoint(Body body1, Vector2 anchor1, Body body2, Vector2 anchor2) : this()
        {
            Body1 = body1;
            Body2 = body2;
            Anchor1 = anchor1;
            Anchor2 = anchor2;
            TargetDistance = ((body2.Position + anchor2) - (body1.Position + anchor1)).Length();
        }

        public Body Body1 { get; set; }
        public Body Body2 { get; set; }
        public Vector2 Anchor1 { get; set; }
        public Vector2 Anchor2 { get; set; }
        public float TargetDistance { get; set; }
        public float Softness { get; set; }
        public float BiasFactor { get; set; }

        internal override void PreStep(float inverseDt)
        {
            r1 = Calculator.Rotate(Anchor1, Body1.rotation);
            r2 = Calculator.Rotate(Anchor2, Body2.rotation);
            Vector2 d = (Body2.position + r2) - (Body1.position + r1);
            float distance = d.Length();
            normal = distance > 0 ? d / distance : Vector2.Zero;
            bias = -BiasFactor * inverseDt * (distance - TargetDistance);
            float rn1 = Calculator.Cross(r1, normal), rn2 = Calculator.Cross(r2, normal);
            effectiveMass = 1 / (Body1.InverseMass + Body2.InverseMass + Softness +
                Body1.InverseMomentOfInertia * rn1 * rn1 + Body2.InverseMomentOfInertia * rn2 * rn2);
            Body1.ApplyImpulse(-impulse * normal, r1);
            Body2.ApplyImpulse(impulse * normal, r2);
        }

        internal override void Solve()
        {
            float vn = Vector2.Dot(Body2.VelocityAt(r2) - Body1.VelocityAt(r1), normal);
            float lambda = (bias - vn - Softness * impulse) * effectiveMass;
            impulse += lambda;
            Body1.ApplyImpulse(-lambda * normal, r1);
            Body2.ApplyImpulse(lambda * normal, r2);
        }
    }

    /// <summary>
    /// Pins a point of Body2 to a point of Body1 while letting the bodies turn.
    /// </summary>
    public class RevoluteJoint : Joint
    {
        private Vector2 anchor1, anchor2, r1, r2, bias, impulse;
        private float m11, m12, m22;

        public Body Body1 { get; set; }
        public Body Body2 { get; set; }

        /// <summary>
        /// Joins the bodies at a world point, remembered in each body's own frame.
        /// </summary>
        public void SetInitialAnchor(Vector2 worldAnchor)
        {
            anchor1 = Body1.GetLocalPosition(worldAnchor);
            anchor2 = Body2.GetLocalPosition(worldAnchor);
        }

        internal override void PreStep(float inverseDt)
        {
            r1 = Calculator.Rotate(anchor1, Body1.rotation);
            r2 = Calculator.Rotate(anchor2, Body2.rotation);
            float im = Body1.InverseMass + Body2.InverseMass;
            float i1 = Body1.InverseMomentOfInertia, i2 = Body2.InverseMomentOfInertia;
            float k11 = im + i1 * r1.Y * r1.Y + i2 * r2.Y * r2.Y;
            float k12 = -i1 * r1.X * r1.Y - i2 * r2.X * r2.Y;
            float k22 = im + i1 * r1.X * r1.X + i2 * r2.X * r2.X;
            float det = k11 * k22 - k12 * k12;
            det = det != 0 ? 1 / det : 0;
            m11 = det * k22;
            m12 = -det * k12;
            m22 = det * k11;
            bias = -0.2f * inverseDt * ((Body2.position + r2) - (Body1.position + r1));
            Body1.ApplyImpulse(-impulse, r1);
            Body2.ApplyImpulse(impulse, r2);
        }

        internal override void Solve()
        {
            Vector2 dv = bias - (Body2.VelocityAt(r2) - Body1.VelocityAt(r1));
            Vector2 lambda = new Vector2(m11 * dv.X + m12 * dv.Y, m12 * dv.X + m22 * dv.Y);
            impulse += lambda;
            Body1.ApplyImpulse(-lambda, r1);
            Body2.ApplyImpulse(lambda, r2);
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    /// <summary>
    /// A constraint between bodies, solved together with the contacts each step.
    /// </summary>
    public abstract class Joint
    {
        internal abstract void PreStep(float inverseDt);

        internal abstract void Solve();
    }
}
