using System;

using Microsoft.Xna.Framework.Content;

using Telveza.Utilities;

namespace Telveza.Gameplay
{
    /// <summary>
    /// Entity group atribute descriptor for designating an entity class as a member of a certain category.
    /// </summary>
    public class EntityGroup : Attribute
    {
        
        /// <summary>
        /// Name of the editor group, given once when the attribute is applied to an entity class.
        /// </summary>
        private String groupName;
        
        /// <summary>
        /// Specify the group names that the entity is a part of.
        /// </summary>
        /// <param name="groupName">name of the group the entity is a part of</param>
        public EntityGroup(String groupName)
        {
            this.groupName = groupName;
        }

        /// <summary>
        /// get the group name ('editor group') that this entity is tagged with
        /// </summary>
        public String GroupName
        {
            get { return groupName; }
        }
    }    
}
