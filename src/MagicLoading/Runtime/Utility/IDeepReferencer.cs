namespace MagicLoading.Runtime.Utility
{
    /// <summary>
    /// Gives the Unity object that holds references for it.
    /// </summary>
    public interface IDeepReferencer
    {
        UnityEngine.Object Holder { get; }
    }
}
