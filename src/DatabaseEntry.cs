/*
 * Base for records loaded by XML serialization: the ID travels as a string attribute through a
 * surrogate property, and PostLoad attaches the owning Database and then runs the OnPostLoad hook.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;

namespace Derelicts
{
    public abstract class DatabaseEntry
    {
        [XmlIgnore]
        public ID DatabaseID { get; set; }
        /// <summary>
        /// Writes ID.NoID's string when ID.IsNullOrNoID(DatabaseID) holds, otherwise DatabaseID's
        /// string; reading goes through ID.CreateID.
        /// </summary>
        [XmlAttribute("ID")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string _DatabaseIDSurrogate
        {
            get
            {
                return ID.IsNullOrNoID(DatabaseID) ? ID.NoID.ToString() : DatabaseID.ToString();
            }
            set
            {
                DatabaseID = ID.CreateID(value);
            }
        }
        [XmlIgnore]
        public Database Database { get; private set; }
        
        protected DatabaseEntry()
        {
        }

        public void PostLoad(Database db)
        {
            Database = db;
            OnPostLoad();
        }

        protected virtual void OnPostLoad()
        {
        }
    }

    class DatabaseTable : Dictionary<ID, DatabaseEntry>
    {
    }
}
