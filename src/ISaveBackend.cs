/*
 * Abstracts save storage by file name: list names, read, write and delete SaveData, and check for
 * a free new slot.
 */
namespace Derelicts
{
    public interface ISaveBackend
    {
        string[] GetAllSaveFileNames();
        SaveData ReadSaveData(string filename);
        void WriteSaveData(string filename, SaveData data);
        void DeleteSaveFile(string filename);
        bool IsNewSaveSlotAvailable();
    }
}
