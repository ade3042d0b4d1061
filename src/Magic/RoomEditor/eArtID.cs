namespace Magic.RoomEditor
{
    /// <summary>
    /// Art variant of an object, chosen in the room editor.
    /// </summary>
    public enum eArtID
    {
        None,
        Variant1,
        Variant2,
        Variant3
    }
}
