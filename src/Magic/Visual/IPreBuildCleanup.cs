namespace Magic.Visual
{
    /// <summary>
    /// Editor-only parts that remove themselves before a build.
    /// </summary>
    public interface IPreBuildCleanup
    {
        void PreBuildCleanup();
    }
}
