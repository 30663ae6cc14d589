/*
 * Stores each SaveData as a SharpSerializer file in Unity's persistent data folder, resolving file
 * names against that folder for reading, writing and deleting.
 */
using System.IO;
using UnityEngine;
using Polenter.Serialization;

namespace Derelicts {

public class LocalSaveBackend : ISaveBackend
{
  public string[] GetAllSaveFileNames ()
  {
    // Directory.GetFiles returns full paths, and Path.Combine returns a rooted second argument
    // unchanged, so these names can be passed back to the other methods.
    return Directory.GetFiles(Application.persistentDataPath, "*.sav");
  }

  // Read save data from a serialized file on disk
  public SaveData ReadSaveData (string filename)
  {
    string path = Path.Combine(Application.persistentDataPath, filename);
    if (File.Exists(path) == false)
    {
      // A missing file yields null rather than an exception.
      return null;
    }

    SharpSerializer s = new SharpSerializer();
    return (SaveData)s.Deserialize(path);
  }

  // Write serialized save data to disk
  public void WriteSaveData (string filename, SaveData data)
  {
    string path = Path.Combine(Application.persistentDataPath, filename);

    SharpSerializer s = new SharpSerializer();
    s.Serialize(data, path);
  }

  // Delete a saved game file.
  public void DeleteSaveFile (string filename)
  {
    string path = Path.Combine(Application.persistentDataPath, filename);
    File.Delete(path);
  }

  public bool IsNewSaveSlotAvailable ()
  {
    // This backend never limits the number of slots.
    return true;
  }
}

}
