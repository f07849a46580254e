// Replacement of the Farseer Physics members this project calls, written for this project:
// geoms, their factory, and the contact types handed to collision handlers.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Enums;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;

namespace FarseerGames.FarseerPhysics.Collisions
{
    public class Vertices : List<Vector2>
    {
    }

    /// <summary>
    /// A point where two geoms overlap. Normal runs from the geom made first to the one made
    /// later; Seperation is negative, the depth of the overlap.
    /// </summary>
    public struct Contact
    {
        public Vector2 Position;
        public Vector2 Normal;
        public float Seperation;
    }

    public class ContactList : List<Contact>
    {
    }

    public struct Feature
    {
    }

    /// <summary>
    /// Accepted for SetBroadPhaseCollider; the simulator always uses its own grid.
    /// </summary>
    public class SweepAndPruneCollider : IBroadPhaseCollider
    {
        public SweepAndPruneCollider(PhysicsSimulator simulator)
        {
        }
    }

    /// <summary>
    /// A convex collision shape fixed to a body. Circle geoms collide as true circles; their
    /// polygon outline is only used for WorldVertices.
    /// </summary>
    public class Geom
    {
        public delegate bool CollisionHandlerDelegate(Geom geom1, Geom geom2, ContactList contactList);

        /// <summary>
        /// Called every step while the geom touches another; returning false cancels the contact.
        /// </summary>
        public CollisionHandlerDelegate CollisionHandler;

        private static int nextId;
        internal readonly int id = nextId++;
        private Body body;
        private readonly Vertices localVertices;
        private readonly Vertices worldVertices = new Vertices();
        internal readonly Vector2[] normals;
        internal readonly float radius;
        internal Vector2 center, min, max;
        private Body cachedBody;
        private Vector2 cachedPosition;
        private float cachedRotation;

        // Simulator bookkeeping: membership, static grid cells, faces shared with a neighbouring
        // static geom, and the last broad phase query that met this geom.
        internal PhysicsSimulator simulator;
        internal bool inGrid;
        internal int cellX0, cellY0, cellX1, cellY1;
        internal Vector2 gridPosition;
        internal float gridRotation;
        internal bool[] innerFaces;
        internal int stamp;

        internal Geom(Body body, Vertices localVertices, float radius)
        {
            this.body = body;
            this.localVertices = localVertices;
            this.radius = radius;
            worldVertices.AddRange(localVertices);
            normals = new Vector2[localVertices.Count];
            innerFaces = new bool[localVertices.Count];
            CollisionCategories = CollisionCategories.All;
            CollidesWith = CollisionCategories.All;
            CollisionEnabled = true;
        }

        public object Tag { get; set; }
        public CollisionCategories CollisionCategories { get; set; }
        public CollisionCategories CollidesWith { get; set; }
        public float FrictionCoefficient { get; set; }
        public float RestitutionCoefficient { get; set; }
        public int CollisionGroup { get; set; }
        public bool CollisionEnabled { get; set; }
        public Body Body { get { return body; } }

        public void SetBody(Body body)
        {
            this.body = body;
        }

        /// <summary>
        /// The outline in world space, following the body's current position and rotation.
        /// </summary>
        public Vertices WorldVertices
        {
            get
            {
                Update();
                return worldVertices;
            }
        }

        /// <summary>
        /// Whether a point in the body's frame lies inside the geom.
        /// </summary>
        public bool Intersect(ref Vector2 localPoint, out Feature feature)
        {
            feature = new Feature();
            return Collide(body.GetWorldPosition(localPoint));
        }

