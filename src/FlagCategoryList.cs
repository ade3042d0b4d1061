using System.Collections.Generic;

/// <summary>
/// The flags that hold for the whole game. Objects registered here are refreshed when they change.
/// </summary>
public class FlagCategoryList
{
    public static FlagCategoryList FlagCatList { get; } = new FlagCategoryList();

    public List<Flag> GlobalAndManagerFlags = new List<Flag>();

    private static readonly List<IGlobalFlagRefreshable> refreshables = new List<IGlobalFlagRefreshable>();

    public static void RegisterToGlobalFlagRefresh(IGlobalFlagRefreshable refreshable)
    {
        if (!refreshables.Contains(refreshable))
        {
            refreshables.Add(refreshable);
        }
    }

    /// <summary>
    /// Call after changing GlobalAndManagerFlags, so every registered object picks the change up.
    /// </summary>
    public static void GlobalFlagsChanged()
    {
        // Destroyed objects are dropped rather than refreshed.
        refreshables.RemoveAll(r => r is UnityEngine.Object o && !o);
        foreach (var refreshable in refreshables)
        {
            refreshable.RefreshGlobalFlags();
        }
    }
}
