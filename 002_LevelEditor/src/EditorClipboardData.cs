/*
 * Keeps a copy of entity references for the clipboard and serializes non-brush entities by type
 * name, state and name under indexed keys, while brushes go through BrushIO as one group.
 * Deserializing recreates each entity by type name and then appends the brushes, so brushes always
 * end up after every other entity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telveza.Gameplay;

namespace LevelEditor
{
	[Serializable]
	internal class EditorClipboardData : ISerializable
	{
		private List<Entity> entities;

		public EditorClipboardData(List<Entity> entities)
		{
			// Only the list is copied, so later adds or removes on the caller's list leave the
			// clipboard unchanged.
			this.entities = new List<Entity>(entities);
		}

		public List<Entity> Entities
		{
			get
			{
				return entities;
			}
		}

		#region ISerializable el Foldo

		// special constructor for deserialization
		protected EditorClipboardData(SerializationInfo info, StreamingContext context)
		{
			List<string> nonBrushTypes = (List<string>)info.GetValue("entityTypeList", typeof(List<string>));

			entities = new List<Entity>(nonBrushTypes.Count);

			int index = 0;

			foreach (string typeName in nonBrushTypes)
			{
				Entity entity = (Entity)Telveza.Application.ApplicationMgr.Instance.Instantiate(typeName, new object[0]);

				entities.Add(entity);

				// The index rises between these two keys, so the first entity's state uses
				// "entity0_" and its name "entity1_name", matching how GetObjectData writes them.
				entity.LoadState(info, "entity" + (index++) + "_");
				entity.Name = info.GetString("entity" + (index) + "_name");
			}

			// deserialize the brushes separately
			{
				List<Brush> brushes = new List<Brush>();

				BrushIO.LoadBrushes(info, "brushes", brushes);

				foreach (Brush brush in brushes)
				{
					entities.Add(brush);
				}
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			List<string> nonBrushTypes = new List<string>();
			List<Brush> brushes = new List<Brush>();

			int index = 0;
			foreach (Entity entity in entities)
			{
				if (entity is Brush)
				{
					brushes.Add(entity as Brush);
				}
				else
				{
					// The full type name is the string the deserialization constructor passes to
					// Instantiate.
					nonBrushTypes.Add(entity.GetType().FullName);
					entity.SaveState(info, "entity" + (index++) + "_");
					info.AddValue("entity" + (index) + "_name", entity.Name);
				}
			}

			info.AddValue("entityTypeList", nonBrushTypes);
			BrushIO.SaveBrushes(info, "brushes", brushes);
		}

		#endregion
	}
}
