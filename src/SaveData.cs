/*
 * Header of a save file: display fields and a format version, with the game data kept as an opaque
 * byte array. This lets the header be read and its version checked before the payload is decoded.
 */
using System;
using Polenter.Serialization;

namespace Derelicts {

public class SaveData
{
    // File name of the saved file that is serialized to. This is never serialized.
    [ExcludeFromSerialization]
    public string Filename { get; set; }

    // Version of the data format in this serialized data file.
    public int Version { get; set; }

    // The title of the saved game displayed in the UI.
    public string Title { get; set; }

    // The time this game was saved.
    public DateTime Timestamp { get; set; }

    // The last play time of this savegame. Displayed in the UI.
    public string Details { get; set; }

    // The actual save game data that is serialized for this version of the data format. Split so that the header can be deserialized first and tested for version compatibility before the container itself is deserialized.
    public byte[] Container { get; set; }
}

}
