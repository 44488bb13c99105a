/*
 * Wraps a SortedList so that each write raises a before and an after event, and most reads first
 * fill the list once through OnInitialize. Add, Remove, the indexer setter and Clear stay silent
 * while a batch from BeginUpdate is open. Batches nest, and only the outermost Begin and End raise
 * Updating and Updated. Writes never trigger initialization, so entries added before the first
 * read sit beside those that OnInitialize adds later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zennelia.Collections
{
    /// <summary>
    /// Key-sorted dictionary that raises before and after events on each change unless a batch is
    /// open, and fills itself through OnInitialize on first read.
    /// </summary>
    public class EventList<TKey, TData> : IDictionary<TKey, TData>, Interfaces.IEventContainer<TData>
    {
        #region Ereignisse

        /// <summary>
        /// Each -ing event fires before the stored list changes and its -ed partner after. All of
        /// them except Updating and Updated are skipped while IsUpdate is true.
        /// </summary>
        [CategoryAttribute("State"), DescriptionAttribute("Bevor TData geändert wird")]
        public event ListEvent<TData> Changing;

        [CategoryAttribute("State"), DescriptionAttribute("Nachdem TData geändert wurde")]
        public event ListEvent<TData> Changed;

        [CategoryAttribute("State"), DescriptionAttribute("Bevor alle Einträge gelöscht werden")]
        public event EventHandler Clearing;

        [CategoryAttribute("State"), DescriptionAttribute("Nachdem alle Einträge gelöscht wurden")]
        public event EventHandler Cleared;

        [CategoryAttribute("State"), DescriptionAttribute("Bevor TData eingefügt wird")]
        public event ListEvent<TData> Inserting;

        [CategoryAttribute("State"), DescriptionAttribute("Wenn TData eingefügt ist")]
        public event ListEvent<TData> Inserted;

        [CategoryAttribute("State"), DescriptionAttribute("Bevor ein Element gelöscht wird")]
        public event ListEvent<TData> Removing;

        [CategoryAttribute("State"), DescriptionAttribute("Nachdem ein Element gelöscht wurde")]
        public event ListEvent<TData> Removed;

        [CategoryAttribute("State"), DescriptionAttribute("Bevor Liste verändert wird (events werden unterdrückt)")]
        public event EventHandler Updating;

        [CategoryAttribute("State"), DescriptionAttribute("Nachdem die Liste verändert wurde")]
        public event EventHandler Updated;
        #endregion

        #region Constructor

        /// <summary>
        /// Depth of nested update batches; zero means change events are raised.
        /// </summary>
        private int _update;
        /// <summary>
        /// Keeps entries ordered by key with the key type's default comparer, and holds every entry
        /// the class exposes.
        /// </summary>
        private readonly SortedList<TKey, TData> _dataList;

        public EventList()
        {
            Modified = false;
            IsInit = false;

            _update = 0;
            _dataList = new SortedList<TKey, TData>();
        }

        #endregion

        #region Public-Methods

        /// <summary>
        /// Only the step from zero to one raises Updating, so Begin, Begin, End, End raises
        /// Updating at the first call and Updated at the last.
        /// </summary>
        public void BeginUpdate()
        {
            _update++;
            if (_update == 1)
            { if (Updating != null) Updating(this, EventArgs.Empty); }
        }

        public void EndUpdate()
        {
            // Updated fires while the depth is still one, so its handlers still see IsUpdate as
            // true. An End with no open batch leaves the depth at zero and raises nothing.
            if (_update == 1)
            { if (Updated != null) Updated(this, EventArgs.Empty); }

            if (_update > 0) _update--;
        }

        public bool IsInit { get; private set; }

        public bool IsUpdate
        {
            get { return _update > 0; }
            set
            {
                // Changes the depth by one without raising Updating or Updated, so each true needs
                // a later false before events flow again.
                if (value) _update++; else _update--;
            }
        }

        /// <summary>
        /// Set by a successful Add, Remove or non-empty Clear. Replacing an existing key's value
        /// through the indexer leaves it unchanged.
        /// </summary>
        public bool Modified { get; set; }

        /// <summary>
        /// IsInit is set only after OnInitialize returns, so an override that reads through Count,
        /// Keys or the indexer calls Initialize again.
        /// </summary>
        public void Initialize()
        {
            OnInitialize();
            IsInit = true;
        }

        /// <summary>
        /// Override to load entries. Adds made here raise insert events unless a batch is open, and
        /// the base version adds nothing.
        /// </summary>
        protected virtual void OnInitialize()
        { }

        /// <summary>
        /// Returns the live value view in key order without triggering initialization.
        /// </summary>
        public IList<TData> ValueList => this._dataList.Values;

        #endregion

        #region IDictionary<TKey,TData> Member

        public void Add(TKey key, TData value)
        {
            // A key already present is ignored: no event, no exception, and Modified stays as it
            // was.
            if (!_dataList.ContainsKey(key))
            {
                if (Inserting != null && !IsUpdate)
                    Inserting(this, new ListEventArgs<TData>(value, EnumListEvent.Inserting));

                this._dataList.Add(key, value);

                if (Inserted != null && !IsUpdate)
                    Inserted.Invoke(this, new ListEventArgs<TData>(value, EnumListEvent.Inserted));

                Modified = true;
            }
        }

        public bool ContainsKey(TKey key)
        {
            if (!IsInit) Initialize();
            return _dataList.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            get
            {
                if (!IsInit) Initialize();
                return _dataList.Keys;
            }
        }

        public bool Remove(TKey key)
        {
            TData data;
            // A missing key returns false before any event. Both events carry the removed value,
            // not the key.
            if (!_dataList.TryGetValue(key, out data)) return false;
            if (Removing != null && !IsUpdate)
                Removing(this, new ListEventArgs<TData>(data, EnumListEvent.Removing));

            bool removed = _dataList.Remove(key);

            if (Removed != null && !IsUpdate)
                Removed(this, new ListEventArgs<TData>(data, EnumListEvent.Removed));

            Modified = true;
            return (removed);
        }

        public bool TryGetValue(TKey key, out TData value)
        {
            if (!IsInit) Initialize();
            return _dataList.TryGetValue(key, out value);
        }

        public ICollection<TData> Values
        {
            get
            {
                if (!IsInit) Initialize();
                return _dataList.Values;
            }
        }

        public TData this[TKey key]
        {
            get
            {
                if (!IsInit) Initialize();
                // A missing key throws KeyNotFoundException from the sorted list.
                return _dataList[key];
            }
            set
            {
                // A new key goes through Add and raises insert events. An existing key raises
                // Changing and Changed with only the new value, so handlers never see the replaced
                // one.
                if (!_dataList.ContainsKey(key)) Add(key, value);
                else
                {
                    if (Changing != null && !IsUpdate)
                        Changing(this, new ListEventArgs<TData>(value, EnumListEvent.Changing));

                    _dataList[key] = value;

                    if (Changed != null && !IsUpdate)
                        Changed(this, new ListEventArgs<TData>(value, EnumListEvent.Changed));
                }
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TData>> Member

        public void Add(KeyValuePair<TKey, TData> item)
        { this.Add(item.Key, item.Value); }

        public void Clear()
        {
            // Clearing an empty list raises nothing and leaves Modified alone.
            if (_dataList.Count > 0)
            {
                if (Clearing != null && !IsUpdate)
                    Clearing(this, EventArgs.Empty);

                _dataList.Clear();

                if (Cleared != null && !IsUpdate)
                    Cleared(this, EventArgs.Empty);

                Modified = true;
            }
        }

        public bool Contains(KeyValuePair<TKey, TData> item)
        {
            if (!IsInit) Initialize();
            // Key and value must both match; the value test calls Equals on the passed value.
            if (_dataList.ContainsKey(item.Key)) return (item.Value.Equals(_dataList[item.Key]));
            else return (false);
        }

        public void CopyTo(KeyValuePair<TKey, TData>[] array, int arrayIndex)
        {
            // Copies pairs in key order through the sorted list's own collection implementation.
            if (!IsInit) Initialize();
            ((ICollection<KeyValuePair<TKey, TData>>)_dataList).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                if (!IsInit) Initialize();
                return _dataList.Count;
            }
        }

        public bool IsReadOnly
        { get { return false; } }

        /// <summary>
        /// Only the key is used; the pair's value is not compared before removal.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TData> item)
        { return this.Remove(item.Key); }

        #endregion

        #region Public-Methods

        /// <summary>
        /// Returns a new list of values ordered by the comparer and leaves key order untouched. It
        /// reads storage directly, without initialization.
        /// </summary>
        public List<TData> Sort(IComparer<TData> comparer)
        {
            var sortedList = new List<TData>(this._dataList.Count);
            sortedList.InsertRange(0, this._dataList.Values);
            sortedList.Sort(comparer);
            return sortedList;
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TData>> member

        public IEnumerator<KeyValuePair<TKey, TData>> GetEnumerator()
        {
            // Pairs come out in key order; changing the list during enumeration invalidates the
            // enumerator.
            if (!IsInit) Initialize();
            return (_dataList.GetEnumerator());
        }

        #endregion

        #region alte IEnumerable Geschichten, nicht benötigt

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw (new Exception("The method or operation is not implemented."));
        }

        #endregion
    }
}
