/// <summary>
/// Rebuilds its merged flag list when the global flags change.
/// </summary>
public interface IGlobalFlagRefreshable
{
    void RefreshGlobalFlags();
}
