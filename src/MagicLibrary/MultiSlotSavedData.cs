using System.Collections.Generic;
using CYVATRAMultiplatform.Scripts.SaveSystem;

namespace MagicLibrary
{
    /// <summary>
    /// The save slots and the index of the current one.
    /// </summary>
    public class MultiSlotSavedData
    {
        public List<SaveSlotData> slots = new List<SaveSlotData>();
        public int currentSlot;

        /// <summary>
        /// The current slot as T; a new T is made when the slot is empty or of another type.
        /// </summary>
        public T GetCurrentSlotData<T>() where T : SaveSlotData, new()
        {
            while (slots.Count <= currentSlot)
            {
                slots.Add(null);
            }

            if (!(slots[currentSlot] is T slot))
            {
                slot = new T();
                slots[currentSlot] = slot;
            }

            return slot;
        }
    }
}
