namespace Magic.Helpers
{
    /// <summary>
    /// Scene object that runs coroutines for code that is not a MonoBehaviour itself.
    /// </summary>
    public class MagicLibCoroutineHandler : SingletonNoEdit<MagicLibCoroutineHandler>
    {
    }
}
