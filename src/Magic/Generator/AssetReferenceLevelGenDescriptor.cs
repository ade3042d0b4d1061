using System;

namespace Magic.Generator
{
    /// <summary>
    /// Points at a generator of the level database by its guid.
    /// </summary>
    [Serializable]
    public class AssetReferenceLevelGenDescriptor
    {
        public string name;
        public string Guid;
    }
}
