using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// A loadable level; its name is the name of its scene.
    /// </summary>
    public class LevelDescriptor : ScriptableObject
    {
    }
}
