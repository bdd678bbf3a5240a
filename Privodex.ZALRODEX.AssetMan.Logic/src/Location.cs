using System;
using System.Globalization;
using System.Reflection;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>A location where an asset can be used.</summary>
    /// <hibernate-mapping xmlns="urn:nhibernate-mapping-2.2"><class>
    ///  <cache usage="read-write" />
    ///  <id name="Id"><generator class="native" /></id>
    ///  <property name="Name" unique="true" length="20" />
    ///  <property name="Description" length="100" />
    ///  <query name="FindLocationByName">
    ///   <![CDATA[FROM Location AS loc WHERE lowercase(loc.Name) = lowercase(:name)]]>
    ///  </query>
    /// </class></hibernate-mapping>
    public class Location
    {
        private string name;
        private string description;
        private int id;

        /// <summary>Create a new Location instance.</summary>
        public Location()
        {
            // do nothing
        }

        /// <summary>Create a new Location instance.</summary>
        /// <param name="name">Location name, such as "Library"</param>
        public Location(string name)
        {
            // Unlike the other classes, this constructor does not chain to the parameterless one,
            // which does nothing anyway.
            this.Name = name;
        }

        /// <summary>Unique alias for the location.</summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>Longer description of the location, if available.</summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>A unique identifier for the location.</summary>
        public Int32 Id
        {
            // Stays 0 until the entity is saved; equality and hashing depend on that.
            get { return id; }
            private set { id = value; }
        }

        #region Auto-generated class members

        /// <summary>Determine equality based solely on identifying properties.</summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns><c>true</c> if equal, <c>false</c> if not.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as Location;
            if (that == null) return false;
            // Unsaved locations are equal only to themselves; saved ones compare by Id alone.
            if (Id == 0 && that.Id == 0) return this == that;
            return Id == that.Id;
        }

        /// <summary>Generates the hash code based on the identifier.</summary>
        /// <returns>the hash code based on the identifier</returns>
        public override int GetHashCode()
        {
            // The hash changes once an Id is assigned, so an unsaved Location in a hash set must
            // be re-added after saving.
            if (Id == 0) return base.GetHashCode();
            var hashString = MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + Id.ToString(NumberFormatInfo.InvariantInfo);
            return hashString.GetHashCode();
        }

        /// <summary>Provide a convenient string representation of this object.</summary>
        /// <returns>An appropriate string representation of the object.</returns>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
