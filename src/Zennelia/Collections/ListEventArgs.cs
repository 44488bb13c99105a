/*
 * Carries one data value and the list action that raised the event to handlers.
 */
using System;

namespace Zennelia.Collections
{
    public class ListEventArgs<TData> : EventArgs
    {
        public TData Data;
        public EnumListEvent Action;

        public ListEventArgs(TData data, EnumListEvent action)
        { Data = data; Action = action; }
    }
}
