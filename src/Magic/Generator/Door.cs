namespace Magic.Generator
{
    public class Door
    {
        /// <summary>
        /// The side of the room the door is on.
        /// </summary>
        public enum Orientation
        {
            Up,
            Down,
            Left,
            Right
        }
    }
}
