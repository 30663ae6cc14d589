/*
 * A reference to a database entry by its ID, kept in XML as an ID attribute through the same kind
 * of string surrogate DatabaseEntry uses, and resolved against Database.Instance each time Entry is
 * read, so it follows a reload. A reference whose ID is NoID counts as no reference: it compares
 * equal to null with == and has no Entry. Equals compares the IDs of two references.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Derelicts
{
    public class DatabaseEntryRef<T> : IEquatable<DatabaseEntryRef<T>> where T : DatabaseEntry
    {
        private ID _id;

        /// <summary>
        /// For XmlSerializer; the ID comes in through _IDSurrogate.
        /// </summary>
        public DatabaseEntryRef()
        {
            _id = ID.NoID;
        }

        public DatabaseEntryRef(ID id)
        {
            _id = id ?? ID.NoID;
        }

        /// <summary>
        /// Writes NoID's string for an empty reference; reading registers the string through
        /// ID.CreateID, so a reference may be read before the entry it names.
        /// </summary>
        [XmlAttribute("ID")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string _IDSurrogate
        {
            get
            {
                return ID.IsNullOrNoID(_id) ? ID.NoID.ToString() : _id.ToString();
            }
            set
            {
                _id = ID.CreateID(value);
            }
        }

        /// <summary>
        /// The entry of type T with this ID in Database.Instance, or null when there is none.
        /// </summary>
        [XmlIgnore]
        public T Entry
        {
            get
            {
                if (ID.IsNullOrNoID(_id))
                {
                    return null;
                }
                return Database.Instance.GetEntry<T>(_id);
            }
        }

        public bool Equals(DatabaseEntryRef<T> other)
        {
            return !ReferenceEquals(other, null) && _id == other._id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DatabaseEntryRef<T>);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        private static bool IsEmpty(DatabaseEntryRef<T> reference)
        {
            return ReferenceEquals(reference, null) || ID.IsNullOrNoID(reference._id);
        }

        public static bool operator ==(DatabaseEntryRef<T> a, DatabaseEntryRef<T> b)
        {
            bool aEmpty = IsEmpty(a);
            bool bEmpty = IsEmpty(b);
            if (aEmpty || bEmpty)
            {
                return aEmpty && bEmpty;
            }
            return a._id == b._id;
        }

        public static bool operator !=(DatabaseEntryRef<T> a, DatabaseEntryRef<T> b)
        {
            return !(a == b);
        }

        public static implicit operator T(DatabaseEntryRef<T> reference)
        {
            return ReferenceEquals(reference, null) ? null : reference.Entry;
        }

        public static explicit operator ID(DatabaseEntryRef<T> reference)
        {
            return ReferenceEquals(reference, null) ? ID.NoID : reference._id;
        }
    }
}
