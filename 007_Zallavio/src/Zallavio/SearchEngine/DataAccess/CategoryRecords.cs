/*
 * Defines the three kinds of category record an index keeps: content categories, locations and
 * security groups. Each is built with ID -1 by its public factory. Only code holding a record as
 * IStoredRecord can set its ID, which the record store does when the record is added. Locations
 * and security groups carry a root, an address prefix matched against documents; content
 * categories have none and report a null root through the interface.
 */
using System;

namespace Zallavio.SearchEngine.DataAccess
{
    /// <summary>
    /// What the XML tables store of a category record.
    /// </summary>
    internal interface IStoredRecord
    {
        /// <summary>
        /// The setter is reached only through this interface, so the store can assign a record's ID
        /// but callers of the public classes can't.
        /// </summary>
        int ID { get; set; }
        string Name { get; }
        /// <summary>
        /// Null means the record kind has no root; the store then writes no root attribute.
        /// </summary>
        string Root { get; }
    }

    /// <summary>
    /// A content category. ID 1 is the default category, named "default"; unsaved records have a
    /// negative ID.
    /// </summary>
    [Serializable]
    public class ContentCategoryRecord : IStoredRecord
    {
        private int id;
        private string name;

        internal ContentCategoryRecord(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public static ContentCategoryRecord CreateContentCategoryRecord(string name)
        {
            // -1 marks the record as unsaved until the store gives it the next free ID.
            return new ContentCategoryRecord(-1, name);
        }

        public int ID
        {
            get { return id; }
        }

        int IStoredRecord.ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        string IStoredRecord.Root
        {
            get { return null; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// A location: documents whose address starts with its root belong to it (the longest
    /// matching root wins). ID 1 is the default location, named "default".
    /// </summary>
    [Serializable]
    public class LocationCategoryRecord : IStoredRecord
    {
        private int id;
        private string name;
        private string root;

        internal LocationCategoryRecord(int id, string name, string root)
        {
            this.id = id;
            this.name = name;
            // A null root is kept as empty, which root matching skips, so such a record never wins
            // by root.
            this.root = root ?? "";
        }

        public static LocationCategoryRecord CreateLocationCategoryRecord(string name, string root)
        {
            return new LocationCategoryRecord(-1, name, root);
        }

        public static LocationCategoryRecord CreateDefaultLocationCategoryRecord()
        {
            // Carries ID 1, the ID the record file reserves for its default record.
            return new LocationCategoryRecord(1, XmlDataAccess.DefaultName, "");
        }

        public int ID
        {
            get { return id; }
        }

        int IStoredRecord.ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Root
        {
            get { return root; }
            set { root = value ?? ""; }
        }

        /// <summary>
        /// Equality goes by name alone, so records with the same name but different IDs or roots
        /// are equal; GetHashCode follows the name to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            LocationCategoryRecord other = obj as LocationCategoryRecord;
            return other != null && other.name == name;
        }

        public override int GetHashCode()
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// A security group, assigned to documents by root as locations are. ID 1 is the default
    /// group, named "default".
    /// </summary>
    [Serializable]
    public class SecurityGroupRecord : IStoredRecord, IComparable
    {
        private int id;
        private string name;
        private string root;

        internal SecurityGroupRecord(int id, string name, string root)
        {
            this.id = id;
            this.name = name;
            this.root = root ?? "";
        }

        public static SecurityGroupRecord CreateSecurityGroupRecord(string name, string root)
        {
            return new SecurityGroupRecord(-1, name, root);
        }

        public int ID
        {
            get { return id; }
        }

        int IStoredRecord.ID
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Root
        {
            get { return root; }
            set { root = value ?? ""; }
        }

        /// <summary>
        /// Orders by name with ordinal comparison, so for example "Zeta" sorts before "alpha"; an
        /// argument of another type makes the cast throw.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(name, ((SecurityGroupRecord)obj).name, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
