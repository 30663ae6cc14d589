/*
 * Keeps serialized maps in memory by name and reads and writes save files through a save backend.
 * CreateSaveData packs characters, dialogue data, the game state and the stored map bytes into a
 * SaveContainerV1, serializes it with SharpSerializer and gzip-compresses it into
 * SaveData.Container. SaveDataToFile then adds a title and location line and hands the data to the
 * backend. LoadFromFile reads a file back and dispatches on Version; ReadV1Container reverses the
 * packing, replacing GameManager.State, rebuilding characters and restoring the map dictionary.
 * SaveMap and LoadMap fill and read that dictionary, which goes out with the next save; ResetMaps
 * empties it.
 */
using UnityEngine;
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Polenter.Serialization;
using PixelCrushers.DialogueSystem;

namespace Derelicts {
public class SaveManager {

    public SaveManager()
    {
        // Starts empty; ResetMaps and a successful ReadV1Container later replace the whole
        // dictionary.
        _mapSaves = new Dictionary<string, byte[]>();
        _backend = new LocalSaveBackend();
        Debug.Log("Using local save files");
    }

    // Save file name
    public static readonly string SAVEDATA_FILENAME = "SavedGame_{0:D2}.sav";

    // PlayerPrefs setting name to remember last save load location
    public static readonly string LAST_SAVE_PREF_NAME = "LastSaveFile";

    // Save data version
    public const int SAVEDATA_VERSION = 1;

    public string LastUsedSaveFile
    {
        // Gives null when no save has been recorded yet.
        get { return PlayerPrefs.GetString(LAST_SAVE_PREF_NAME, null); }
        set { PlayerPrefs.SetString(LAST_SAVE_PREF_NAME, value); }
    }

    public void ResetMaps()
    {
        _mapSaves = new Dictionary<string, byte[]>();
    }

    public string[] GetAllSaveFileNames()
    {
        return _backend.GetAllSaveFileNames();
    }

    /// <summary>
    /// Get the next available save file name.
    /// </summary>
    public string GetNextAvailableFileName()
    {
        var files = GetAllSaveFileNames();
        // The backend may return full paths, so only bare file names are compared.
        files = files.Select(Path.GetFileName).ToArray();
        var index = 0;
        while (true)
        {
            // For example, if SavedGame_0.sav and SavedGame_1.sav exist, this returns
            // SavedGame_2.sav; the loop ends because the file list is finite.
            var filename = string.Format("SavedGame_{0}.sav", index);
            if (Array.IndexOf(files, filename) == -1)
                return filename;
            index++;
        }
    }

    public bool IsNewSlotAvailable()
    {
        return _backend.IsNewSaveSlotAvailable();
    }

    /// <summary>
    /// Check if save file is good.
    /// </summary>
    public bool IsSaveFileValid(string filename)
    {
        // A file counts as valid only if its version is known and its container fully decompresses
        // and deserializes.
        var data = _backend.ReadSaveData(filename);
        if (data == null) return false;

        switch (data.Version)
        {
            case 1:
                using (var cstr = new MemoryStream(data.Container))
                using (var gz = new GZipStream(cstr, CompressionMode.Decompress))
                {
                    SaveContainerV1 container = null;
                    try {
                        var arch = new Polenter.Serialization.SharpSerializer();
                        container = (SaveContainerV1)arch.Deserialize(gz);
                    } catch {
                        // The exception is swallowed here, so a broken container falls through to
                        // return false.
                        Debug.LogError("Invalid V1 save container: " +  filename);
                    }
                    if (container != null) return true;
                }
                return false;
            
            default:
                Debug.LogError("Invalid save data version " + data.Version);
                return false;
        }
    }

    /// <summary>
    /// Returns a list of all save file data, newest first.
    /// </summary>
    public SaveData[] GetAllSaveFiles()
    {
        var files = GetAllSaveFileNames();

        var data = new List<SaveData>();
        foreach (var file in files) {
            // Files the backend cannot read come back as null and are left out of the list.
            var xml = _backend.ReadSaveData(file);
            if (xml != null) {
                xml.Filename = file;
                if (string.IsNullOrEmpty(xml.Title))
                    xml.Title = Path.GetFileName(xml.Filename);
                data.Add(xml);
            }
        }
        // Newest first, by the Timestamp set in CreateSaveData.
        return data.OrderByDescending(save => save.Timestamp).ToArray();
    }

    public void SaveToFile(string filename)
    {
        var save = CreateSaveData();
        SaveDataToFile(save, filename);
    }

    public void SaveDataToFile(SaveData data, string filename)
    {
        // The highest character level, or 0 if there are no characters.
        var level = 0;
        foreach (var character in GameManager.State.Characters)
        {
            if (character.Level > level)
                level = character.Level;
        }

        // Generate a save file name for this save
        string location;
        if (GameManager.State.ArenaMode)
        {
            // For example, a party whose top level is 3 gives "Level 3 - Arena".
            location = string.Format("Level {0} - Arena", level);
        }
        else {
            var mapName = GameManager.State.MapName;
            if (string.IsNullOrEmpty(mapName))
            {
                // An empty map name gets this fixed place name.
                mapName = "Deep Sky Station";
            }
            else
            {
                // See if this is in our savedships listing
                var shipInfo = GameManager.State.Starmap.Find(s => s.MapName == mapName);
                // A starmap entry supplies its ship name; otherwise the current ship's name is
                // used.
                if (shipInfo != null)
                {
                    mapName = shipInfo.ShipName;
                }
                else
                {
                    mapName = GameManager.Instance.CurrentShip.ShipName;
                }
            }
            location = string.Format("Level {0} - {1}", level, mapName);
        }

        data.Title = GameManager.Instance.CrewName;
        // Falls back to the bare file name when there is no crew name.
        if (string.IsNullOrEmpty(data.Title))
            data.Title = Path.GetFileName(filename);
        data.Details = location;

        _backend.WriteSaveData(filename, data);

        // Only the file name is stored, not its directory.
        LastUsedSaveFile = Path.GetFileName(filename);

        Debug.Log("Saved " + filename);
    }

