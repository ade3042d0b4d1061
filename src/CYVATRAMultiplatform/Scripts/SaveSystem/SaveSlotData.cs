using System;

namespace CYVATRAMultiplatform.Scripts.SaveSystem
{
    /// <summary>
    /// One save slot. The save manager runs OnBeforeSave then FillDatas before writing it, and
    /// OnAfterLoad then ApplyDatas after reading it.
    /// </summary>
    [Serializable]
    public abstract class SaveSlotData
    {
        public abstract void ApplyDatas();
        public abstract void FillDatas();
        public abstract void OnAfterLoad();
        public abstract void OnBeforeSave();
    }
}
