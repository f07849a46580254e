namespace FarseerGames.FarseerPhysics { public class PhysicsSimulator { } }
