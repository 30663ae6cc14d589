/*
 * An interned identifier for database entries, in the form "<Prefix>_<hex>" (for example
 * "Card_00BEEF") or a readable name such as "Equipment_None". CreateID registers a string and
 * hands back the one ID object for it; GetID only looks a string up and answers NoID when nothing
 * is registered under it. Two IDs are equal when their strings are, so an ID kept from before
 * ClearIDs still matches the one registered again after a reload.
 */
using System;
using System.Collections.Generic;

namespace Derelicts
{
    public class ID : IEquatable<ID>
    {
        private const string NoIDString = "NO_ID";

        private static readonly ID _noID = new ID(NoIDString);
        private static readonly Dictionary<string, ID> _ids = new Dictionary<string, ID>();

        private readonly string _value;

        private ID(string value)
        {
            _value = value;
        }

        /// <summary>
        /// For the save serializer, which rebuilds an entry's ID object before the entry's ID
        /// string (_DatabaseIDSurrogate) sets the registered one.
        /// </summary>
        private ID()
            : this(NoIDString)
        {
        }

        public static ID NoID
        {
            get { return _noID; }
        }

        /// <summary>
        /// Registers the string and returns its ID; a string already registered gets the same
        /// object back. Null, empty and NoID's own string give NoID.
        /// </summary>
        public static ID CreateID(string value)
        {
            if (string.IsNullOrEmpty(value) || value == NoIDString)
            {
                return _noID;
            }

            ID id;
            if (!_ids.TryGetValue(value, out id))
            {
                id = new ID(value);
                _ids.Add(value, id);
            }
            return id;
        }

        /// <summary>
        /// Returns the registered ID for the string, or NoID when none is registered.
        /// </summary>
        public static ID GetID(string value)
        {
            ID id;
            if (value != null && _ids.TryGetValue(value, out id))
            {
                return id;
            }
            return _noID;
        }

        public static void ClearIDs()
        {
            _ids.Clear();
        }

        public static bool IsNullOrNoID(ID id)
        {
            return ReferenceEquals(id, null) || id._value == NoIDString;
        }

        public bool Equals(ID other)
        {
            return !ReferenceEquals(other, null) && string.Equals(_value, other._value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ID);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public static bool operator ==(ID a, ID b)
        {
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            return a.Equals(b);
        }

        public static bool operator !=(ID a, ID b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
