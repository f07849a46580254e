using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Telveza.Gameplay;

namespace Telveza.Utilities
{
    /// <summary>
    /// Lets a BinaryFormatter reading level data build only what a level is made of: the engine's
    /// and XNA's types, primitives, strings, and lists and arrays of these. Anything else in the
    /// data throws a SerializationException before it is created.
    /// </summary>
    public class LevelBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsLevelType(type))
                throw new SerializationException("Level data holds a type that is not part of a level: " + typeName);
            return type;
        }

        private static bool IsLevelType(Type type)
        {
            if (type.IsArray)
                return IsLevelType(type.GetElementType());
            if (type.IsGenericType)
                return type.GetGenericTypeDefinition() == typeof(List<>) && IsLevelType(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type == typeof(string)
                || type.Assembly == typeof(Level).Assembly || type.Assembly == typeof(Vector2).Assembly;
        }
    }
}
