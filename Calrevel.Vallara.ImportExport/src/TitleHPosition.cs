/*
 * Horizontal title placement; ConvertToHPosition maps unknown strings to Left.
 */
namespace Calrevel.Vallara.ImportExport
{
    public enum TitleHPosition
    {
        Left,
        Center,
        Right
    }
}
