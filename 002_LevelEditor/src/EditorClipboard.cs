using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Telveza.Gameplay;

namespace LevelEditor
{
    /// <summary>
    /// Turns a list of entities into bytes and back, through EditorClipboardData. Every Read gives
    /// new entity instances, which are not yet on any layer.
    /// </summary>
    class EditorClipboard
    {
        public static byte[] Store(List<Entity> entities)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, new EditorClipboardData(entities));
            return stream.ToArray();
        }

        public static List<Entity> Read(byte[] data)
        {
            EditorClipboardData clipboardData = (EditorClipboardData)new BinaryFormatter().Deserialize(new MemoryStream(data));
            return clipboardData.Entities;
        }
    }
}
