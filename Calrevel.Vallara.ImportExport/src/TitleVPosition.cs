/*
 * Vertical title placement, including Above and Below; unknown strings map to Top.
 */
namespace Calrevel.Vallara.ImportExport
{
    public enum TitleVPosition
    {
        Above,
        Top,
        Middle,
        Bottom,
        Below
    }
}
