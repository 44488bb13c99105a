/*
 * Names list notifications in before/after pairs that match the ten events IEventContainer
 * declares.
 */
namespace Zennelia.Collections
{
    public enum EnumListEvent
    {
        Changing ,
        Changed ,
        Clearing ,
        Cleared ,
        Inserting ,
        Inserted ,
        Removing ,
        Removed ,
        Updating ,
        Updated
    }
}
