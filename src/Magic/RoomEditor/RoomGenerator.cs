/*
 * Abstract contract: subclasses implement Generate to build a RoomData from an EditorRoomData.
 */
namespace Magic.RoomEditor
{
    public abstract class RoomGenerator
    {
        public abstract void Generate(RoomData roomData, EditorRoomData editorRoomData);
    }
}
