/*
 * Handler shape for IEventContainer's TData list events, receiving a ListEventArgs of the same
 * TData.
 */
namespace Zennelia.Collections
{
    public delegate void ListEvent<TData>(object sender, ListEventArgs<TData> e);
}
