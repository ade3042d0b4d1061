namespace Magic.Visual
{
    public static class FriezeMeshBuilder
    {
        /// <summary>
        /// The surface a frieze runs along.
        /// </summary>
        public enum sFriezeType
        {
            Ground,
            Wall,
            Roof
        }
    }
}
