namespace MagicLibrary
{
    /// <summary>
    /// Fills its part of the current save slot, and applies it back after a load.
    /// </summary>
    public interface ISaved
    {
        void FillDataToSave();
        void ApplyLoadedData();
    }
}
