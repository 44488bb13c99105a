/*
 * Delegate that turns one DTreeNode<T> into a string, supplied by the caller.
 */
namespace Zennelia.Collections
{
    public delegate string NodeToString<T>(DTreeNode<T> node);
}
