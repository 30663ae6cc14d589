/*
 * Writes the game's database tables from Database.Instance to XML files under the project's Assets
 * folder, and hands out random hex IDs that are not yet in use. Table savers go through the
 * generic SaveAssetsToXML, which writes one array per file under a "Database" root. Cards and
 * inventory items instead get one file each, named by DatabaseID and wrapped in a class so the
 * file root stays "Database". Load empties the database before rereading it. CreateUniqueID calls
 * Load first when no Database instance exists.
 */
using System;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using System.Linq;

namespace Derelicts
{
    public static class DatabaseManager
    {
        #region Database XML Paths
        /// <summary>
        /// Every XML path here is relative: the save methods join it onto Application.dataPath,
        /// while the asset-path helpers prefix it with "Assets/".
        /// </summary>
        public const string DatabaseXMLPath = "XMLDatabase";
        public const string SceneAssetXMLPath = DatabaseManager.DatabaseXMLPath + "/Backgrounds";
        public const string SceneAssetXMLFilename = "SceneAssets.xml";
        public const string AudioAssetXMLPath = DatabaseManager.DatabaseXMLPath + "/Audio";
        public const string AudioAssetXMLFilename = "AudioAssets.xml";
        public const string ComicPanelEffectXMLPath = DatabaseManager.DatabaseXMLPath + "/ComicPanelEffects";
        public const string ComicPanelEffectXMLFilename = "ComicPanelEffects.xml";
        #endregion

        #region Equipment
        public const string EquipmentXMLPath = DatabaseManager.DatabaseXMLPath + "/Equipment";
        public const string ModTemplateXMLFilename = "ModTemplates.xml";
        #endregion

        #region Cards
        public const string CardXMLPath = DatabaseManager.DatabaseXMLPath + "/Cards";
        public const string CardScriptAssetPath = "Assets/CardScripts";
        public const string CardScriptPath = "CardScripts";
        #endregion

        #region Characters
        public const string CharacterXMLPath = DatabaseManager.DatabaseXMLPath + "/Characters";
        public const string CharacterAbilityXMLFilename = "CharacterAbilities.xml";
        #endregion

        #region Ship
        public const string ShipXMLPath = DatabaseManager.DatabaseXMLPath + "/Ships";
        public const string ShipPiecesXMLFilename = "Pieces.xml";
        #endregion

        #region Inventory
        public const string InventoryItemXMLPath = DatabaseManager.DatabaseXMLPath + "/Items";
        #endregion

        #region Character Portraits
        public const string PortraitPath = "Resources/CharacterPortraits";
        /// <summary>
        /// Unlike PortraitPath, this drops the leading "Resources/" folder, the form Unity's
        /// Resources.Load takes.
        /// </summary>
        public const string PortraitResourcePath = "CharacterPortraits";
        /// <summary>
        /// Same folder as CharacterXMLPath, so CharacterPortraits.xml and CharacterAbilities.xml
        /// sit side by side.
        /// </summary>
        public const string PortraitXMLPath = DatabaseManager.DatabaseXMLPath + "/Characters";
        public const string PortraitXMLFilename = "CharacterPortraits.xml";
        /// <summary>
        /// Resolves to "CharacterPortraits/PlayerPortraits".
        /// </summary>
        public const string PlayerPortraitResourcePath = DatabaseManager.PortraitResourcePath + "/PlayerPortraits";
        #endregion


        #region Initialization
        public static void Load()
        {
            // Clearing first makes the reload replace, rather than add to, whatever the database
            // already held.
            Database.Instance.Clear();

            // The ID registry is wiped only outside play mode, so a reload during play keeps the
            // IDs already registered.
            if (!Application.isPlaying)
            {
                ID.ClearIDs();
            }

            Database.Instance.ReadFromAssetBundle();
        }
        #endregion

