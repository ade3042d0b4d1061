using UnityEngine;

namespace Magic.Generator
{
    /// <summary>
    /// A rule applied to a level after it is generated, chosen by the active flags.
    /// </summary>
    public class PostGenerationRuleDescriptor : ScriptableObject
    {
    }
}
