using System.IO;
using System.Text.Json;
using CYVATRAMultiplatform.Scripts.SaveSystem;
using UnityEngine;

namespace MagicLibrary
{
    /// <summary>
    /// Writes the current slot to a file under Application.persistentDataPath and reads it back.
    /// </summary>
    public static class SaveManager
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        private static MultiSlotSavedData allSavedData = new MultiSlotSavedData();

        public static object GetAllSavedData()
        {
            return allSavedData;
        }

        public static string GetSlotPath(int slot)
        {
            return Path.Combine(Application.persistentDataPath, "slot" + slot + ".json");
        }

        public static void Save<T>() where T : SaveSlotData, new()
        {
            var slot = allSavedData.GetCurrentSlotData<T>();
            slot.OnBeforeSave();
            slot.FillDatas();
            File.WriteAllText(GetSlotPath(allSavedData.currentSlot), JsonSerializer.Serialize(slot, options));
        }

        /// <summary>
        /// Reads the current slot's file into a fresh slot, which becomes the current one.
        /// </summary>
        public static void Load<T>() where T : SaveSlotData, new()
        {
            var slot = JsonSerializer.Deserialize<T>(File.ReadAllText(GetSlotPath(allSavedData.currentSlot)), options);
            // Makes sure the slot exists before it is replaced.
            allSavedData.GetCurrentSlotData<T>();
            allSavedData.slots[allSavedData.currentSlot] = slot;
            slot.OnAfterLoad();
            slot.ApplyDatas();
        }
    }
}
