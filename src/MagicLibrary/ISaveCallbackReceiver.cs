namespace MagicLibrary
{
    /// <summary>
    /// Saved data told before it is written and after it is read.
    /// </summary>
    public interface ISaveCallbackReceiver
    {
        void OnAfterLoad();
        void OnBeforeSave();
    }
}