        internal bool Collide(Vector2 point)
        {
            Update();
            if (radius > 0)
                return (point - center).LengthSquared() <= radius * radius;
            for (int i = 0; i < normals.Length; ++i)
            {
                if (Vector2.Dot(normals[i], point - worldVertices[i]) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Recomputes the world outline, face normals and bounds when the body has moved.
        /// </summary>
        internal void Update()
        {
            if (cachedBody == body && cachedPosition == body.position && cachedRotation == body.rotation)
                return;
            cachedBody = body;
            cachedPosition = body.position;
            cachedRotation = body.rotation;

            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            Vector2 sum = Vector2.Zero;
            for (int i = 0; i < localVertices.Count; ++i)
            {
                Vector2 v = body.GetWorldPosition(localVertices[i]);
                worldVertices[i] = v;
                sum += v;
                min = new Vector2(Math.Min(min.X, v.X), Math.Min(min.Y, v.Y));
                max = new Vector2(Math.Max(max.X, v.X), Math.Max(max.Y, v.Y));
            }
            for (int i = 0; i < normals.Length; ++i)
            {
                Vector2 edge = worldVertices[(i + 1) % normals.Length] - worldVertices[i];
                normals[i] = new Vector2(edge.Y, -edge.X) / edge.Length();
            }
            center = sum / localVertices.Count;
            if (radius > 0)
            {
                min = center - new Vector2(radius, radius);
                max = center + new Vector2(radius, radius);
            }
        }

        internal Vector2 Vertex(int i)
        {
            return worldVertices[i % worldVertices.Count];
        }
    }

    public class GeomFactory
    {
        private static GeomFactory instance = new GeomFactory();

        public static GeomFactory Instance { get { return instance; } }

        public Geom CreateCircleGeom(Body body, float radius, int edges)
        {
            return new Geom(body, VerticesFactory.CreateCircle(radius, edges), radius);
        }

        public Geom CreateCircleGeom(PhysicsSimulator simulator, Body body, float radius, int edges)
        {
            Geom geom = CreateCircleGeom(body, radius, edges);
            simulator.Add(geom);
            return geom;
        }

        public Geom CreateRectangleGeom(Body body, float width, float height)
        {
            return new Geom(body, VerticesFactory.CreateRectangle(width, height), 0);
        }

        public Geom CreateRectangleGeom(PhysicsSimulator simulator, Body body, float width, float height)
        {
            return CreateRectangleGeom(simulator, body, width, height, Vector2.Zero, 0);
        }

        /// <summary>
        /// A rectangle turned by rotationOffset and centred at offset in the body's frame.
        /// </summary>
        public Geom CreateRectangleGeom(PhysicsSimulator simulator, Body body, float width, float height,
            Vector2 offset, float rotationOffset)
        {
            Vertices vertices = VerticesFactory.CreateRectangle(width, height);
            for (int i = 0; i < vertices.Count; ++i)
                vertices[i] = offset + Calculator.Rotate(vertices[i], rotationOffset);
            Geom geom = new Geom(body, vertices, 0);
            simulator.Add(geom);
            return geom;
        }
    }

    /// <summary>
    /// Finds where two geoms overlap.
    /// </summary>
    internal static class Narrowphase
    {
        /// <summary>
        /// Adds the contacts between a and b, with normals from a to b.
        /// </summary>
        public static void Collide(Geom a, Geom b, ContactList contacts)
        {
            if (a.radius > 0 && b.radius > 0)
            {
                Vector2 d = b.center - a.center;
                float distance = d.Length();
                if (distance >= a.radius + b.radius || distance == 0)
                    return;
                Add(contacts, a.center + d * (a.radius / distance), d / distance, distance - a.radius - b.radius);
            }
            else if (a.radius > 0)
                PolygonCircle(b, a, contacts, -1);
            else if (b.radius > 0)
                PolygonCircle(a, b, contacts, 1);
            else
                PolygonPolygon(a, b, contacts);
        }

        private static void Add(ContactList contacts, Vector2 position, Vector2 normal, float seperation)
        {
            Contact contact = new Contact();
            contact.Position = position;
            contact.Normal = normal;
            contact.Seperation = seperation;
            contacts.Add(contact);
        }

        /// <summary>
        /// Circle against polygon; sign 1 gives normals from the polygon to the circle.
        /// </summary>
        private static void PolygonCircle(Geom p, Geom c, ContactList contacts, float sign)
        {
            int face = -1;
            float faceSeperation = float.MinValue, closestDistance = float.MaxValue;
            bool inside = true;
            Vector2 closest = Vector2.Zero;
            for (int i = 0; i < p.normals.Length; ++i)
            {
                float s = Vector2.Dot(p.normals[i], c.center - p.Vertex(i));
                inside &= s <= 0;
                if (!p.innerFaces[i] && s > faceSeperation)
                {
                    faceSeperation = s;
                    face = i;
                }
                Vector2 edge = p.Vertex(i + 1) - p.Vertex(i);
                float t = Math.Max(0, Math.Min(1, Vector2.Dot(c.center - p.Vertex(i), edge) / edge.LengthSquared()));
                Vector2 q = p.Vertex(i) + t * edge;
                float distance = (c.center - q).LengthSquared();
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = q;
                }
            }
            if (inside)
            {
                if (face >= 0)
                    Add(contacts, c.center - p.normals[face] * faceSeperation, sign * p.normals[face], faceSeperation - c.radius);
                return;
            }
            closestDistance = (float)Math.Sqrt(closestDistance);
            if (closestDistance < c.radius)
                Add(contacts, closest, sign * (c.center - closest) / closestDistance, closestDistance - c.radius);
        }

        /// <summary>
        /// Separating axis test: the face of least penetration is the reference face, and the
        /// most opposed face of the other polygon is clipped against it (at most two points).
        /// </summary>
        private static void PolygonPolygon(Geom a, Geom b, ContactList contacts)
        {
            int faceA, faceB;
            float anyA, anyB;
            float seperationA = MaxSeperation(a, b, out faceA, out anyA);
            float seperationB = MaxSeperation(b, a, out faceB, out anyB);
            if (anyA > 0 || anyB > 0)
                return;

            Geom reference = a, incident = b;
            int face = faceA;
            float sign = 1;
            if (faceB >= 0 && (faceA < 0 || seperationB > seperationA + 0.01f))
            {
                reference = b;
                incident = a;
                face = faceB;
                sign = -1;
            }
            // When every face that may push is far deeper than the shallowest overlap, the geom is
            // entering through an inner face, and the neighbouring geom gives the contact.
            if (face < 0 || Math.Max(seperationA, seperationB) < Math.Max(anyA, anyB) - 8)
                return;

            Vector2 normal = reference.normals[face];
            Vector2 v1 = reference.Vertex(face), v2 = reference.Vertex(face + 1);
            int incidentFace = 0;
            for (int i = 1; i < incident.normals.Length; ++i)
            {
                if (Vector2.Dot(incident.normals[i], normal) < Vector2.Dot(incident.normals[incidentFace], normal))
                    incidentFace = i;
            }
            Vector2 p1 = incident.Vertex(incidentFace), p2 = incident.Vertex(incidentFace + 1);
            Vector2 tangent = (v2 - v1) / (v2 - v1).Length();
            if (!Clip(ref p1, ref p2, tangent, Vector2.Dot(tangent, v1)) ||
                !Clip(ref p1, ref p2, -tangent, -Vector2.Dot(tangent, v2)))
                return;
            foreach (Vector2 p in new Vector2[] { p1, p2 })
            {
                float s = Vector2.Dot(normal, p - v1);
                if (s <= 0)
                    Add(contacts, p, sign * normal, s);
            }
        }

        /// <summary>
        /// The largest separation of b from one of a's faces, and (in any) from all of them. Only
        /// faces that push neither geom out through an inner face count for the first.
        /// </summary>
        private static float MaxSeperation(Geom a, Geom b, out int face, out float any)
        {
            face = -1;
            any = float.MinValue;
            float best = float.MinValue;
            for (int i = 0; i < a.normals.Length; ++i)
            {
                float s = float.MaxValue;
                foreach (Vector2 v in b.WorldVertices)
                    s = Math.Min(s, Vector2.Dot(a.normals[i], v - a.Vertex(i)));
                any = Math.Max(any, s);
                if (!a.innerFaces[i] && !HasInnerFace(b, -a.normals[i]) && s > best)
                {
                    best = s;
                    face = i;
                }
            }
            return best;
        }

        private static bool HasInnerFace(Geom g, Vector2 normal)
        {
            for (int i = 0; i < g.normals.Length; ++i)
            {
                if (g.innerFaces[i] && Vector2.Dot(g.normals[i], normal) > 0.999f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Cuts the segment p1-p2 to the part where Dot(direction, p) is at least offset.
        /// </summary>
        private static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 direction, float offset)
        {
            float d1 = Vector2.Dot(direction, p1) - offset, d2 = Vector2.Dot(direction, p2) - offset;
            if (d1 < 0 && d2 < 0)
                return false;
            if (d1 < 0)
                p1 += (p2 - p1) * (d1 / (d1 - d2));
            else if (d2 < 0)
                p2 += (p1 - p2) * (d2 / (d2 - d1));
            return true;
        }
    }
}
