// Replacement of the Farseer Physics members this project calls, written for this project:
// the simulator, with a grid broad phase for static geoms and an impulse contact solver.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics
{
    /// <summary>
    /// Steps bodies, geoms, joints and controllers. Adds and removes take effect at the start of
    /// the next Update.
    /// </summary>
    public class PhysicsSimulator
    {
        /// <summary>
        /// Farseer exposes the iteration count, allowed penetration and bias factor as settable
        /// simulator properties; here they are fixed constants.
        /// </summary>
        private const int Iterations = 5;
        private const float CellSize = 64;
        internal const float AllowedPenetration = 0.05f;
        internal const float BiasFactor = 0.8f;

        private Vector2 gravity;
        private List<Body> bodies = new List<Body>();
        private List<Geom> geoms = new List<Geom>();
        private List<Joint> joints = new List<Joint>();
        private List<Controller> controllers = new List<Controller>();
        private List<Action> pending = new List<Action>();

        private Dictionary<long, List<Geom>> grid = new Dictionary<long, List<Geom>>();
        private bool gridChanged;
        private int stamp;
        private List<Geom> moving = new List<Geom>();
        private List<Arbiter> arbiters = new List<Arbiter>();

        public PhysicsSimulator(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        public FrictionType FrictionType { get; set; }

        /// <summary>
        /// Stored only: no pair ever has more than two contacts.
        /// </summary>
        public int MaxContactsToDetect { get; set; }

        /// <summary>
        /// The collider passed in is ignored here, whereas in Farseer this call replaces the
        /// simulator's broad phase with the given collider.
        /// </summary>
        public void SetBroadPhaseCollider(IBroadPhaseCollider broadPhaseCollider)
        {
        }

        public void Add(Body body) { pending.Add(delegate { if (!bodies.Contains(body)) bodies.Add(body); }); }
        public void Remove(Body body) { pending.Add(delegate { bodies.Remove(body); }); }
        public void Add(Joint joint) { pending.Add(delegate { if (!joints.Contains(joint)) joints.Add(joint); }); }
        public void Remove(Joint joint) { pending.Add(delegate { joints.Remove(joint); }); }
        public void Add(Controller controller) { pending.Add(delegate { if (!controllers.Contains(controller)) controllers.Add(controller); }); }
        public void Remove(Controller controller) { pending.Add(delegate { controllers.Remove(controller); }); }

        public void Add(Geom geom)
        {
            pending.Add(delegate
            {
                if (geom.simulator == this)
                    return;
                geom.simulator = this;
                geoms.Add(geom);
            });
        }

        public void Remove(Geom geom)
        {
            pending.Add(delegate
            {
                if (geom == null || geom.simulator != this)
                    return;
                geom.simulator = null;
                geoms.Remove(geom);
                GridRemove(geom);
            });
        }

        /// <summary>
        /// The first geom containing the point, or null.
        /// </summary>
        public Geom Collide(Vector2 point)
        {
            foreach (Geom geom in geoms)
            {
                if (geom.Collide(point))
                    return geom;
            }
            return null;
        }

        /// <summary>
        /// Advances the simulation by dt seconds: contacts and their handlers, controllers,
        /// gravity and forces, then joints and contacts are solved and the bodies moved.
        /// </summary>
        public void Update(float dt)
        {
            if (dt <= 0)
                return;
            List<Action> actions = pending;
            pending = new List<Action>();
            foreach (Action action in actions)
                action();

            FindContacts();

            foreach (Controller controller in controllers)
                controller.Update(dt);
            foreach (Body body in bodies)
            {
                if (!body.IsStatic)
                    body.linearVelocity += ((body.IgnoreGravity ? Vector2.Zero : gravity) + body.force * body.InverseMass) * dt;
                body.force = Vector2.Zero;
            }

            float inverseDt = 1 / dt;
            foreach (Joint joint in joints)
                joint.PreStep(inverseDt);
            foreach (Arbiter arbiter in arbiters)
                arbiter.PreStep(inverseDt);
            for (int i = 0; i < Iterations; ++i)
            {
                foreach (Joint joint in joints)
                    joint.Solve();
                foreach (Arbiter arbiter in arbiters)
                    arbiter.Solve();
            }

            foreach (Body body in bodies)
            {
                if (!body.IsStatic)
                {
                    body.position += (body.linearVelocity + body.biasVelocity) * dt;
                    body.rotation += (body.angularVelocity + body.biasAngularVelocity) * dt;
                }
                body.biasVelocity = Vector2.Zero;
                body.biasAngularVelocity = 0;
            }
        }

        /// <summary>
        /// Pairs every moving geom with the static geoms in its grid cells and with the moving
        /// geoms whose bounds overlap its own, then runs the handlers on each touching pair.
        /// </summary>
        private void FindContacts()
        {
            moving.Clear();
            foreach (Geom geom in geoms)
            {
                geom.Update();
                if (!geom.Body.IsStatic)
                {
                    GridRemove(geom);
                    moving.Add(geom);
                }
                else if (!geom.inGrid || geom.gridPosition != geom.Body.position || geom.gridRotation != geom.Body.rotation)
                {
                    GridRemove(geom);
                    GridInsert(geom);
                }
            }
            if (gridChanged)
                FindInnerFaces();

            arbiters.Clear();
            moving.Sort(delegate(Geom a, Geom b) { return a.min.X.CompareTo(b.min.X); });
            for (int i = 0; i < moving.Count; ++i)
            {
                Geom geom = moving[i];
                for (int j = i + 1; j < moving.Count && moving[j].min.X <= geom.max.X; ++j)
                    Collide(geom, moving[j]);

                ++stamp;
                for (int x = Cell(geom.min.X); x <= Cell(geom.max.X); ++x)
                {
                    for (int y = Cell(geom.min.Y); y <= Cell(geom.max.Y); ++y)
                    {
                        List<Geom> cell;
                        if (!grid.TryGetValue(Key(x, y), out cell))
                            continue;
                        foreach (Geom other in cell)
                        {
                            if (other.stamp != stamp)
                            {
                                other.stamp = stamp;
                                Collide(geom, other);
                            }
                        }
                    }
                }
            }

            foreach (Arbiter arbiter in arbiters)
            {
                Geom a = arbiter.geomA, b = arbiter.geomB;
                if ((a.CollisionHandler != null && !a.CollisionHandler(a, b, arbiter.contacts)) ||
                    (b.CollisionHandler != null && !b.CollisionHandler(b, a, arbiter.contacts)))
                    arbiter.contacts.Clear();
            }
        }

        private void Collide(Geom g1, Geom g2)
        {
            if (g1.max.X < g2.min.X || g2.max.X < g1.min.X || g1.max.Y < g2.min.Y || g2.max.Y < g1.min.Y ||
                g1.Body == g2.Body || (g1.Body.IsStatic && g2.Body.IsStatic) ||
                !g1.CollisionEnabled || !g2.CollisionEnabled ||
                (g1.CollisionGroup != 0 && g1.CollisionGroup == g2.CollisionGroup) ||
                ((g1.CollisionCategories & g2.CollidesWith) == 0 && (g2.CollisionCategories & g1.CollidesWith) == 0))
                return;
            Arbiter arbiter = g1.id < g2.id ? new Arbiter(g1, g2) : new Arbiter(g2, g1);
            Narrowphase.Collide(arbiter.geomA, arbiter.geomB, arbiter.contacts);
            if (arbiter.contacts.Count == 0)
                return;
            arbiter.friction = FrictionType == FrictionType.Minimum ?
                Math.Min(g1.FrictionCoefficient, g2.FrictionCoefficient) :
                (g1.FrictionCoefficient + g2.FrictionCoefficient) / 2;
            arbiters.Add(arbiter);
        }

        private static int Cell(float coordinate)
        {
            return (int)Math.Floor(coordinate / CellSize);
        }

        private static long Key(int x, int y)
        {
            return ((long)x << 32) | (uint)y;
        }

        private void GridInsert(Geom geom)
        {
            geom.cellX0 = Cell(geom.min.X);
            geom.cellY0 = Cell(geom.min.Y);
            geom.cellX1 = Cell(geom.max.X);
            geom.cellY1 = Cell(geom.max.Y);
            for (int x = geom.cellX0; x <= geom.cellX1; ++x)
            {
                for (int y = geom.cellY0; y <= geom.cellY1; ++y)
                {
                    List<Geom> cell;
                    if (!grid.TryGetValue(Key(x, y), out cell))
                        grid[Key(x, y)] = cell = new List<Geom>();
                    cell.Add(geom);
                }
            }
            geom.inGrid = true;
            geom.gridPosition = geom.Body.position;
            geom.gridRotation = geom.Body.rotation;
            gridChanged = true;
        }

        private void GridRemove(Geom geom)
        {
            if (!geom.inGrid)
                return;
            for (int x = geom.cellX0; x <= geom.cellX1; ++x)
            {
                for (int y = geom.cellY0; y <= geom.cellY1; ++y)
                    grid[Key(x, y)].Remove(geom);
            }
            geom.inGrid = false;
            gridChanged = true;
        }

        /// <summary>
        /// Marks the faces of static polygons that lie against a like static polygon, such as the
        /// seams between level tiles. Contacts never push out through those faces, so bodies
        /// slide across seams instead of catching on them.
        /// </summary>
        private void FindInnerFaces()
        {
            gridChanged = false;
            foreach (Geom geom in geoms)
            {
                for (int i = 0; i < geom.innerFaces.Length; ++i)
                {
                    Vector2 v1 = geom.Vertex(i), v2 = geom.Vertex(i + 1);
                    Vector2 along = (v2 - v1) / (v2 - v1).Length(), outward = geom.normals[i] * 0.5f;
                    geom.innerFaces[i] = geom.inGrid && geom.radius == 0 &&
                        StaticCovers(geom, v1 + along + outward) && StaticCovers(geom, v2 - along + outward);
                }
            }
        }

        private bool StaticCovers(Geom like, Vector2 point)
        {
            List<Geom> cell;
            if (!grid.TryGetValue(Key(Cell(point.X), Cell(point.Y)), out cell))
                return false;
            foreach (Geom other in cell)
            {
                if (other != like && other.CollisionCategories == like.CollisionCategories &&
                    other.CollidesWith == like.CollidesWith && other.Collide(point))
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The contacts of one touching pair, resolved with accumulated normal and friction impulses.
    /// Penetration is removed through separate bias velocities, so it adds no bounce.
    /// </summary>
    internal class Arbiter
    {
        public readonly Geom geomA, geomB;
        public readonly ContactList contacts = new ContactList();
        public float friction;
        private Body bodyA, bodyB;
        private Vector2[] rA, rB;
        private float[] normalMass, tangentMass, bias, normalImpulse, tangentImpulse, biasImpulse;

        public Arbiter(Geom geomA, Geom geomB)
        {
            this.geomA = geomA;
            this.geomB = geomB;
        }

        public void PreStep(float inverseDt)
        {
            int n = contacts.Count;
            bodyA = geomA.Body;
            bodyB = geomB.Body;
            rA = new Vector2[n];
            rB = new Vector2[n];
            normalMass = new float[n];
            tangentMass = new float[n];
            bias = new float[n];
            normalImpulse = new float[n];
            tangentImpulse = new float[n];
            biasImpulse = new float[n];
            for (int i = 0; i < n; ++i)
            {
                Contact c = contacts[i];
                rA[i] = c.Position - bodyA.position;
                rB[i] = c.Position - bodyB.position;
                normalMass[i] = 1 / EffectiveMass(c.Normal, i);
                tangentMass[i] = 1 / EffectiveMass(Tangent(c.Normal), i);
                bias[i] = PhysicsSimulator.BiasFactor * inverseDt *
                    Math.Max(0, -c.Seperation - PhysicsSimulator.AllowedPenetration);
            }
        }

        public void Solve()
        {
            for (int i = 0; i < contacts.Count; ++i)
            {
                Vector2 normal = contacts[i].Normal, tangent = Tangent(normal);

                float vn = Vector2.Dot(bodyB.VelocityAt(rB[i]) - bodyA.VelocityAt(rA[i]), normal);
                float old = normalImpulse[i];
                normalImpulse[i] = Math.Max(old - vn * normalMass[i], 0);
                Apply(normal * (normalImpulse[i] - old), i);

                Vector2 vb = bodyB.biasVelocity + Calculator.Cross(bodyB.biasAngularVelocity, rB[i]) -
                    bodyA.biasVelocity - Calculator.Cross(bodyA.biasAngularVelocity, rA[i]);
                old = biasImpulse[i];
                biasImpulse[i] = Math.Max(old + (bias[i] - Vector2.Dot(vb, normal)) * normalMass[i], 0);
                Vector2 p = normal * (biasImpulse[i] - old);
                bodyA.biasVelocity -= p * bodyA.InverseMass;
                bodyA.biasAngularVelocity -= bodyA.InverseMomentOfInertia * Calculator.Cross(rA[i], p);
                bodyB.biasVelocity += p * bodyB.InverseMass;
                bodyB.biasAngularVelocity += bodyB.InverseMomentOfInertia * Calculator.Cross(rB[i], p);

                float vt = Vector2.Dot(bodyB.VelocityAt(rB[i]) - bodyA.VelocityAt(rA[i]), tangent);
                float limit = friction * normalImpulse[i];
                old = tangentImpulse[i];
                tangentImpulse[i] = Math.Max(-limit, Math.Min(limit, old - vt * tangentMass[i]));
                Apply(tangent * (tangentImpulse[i] - old), i);
            }
        }

        private static Vector2 Tangent(Vector2 normal)
        {
            return new Vector2(normal.Y, -normal.X);
        }

        private float EffectiveMass(Vector2 direction, int i)
        {
            float a = Calculator.Cross(rA[i], direction), b = Calculator.Cross(rB[i], direction);
            return bodyA.InverseMass + bodyB.InverseMass +
                bodyA.InverseMomentOfInertia * a * a + bodyB.InverseMomentOfInertia * b * b;
        }

        private void Apply(Vector2 impulse, int i)
        {
            bodyA.ApplyImpulse(-impulse, rA[i]);
            bodyB.ApplyImpulse(impulse, rB[i]);
        }
    }
}
