// Replacement for the content pipeline of XNA 3.1 (Microsoft.Xna.Framework.Content), written for
// this project. Assets are the project's own files under RootDirectory, found by name without
// extension and regardless of letter case: textures are PNGs, other types are read by the
// project's ContentTypeReader<T> subclass. Fonts and effects need no file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public sealed class ContentReader : BinaryReader
    {
        internal ContentReader(Stream input) : base(input) { }
    }

    public abstract class ContentTypeReader<T>
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);
    }

    public class ContentManager
    {
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        /// <summary>
        /// The service provider is ignored here, so null is accepted; XNA's ContentManager
        /// constructor throws ArgumentNullException for a null service provider.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider)
        {
            RootDirectory = "";
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/').ToLowerInvariant();
            object asset;
            if (loadedAssets.TryGetValue(name, out asset))
                return (T)asset;

            if (typeof(T) == typeof(SpriteFont))
                asset = new SpriteFont();
            else if (typeof(T) == typeof(Effect))
                asset = new Effect();
            else if (typeof(T) == typeof(Texture2D))
                asset = Texture.FromFile(null, FindFile(assetName, name));
            else
            {
                using (ContentReader input = new ContentReader(File.OpenRead(FindFile(assetName, name))))
                    asset = FindTypeReader<T>().Read(input, default(T));
            }
            loadedAssets[name] = asset;
            return (T)asset;
        }

        private string FindFile(string assetName, string name)
        {
            string directory = RootDirectory.Replace('\\', '/');
            if (directory == "")
                directory = ".";
            string[] parts = name.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length && Directory.Exists(directory); i++)
            {
                bool last = i == parts.Length - 1;
                string found = null;
                foreach (string entry in last ? Directory.GetFiles(directory) : Directory.GetDirectories(directory))
                {
                    string entryName = last ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
                    if (string.Equals(entryName, parts[i], StringComparison.OrdinalIgnoreCase))
                        found = entry;
                }
                if (found == null)
                    break;
                if (last)
                    return found;
                directory = found;
            }
            throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
        }

        private static ContentTypeReader<T> FindTypeReader<T>()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && !type.IsAbstract && typeof(ContentTypeReader<T>).IsAssignableFrom(type))
                        return (ContentTypeReader<T>)Activator.CreateInstance(type);
                }
            }
            throw new ContentLoadException("No ContentTypeReader for " + typeof(T) + ".");
        }
    }
}