    public SaveData LoadFromFile(string filename)
    {
        var xml = _backend.ReadSaveData(filename);
        if (xml != null)
        {
            xml.Filename = filename;
            // The crew name is set before the version check, so it changes even when loading then
            // fails.
            GameManager.Instance.CrewName = xml.Title;

            switch (xml.Version)
            {
                case 1:
                    // Returns null if the container cannot be read.
                    return ReadV1Container(xml) ? xml : null;
                
                default:
                    Debug.LogError("Invalid save data version " + xml.Version);
                    return null;
            }
        } 
        Debug.LogError("Invalid save data: " + filename);
        return null;
    }

    public void DeleteSaveFile(string filename)
    {
        _backend.DeleteSaveFile(filename);
    }

    /// <summary>
    /// Load from a V1 container.
    /// </summary>
    bool ReadV1Container(SaveData data)
    {
        var serializer = new Polenter.Serialization.SharpSerializer();

        var success = false;
        using (var cstr = new MemoryStream(data.Container))
        using (var gz = new GZipStream(cstr, CompressionMode.Decompress))
        {
            SaveContainerV1 result = null;
            try
            {
                result = (SaveContainerV1)serializer.Deserialize(gz);
            } catch (Exception ex) {
                Debug.LogError("Error reading V1 container: " + ex);
                // Returning here leaves the current game state untouched, since nothing has been
                // replaced yet.
                return false;
            }
            if (result != null)
            {
                // The state is swapped in first, because the inventory and character list below
                // are read from it.
                GameManager.State = result.State;
                // Manually initialize inventory items (expensive to serialize because it contains asset references)
                var inventory = GameManager.State.Inventory;
                for (var i = 0; i < inventory.Length; i++)
                {
                    if (inventory.GetItem(i) != null)
                        inventory.GetItem(i).UpdateIcon();
                }

                // Characters come from the SavedCharacter entries, and each one's inventory and
                // max shields and health are set up again after deserialization.
                GameManager.State.Characters.Clear();
                foreach (var serializedChar in result.Characters)
                {
                    var character = serializedChar.GetCharacter();
                    // Initialize stuff that can't be serialized
                    character.Inventory.Initialize();
                    character.UpdateMaxShieldsAndHealth();
                    GameManager.State.Characters.Add(character);
                }

                // Maps stored in the save replace any maps saved in memory during this session.
                _mapSaves = result.Maps;

                PersistentDataManager.ApplySaveData(result.DialogueSystem);

                Debug.Log("Loaded " + data.Filename);
                success = true;
            }
        }
        return success;
    }

    public SaveData CreateSaveData() 
    {
        var result = new SaveData();
        result.Version = SAVEDATA_VERSION;
        // Local time, used only to order saves in GetAllSaveFiles.
        result.Timestamp = System.DateTime.Now;
        // Container: V1
        var containerV1 = new SaveContainerV1();
        // The container holds the same dictionary instance, so it carries every map stored by
        // SaveMap so far.
        containerV1.Maps = _mapSaves;
        // Characters
        containerV1.Characters = new List<SavedCharacter>();
        foreach (var character in GameManager.State.Characters)
        {
            containerV1.Characters.Add(new SavedCharacter(character));
        }
        // Dialogue System
        PersistentDataManager.includeAllItemData = true;
        containerV1.DialogueSystem = PersistentDataManager.GetSaveData();

        containerV1.State = GameManager.State;

        using (var ms = new MemoryStream())
        {
            // Compress data container
            using (var cstr = new GZipStream(ms, CompressionMode.Compress))
            {
                var arch = new Polenter.Serialization.SharpSerializer();
                arch.Serialize(containerV1, cstr);
            }
            // The GZipStream is disposed before this line, which flushes the compressed bytes into
            // ms; ToArray still works on a closed MemoryStream.
            result.Container = ms.ToArray();
        }

        return result;
    }

    public void SaveMap(string mapName, Map map)
    {
        var arch = new Polenter.Serialization.SharpSerializer();
        using (var ms = new MemoryStream()) {
            // Maps are stored without compression, and saving under an existing name overwrites
            // it.
            arch.Serialize(map, ms);
            _mapSaves[mapName] = ms.ToArray();
        }
    }

    public bool IsMapSaved(string mapName)
    {
        return _mapSaves.ContainsKey(mapName);
    }

    public Map LoadMap(string mapName) {
        // Returns null for a name that was never saved, so callers must handle that case.
        if (!_mapSaves.ContainsKey(mapName))
            return null;

        var arch = new Polenter.Serialization.SharpSerializer();

        Map result;
        using (var ms = new MemoryStream(_mapSaves[mapName])) {
            result = (Map)arch.Deserialize(ms);
        }

        return result;
    }

    Dictionary<string, byte[]> _mapSaves;

    ISaveBackend _backend;
}
}
