/*
 * Sheet groups numbered 0 to 4; RevisionSheets is the default.
 */
namespace Zennelia.Printing
{
    public enum PrefixSheets
    {
        RevisionSheets = 0,
        TitleSheets = 1,
        IndexSheets = 2,
        NotesSheets = 3,
        FinalySheets = 4
    }

}