        #region Save Methods
        /// <summary>
        /// Writes a T[] to Application.dataPath/path/filename, overwriting any existing file; the
        /// folder must already exist. When assets is null, every entry of type T in the database is
        /// written; an empty array still writes an empty Database root.
        /// </summary>
        public static void SaveAssetsToXML<T>(string path, string filename, T[] assets = null) where T : DatabaseEntry
        {
            System.Type type = typeof(T);

            string xmlPath = System.IO.Path.Combine(Application.dataPath, path);
            xmlPath = System.IO.Path.Combine(xmlPath, filename);
            // MakeArrayType gives T[], and the XmlRootAttribute renames the array's root element
            // to "Database" instead of the serializer's default name for an array of T.
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(type.MakeArrayType(), new XmlRootAttribute("Database"));
            StreamWriter writer = new StreamWriter(xmlPath);
            // The writer's line breaks become "\n" rather than the platform default, so the file
            // is laid out the same whatever system saves it.
            writer.NewLine = "\n";

            if (assets != null)
            {
                // serialize only the given assets
                serializer.Serialize(writer, assets);
            }
            else
            {
                // serialize all of them
                T[] entries = Database.Instance.GetEntries<T>(); // getting all of the entries
                serializer.Serialize(writer, entries);
            }

            writer.Close();
        }

        /// <summary>
        /// With no XmlRoot given, the serializer takes the root element name from XmlType, so a
        /// single-card file also starts with a Database root, as the table files do, with the card
        /// inside a Card element.
        /// </summary>
        [System.Xml.Serialization.XmlType("Database")]
        public class DatabaseCardWrapper
        {
            /// <summary>
            /// The property name becomes the child element name, so renaming it changes the file
            /// format.
            /// </summary>
            public Card Card { get; set; }

            /// <summary>
            /// XmlSerializer needs a public parameterless constructor to create the wrapper.
            /// </summary>
            public DatabaseCardWrapper() { }
        }
        [System.Xml.Serialization.XmlType("Database")]
        public class DatabaseItemWrapper
        {
            public InventoryItem InventoryItem { get; set; }

            public DatabaseItemWrapper() { }
        }

        // each card is saved as a different file and stored into sub directories based off of their type
        public static void SaveCardToXML(Card card)
        {
            // The result is dataPath/XMLDatabase/Cards/<card.Type>/<DatabaseID>.xml, and that type
            // folder must already exist. Nothing here removes a copy from another type's folder.
            string basePath = System.IO.Path.Combine(Application.dataPath, DatabaseManager.CardXMLPath);
            string cardTypeFolder = System.IO.Path.Combine(basePath, card.Type.ToString());
            DatabaseManager.DatabaseCardWrapper wrapper = new DatabaseCardWrapper() { Card = card };
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(DatabaseCardWrapper));
            // the filename is the DatabaseID so that card names can be changed
            var cardFilename = string.Format("{0}.xml", card.DatabaseID);
            var savePath = System.IO.Path.Combine(cardTypeFolder, cardFilename);

            // gotta replace the backslashes to be foward slashes
            savePath = savePath.Replace("\\", "/");

            // An existing file with the same name is overwritten.
            StreamWriter writer = new StreamWriter(savePath);
            writer.NewLine = "\n";

            serializer.Serialize(writer, wrapper);

            writer.Close();
        }

        public static void SaveInventoryItemToXML(InventoryItem item)
        {
            string basePath = System.IO.Path.Combine(Application.dataPath, DatabaseManager.InventoryItemXMLPath);
            var wrapper = new DatabaseItemWrapper() { InventoryItem = item };
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(DatabaseItemWrapper));
            var itemFilename = string.Format("{0}.xml", item.DatabaseID);
            var savePath = System.IO.Path.Combine(basePath, itemFilename);

            // gotta replace the backslashes to be foward slashes
            savePath = savePath.Replace("\\", "/");

            StreamWriter writer = new StreamWriter(savePath);
            writer.NewLine = "\n";

            serializer.Serialize(writer, wrapper);

