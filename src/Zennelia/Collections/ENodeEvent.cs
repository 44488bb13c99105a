/*
 * Names tree node notifications: value accessed or changed, node changed, and child reorder, add,
 * remove and clear.
 */
namespace Zennelia.Collections
{
    /// <summary>
    /// row events
    /// </summary>
    public enum ENodeEvent
    {
        ValueAccessed,
        ValueChanged,
        NodeChanged,
        ChildOrderChanged,
        ChildAdded,
        ChildRemoved,
        ChildsCleared
    }
}
