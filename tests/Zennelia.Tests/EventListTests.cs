/*
 * Tests EventList<int, string>: which change events fire and in what order, how nested update
 * batches hold back the single-item events, and how a subclass fills the list on first read while
 * keys stay in sorted order.
 */
using System.Collections.Generic;
using System.Linq;
using Zennelia.Collections;
using Xunit;

namespace Zennelia.Tests
{
    public class EventListTests
    {
        /// <summary>
        /// Counts calls to OnInitialize and adds key 1, which shows when the lazy fill runs and
        /// that it runs only once.
        /// </summary>
        private class Filled : EventList<int, string>
        {
            public int Initialized;

            protected override void OnInitialize()
            {
                Initialized++;
                Add(1, "eins");
            }
        }

        [Fact]
        public void Changes_RaiseBeforeAndAfterEvents_UnlessInABatch()
        {
            var list = new EventList<int, string>();
            var events = new List<string>();
            list.Inserting += (s, e) => events.Add(e.Action + " " + e.Data);
            list.Inserted += (s, e) => events.Add(e.Action + " " + e.Data);
            list.Changed += (s, e) => events.Add(e.Action + " " + e.Data);
            list.Removed += (s, e) => events.Add(e.Action + " " + e.Data);
            list.Cleared += (s, e) => events.Add("Cleared");
            list.Updating += (s, e) => events.Add("Updating");
            list.Updated += (s, e) => events.Add("Updated");

            // Trace: adding key 2 raises Inserting and Inserted; the duplicate add of key 2 raises
            // nothing; setting key 2 raises Changed; setting the new key 1 through the indexer
            // raises an insert pair.
            list.Add(2, "b");
            list.Add(2, "doppelt");
            list[2] = "B";
            list[1] = "a";
            // Removing an existing key raises Removed with the old value B; a missing key returns
            // false and raises nothing.
            Assert.True(list.Remove(2));
            Assert.False(list.Remove(9));

            // Nested BeginUpdate calls give just one Updating and one Updated pair, and the Add
            // inside the batch raises no insert events.
            list.BeginUpdate();
            list.BeginUpdate();
            list.Add(3, "c");
            list.EndUpdate();
            list.EndUpdate();
            // The first Clear raises Cleared; the second, on an empty list, raises nothing.
            list.Clear();
            list.Clear();

            Assert.Equal(new[] { "Inserting b", "Inserted b", "Changed B", "Inserting a", "Inserted a", "Removed B", "Updating", "Updated", "Cleared" }, events);
            Assert.True(list.Modified);
        }

        [Fact]
        public void FirstRead_FillsTheList_AndSortKeepsTheKeyOrder()
        {
            var list = new Filled();
            // Add does not count as a read, so OnInitialize has not run yet.
            list.Add(3, "c");
            Assert.Equal(0, list.Initialized);

            // Count is the first read: OnInitialize adds key 1 beside key 3, giving 2 items and
            // Initialized 1.
            Assert.Equal(2, list.Count);
            Assert.Equal("eins", list[1]);
            Assert.Equal(1, list.Initialized);

            list.Add(2, "a");
            // Sort returns the values ordered by the comparer ("a", "c", "eins") but does not
            // reorder the list: Keys and enumeration stay in key order 1, 2, 3.
            Assert.Equal(new[] { "a", "c", "eins" }, list.Sort(Comparer<string>.Default));
            Assert.Equal(new[] { 1, 2, 3 }, list.Keys);
            Assert.Equal(new[] { "eins", "a", "c" }, list.ToList().Select(p => p.Value));
            // Enumerating a new Filled is also a first read and fills it with "eins".
            Assert.Equal(new[] { "eins" }, new Filled().Select(p => p.Value));
        }
    }
}
