/*
 * Three positions for inserting a link: Top, Cursor, Bottom.
 */
namespace BelsaZo.Enums
{
    public enum LinkInsertPosition
    {
        Top,
        Cursor,
        Bottom
    }
}
