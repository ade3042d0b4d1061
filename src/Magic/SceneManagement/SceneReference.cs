using System;

namespace Magic.SceneManagement
{
    /// <summary>
    /// A scene by its key, as the load scheduler loads it.
    /// </summary>
    [Serializable]
    public class SceneReference
    {
        public string SceneGuid;
    }
}
