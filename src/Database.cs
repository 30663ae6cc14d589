/*
 * The game's database: every DatabaseEntry read from the XML tables, kept in one DatabaseTable per
 * entry type and found by type and ID. The tables are the text assets of one asset bundle, each
 * file with a "Database" root as DatabaseManager's save methods write it, its children named after
 * the entry type (<Card ID="...">, <ShipPiece ID="...">, ...). Each child element is built by the
 * factory registered for its name, which registers the entry's ID through the ID surrogate; when
 * every file is read, each entry gets PostLoad. Instance is created on first use and stays empty
 * until ReadFromAssetBundle runs (DatabaseManager.Load clears it and reads it again).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace Derelicts
{
    public class Database
    {
        /// <summary>
        /// The asset bundle, under StreamingAssets/AssetBundles, whose text assets are the tables.
        /// </summary>
        public const string BundleName = "database";

        /// <summary>
        /// The root element of every table file.
        /// </summary>
        private const string RootElementName = "Database";

        private static Database _instance;

        private readonly Dictionary<Type, DatabaseTable> _tables = new Dictionary<Type, DatabaseTable>();
        private readonly Dictionary<string, DatabaseEntryFactoryDelegate> _factories = new Dictionary<string, DatabaseEntryFactoryDelegate>();

        private Database()
        {
            RegisterFactories();
        }

        public static Database Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Database();
                }
                return _instance;
            }
        }

        public static bool HasInstance()
        {
            return _instance != null;
        }

        public void Clear()
        {
            _tables.Clear();
        }

        /// <summary>
        /// Reads every text asset of the database bundle and then runs PostLoad on every entry.
        /// The bundle is unloaded afterwards, so the next read sees the files as they are then.
        /// </summary>
        public void ReadFromAssetBundle()
        {
            AssetBundle bundle = AssetLoader.LoadBundle(BundleName);
            if (bundle == null)
            {
                Debug.LogError("Database: asset bundle not found: " + BundleName);
                return;
            }

            TextAsset[] assets = bundle.LoadAllAssets<TextAsset>();
            foreach (TextAsset asset in assets)
            {
                ReadXML(asset.text, asset.name);
            }

            foreach (DatabaseTable table in _tables.Values)
            {
                foreach (DatabaseEntry entry in table.Values)
                {
                    entry.PostLoad(this);
                }
            }

            AssetLoader.UnloadBundle(BundleName);

            int count = _tables.Values.Sum(t => t.Count);
            Debug.Log(string.Format("Database: read {0} entries from {1} files", count, assets.Length));
        }

        public T[] GetEntries<T>() where T : DatabaseEntry
        {
            DatabaseTable table;
            if (!_tables.TryGetValue(typeof(T), out table))
            {
                return new T[0];
            }
            return table.Values.Cast<T>().ToArray();
        }

        /// <summary>
        /// Returns null when the ID is unknown or names an entry of another type.
        /// </summary>
        public T GetEntry<T>(string id) where T : DatabaseEntry
        {
            return GetEntry<T>(ID.GetID(id));
        }

        internal T GetEntry<T>(ID id) where T : DatabaseEntry
        {
            DatabaseTable table;
            DatabaseEntry entry;
            if (ID.IsNullOrNoID(id) || !_tables.TryGetValue(typeof(T), out table) || !table.TryGetValue(id, out entry))
            {
                return null;
            }
            return entry as T;
        }

        private void ReadXML(string xml, string sourceName)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true }))
            {
                reader.MoveToContent();
                if (reader.NodeType != XmlNodeType.Element || reader.LocalName != RootElementName)
                {
                    Debug.LogWarning(string.Format("Database: {0} has no {1} root, skipped", sourceName, RootElementName));
                    return;
                }
                if (reader.IsEmptyElement)
                {
                    return;
                }

                reader.ReadStartElement();
                while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        reader.Read();
                        continue;
                    }

                    DatabaseEntryFactoryDelegate factory;
                    if (!_factories.TryGetValue(reader.LocalName, out factory))
                    {
                        Debug.LogWarning(string.Format("Database: unknown entry <{0}> in {1}", reader.LocalName, sourceName));
                        reader.Skip();
                        continue;
                    }

                    DatabaseEntry entry = factory(reader);
                    AddEntry(entry, sourceName);
                }
            }
        }

        private void AddEntry(DatabaseEntry entry, string sourceName)
        {
            if (entry == null || ID.IsNullOrNoID(entry.DatabaseID))
            {
                Debug.LogWarning("Database: entry without ID in " + sourceName);
                return;
            }

            DatabaseTable table;
            if (!_tables.TryGetValue(entry.GetType(), out table))
            {
                table = new DatabaseTable();
                _tables.Add(entry.GetType(), table);
            }
            if (table.ContainsKey(entry.DatabaseID))
            {
                Debug.LogWarning(string.Format("Database: {0} {1} read again from {2}; the later one is kept", entry.GetType().Name, entry.DatabaseID, sourceName));
            }
            table[entry.DatabaseID] = entry;
        }

        /// <summary>
        /// One factory per concrete DatabaseEntry type, keyed by the element name XmlSerializer
        /// gives that type (its XmlRoot name, else the type name).
        /// </summary>
        private void RegisterFactories()
        {
            IEnumerable<Type> entryTypes = typeof(DatabaseEntry).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(DatabaseEntry).IsAssignableFrom(t));
            foreach (Type type in entryTypes)
            {
                XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute));
                string elementName = root != null && !string.IsNullOrEmpty(root.ElementName) ? root.ElementName : type.Name;
                _factories[elementName] = CreateFactory(type, elementName);
            }
        }

        private static DatabaseEntryFactoryDelegate CreateFactory(Type type, string elementName)
        {
            XmlSerializer serializer = null;
            return reader =>
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(type, new XmlRootAttribute(elementName));
                }
                return (DatabaseEntry)serializer.Deserialize(reader);
            };
        }
    }
}
