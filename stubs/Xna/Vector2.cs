// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Vector2 (placeholder; filled in by the XNA stub work).
namespace Microsoft.Xna.Framework
{
    [System.Serializable]
    public struct Vector2 { public float X, Y; }
}
