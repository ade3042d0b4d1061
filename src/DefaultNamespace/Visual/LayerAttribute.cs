using System;

namespace DefaultNamespace.Visual
{
    /// <summary>
    /// Marks a field as a render layer setting for the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LayerAttribute : Attribute
    {
    }
}