            writer.Close();
        }

        /// <summary>
        /// Gives the project-relative form "Assets/XMLDatabase/Cards/&lt;Type&gt;/&lt;id&gt;.xml".
        /// The file name here comes from CardID, while SaveCardToXML names files by DatabaseID.
        /// </summary>
        public static string GetCardXMLAssetPath(Card card)
        {
            string xmlPath = "Assets/" + DatabaseManager.CardXMLPath;
            string subPath = System.IO.Path.Combine(xmlPath, card.Type.ToString());
            string filename = string.Format("{0}.xml", card.CardID);
            string completePath = System.IO.Path.Combine(subPath, filename);

            // Path.Combine may insert backslashes, and these are turned into the forward slashes
            // Unity asset paths use.
            return completePath.Replace("\\", "/");
        }

        /// <summary>
        /// Same location as SaveInventoryItemToXML, but given relative to the project root as
        /// "Assets/XMLDatabase/Items/&lt;DatabaseID&gt;.xml" rather than as an absolute path.
        /// </summary>
        public static string GetInventoryItemXMLAssetPath(InventoryItem item)
        {
            string xmlPath = "Assets/" + DatabaseManager.InventoryItemXMLPath;
            string filename = string.Format("{0}.xml", item.DatabaseID);
            string completePath = System.IO.Path.Combine(xmlPath, filename);

            return completePath.Replace("\\", "/");
        }

        /// <summary>
        /// Each table saver below writes every database entry of one type into a single file named
        /// by the constants above. For example, scene assets go to
        /// XMLDatabase/Backgrounds/SceneAssets.xml.
        /// </summary>
        public static void SaveSceneAssetsToXML()
        {
            DatabaseManager.SaveAssetsToXML<SceneAsset>(DatabaseManager.SceneAssetXMLPath, DatabaseManager.SceneAssetXMLFilename);
        }

        public static void SaveComicPanelEffectsToXML()
        {
            DatabaseManager.SaveAssetsToXML<ComicPanelEffect>(DatabaseManager.ComicPanelEffectXMLPath, DatabaseManager.ComicPanelEffectXMLFilename);
        }

        public static void SaveSoundEffectsToXML()
        {
            DatabaseManager.SaveAssetsToXML<AudioAsset>(DatabaseManager.AudioAssetXMLPath, DatabaseManager.AudioAssetXMLFilename);
        }

        public static void SaveModTemplatesToXML()
        {
            DatabaseManager.SaveAssetsToXML<EquipmentModTemplate>(DatabaseManager.EquipmentXMLPath, DatabaseManager.ModTemplateXMLFilename);
        }

        public static void SaveShipPiecesToXML()
        {
            DatabaseManager.SaveAssetsToXML<ShipPiece>(DatabaseManager.ShipXMLPath, DatabaseManager.ShipPiecesXMLFilename);
        }

        /// <summary>
        /// Saves cards one file per card, grouped by walking the CardType values in declaration
        /// order.
        /// </summary>
        public static void SaveCardsToXML()
        {
            var allCards = Database.Instance.GetEntries<Card>();
            var types = Enum.GetValues(typeof(CardType));
            foreach (CardType type in types)
            {
                // Cards whose Type is None are never written by this method.
                if (type == CardType.None)
                    continue;

                // A type with no cards leaves an empty array and is skipped.
                var cardList = allCards.Where(c => c.Type == type).ToArray();
                if (cardList == null || cardList.Length == 0)
                    continue;

                foreach (var card in cardList)
                {
                    DatabaseManager.SaveCardToXML(card);
                }
            }
        }

        public static void SaveAbilitiesToXML()
        {
            DatabaseManager.SaveAssetsToXML<CharacterAbility>(DatabaseManager.CharacterXMLPath, DatabaseManager.CharacterAbilityXMLFilename);
        }
        public static void SaveCharacterPortraitsToXML()
        {
            DatabaseManager.SaveAssetsToXML<CharacterPortrait>(DatabaseManager.PortraitXMLPath, DatabaseManager.PortraitXMLFilename);
        }
        #endregion

        #region ID System
        /// <summary>
        /// Returns an ID of the form "&lt;prefix&gt;_&lt;six uppercase hex digits&gt;". For
        /// example, prefix "CARD" with a drawn number of 48879 gives "CARD_00BEEF".
        /// </summary>
        public static ID CreateUniqueID(string prefix)
        {
            // Loading here ensures a database is in place before numbers are drawn.
            if (!Database.HasInstance())
            {
                DatabaseManager.Load();
            }

            // 16777215 is 0xFFFFFF, the largest value with six hex digits, so X6 never needs more
            // than six.
            const int MAX_3BYTE = 16777215;
            bool isValid;
            int number;
            string fullID;
            do
            {
                isValid = false;
                // The int overload of Random.Range excludes its maximum, so numbers run from 1 to
                // 16777214, and 000000 and FFFFFF never occur.
                number = UnityEngine.Random.Range(1, MAX_3BYTE);
                fullID = string.Format("{0}_{1:X6}", prefix, number); // X6 = 6 Hex digit
                // A candidate is accepted only when ID.GetID finds nothing registered for it. The
                // loop has no retry limit and ends only when an unused number is drawn.
                if (ID.GetID(fullID) == ID.NoID)
                    isValid = true;
            } while (!isValid);


            return ID.CreateID(fullID);
        }
        #endregion
    }
}
