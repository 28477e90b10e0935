using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using BTree2;
using Xunit;

public class TableTests
{
    class Rec : Data
    {
        public int Key;
        public string Tag;

        public Rec(int key, string tag = null)
        {
            Key = key;
            Tag = tag;
        }

        public override short Compare(ref Data d)
        {
            int other = ((Rec)d).Key;
            return (short)(Key < other ? -1 : Key > other ? 1 : 0);
        }

        /// <summary>
        /// Each call appends its key, so the handle list records the visit order.
        /// </summary>
        public override void Apply(ref object handle)
        {
            ((List<int>)handle).Add(Key);
        }
    }

    // Tests begin behind the licence check: the constructor only runs it and nulls the fields.
    static Table NewTable(params int[] keys)
    {
        // Fields are left at their defaults, the same state the constructor leaves, so a fresh
        // table is empty.
        var t = (Table)FormatterServices.GetUninitializedObject(typeof(Table));
        foreach (int k in keys)
        {
            Data d = new Rec(k);
            t.Add(ref d);
        }
        return t;
    }

    static int? Key(Data d)
    {
        return d == null ? (int?)null : ((Rec)d).Key;
    }

    static List<int> Read(Table t, bool fore)
    {
        var keys = new List<int>();
        Cursor curs = null;
        Data d = null;
        t.Open(fore, ref curs);
        while (!curs.EOF)
        {
            t.Read(ref curs, ref d);
            keys.Add(((Rec)d).Key);
        }
        return keys;
    }

    [Fact]
    public void AddedRecordsAreFoundAgainAndAnEqualKeyReplaces()
    {
        var t = NewTable(5, 2, 8, 1, 9);
        foreach (int k in new[] { 1, 2, 5, 8, 9 })
            Assert.Equal(k, Key(t.Find(new Rec(k), "=")));

        Data d = new Rec(2, "new");
        t.Add(ref d);
        // Add leaves the position on the record it stored, so Fore gives the next key: 5 after 2,
        // and later 8 after 6.
        Assert.Equal(5, Key(t.Fore()));
        Assert.Same(d, t.Find(new Rec(2), "="));
        Assert.Equal(new[] { 1, 2, 5, 8, 9 }, Read(t, true));

        d = new Rec(6);
        t.Add(ref d);
        Assert.Equal(8, Key(t.Fore()));
    }

    [Fact]
    public void DeleteKeepsTheOrderAndClearsThePosition()
    {
        var t = NewTable(5, 2, 8, 1, 3, 7, 9);
        t.Delete(new Rec(5));
        t.Delete(new Rec(1));
        t.Delete(new Rec(9));
        Assert.Equal(new[] { 2, 3, 7, 8 }, Read(t, true));
        Assert.Equal(new[] { 8, 7, 3, 2 }, Read(t, false));

        t.Find(new Rec(3), "=");
        // Deleting an absent key still clears the position that Find set on 3, so Fore returns
        // null.
        t.Delete(new Rec(4));
        Assert.Null(t.Fore());
        Assert.Equal(new[] { 2, 3, 7, 8 }, Read(t, true));
    }

    [Fact]
    public void FindAndExistsFollowEachQuality()
    {
        var keys = new[] { 2, 4, 6, 8, 10, 12, 14, 16, 18, 20 };
        var t = NewTable(keys);
        // Probes 1..21 cover values below the smallest key, between keys, equal to keys and above
        // the largest. Null is expected where no key qualifies.
        for (int probe = 1; probe <= 21; probe++)
        {
            Assert.Equal(keys.Contains(probe) ? probe : (int?)null, Key(t.Find(new Rec(probe), "=")));
            Assert.Equal(keys.Where(k => k < probe).Cast<int?>().LastOrDefault(), Key(t.Find(new Rec(probe), "<")));
            Assert.Equal(keys.Where(k => k <= probe).Cast<int?>().LastOrDefault(), Key(t.Find(new Rec(probe), "<=")));
            Assert.Equal(keys.Where(k => k > probe).Cast<int?>().FirstOrDefault(), Key(t.Find(new Rec(probe), ">")));
            Assert.Equal(keys.Where(k => k >= probe).Cast<int?>().FirstOrDefault(), Key(t.Find(new Rec(probe), ">=")));
        }

        Data f = new Rec(9);
        Assert.False(t.Exists(ref f, "="));
        // "<" on 9 matches 8 and positions there, so the next Fore gives 10.
        Assert.True(t.Exists(ref f, "<"));
        Assert.Equal(10, Key(t.Fore()));
    }

    [Fact]
    public void SteppingEndsWithNullPastEitherEnd()
    {
        var t = NewTable(3, 1, 2);
        Assert.Equal(1, Key(t.First()));
        Assert.Equal(2, Key(t.Fore()));
        Assert.Equal(3, Key(t.Fore()));
        Assert.Null(t.Fore());
        // Stepping past the end keeps returning null rather than wrapping.
        Assert.Null(t.Fore());
        Assert.Equal(3, Key(t.Last()));
        Assert.Equal(2, Key(t.Back()));
        Assert.Equal(1, Key(t.Back()));
        Assert.Null(t.Back());

        var empty = NewTable();
        Assert.Null(empty.First());
        Assert.Null(empty.Last());
    }

    [Fact]
    public void CursorsReadForwardAndBack()
    {
        var t = NewTable(3, 1, 2);
        Assert.Equal(new[] { 1, 2, 3 }, Read(t, true));
        Assert.Equal(new[] { 3, 2, 1 }, Read(t, false));

        var empty = NewTable();
        Cursor curs = null;
        Data d = new Rec(0);
        empty.Open(true, ref curs);
        Assert.True(curs.EOF);
        // Reading at EOF overwrites the passed record with null.
        empty.Read(ref curs, ref d);
        Assert.Null(d);
    }

    [Fact]
    public void ApplyVisitsEachRecordInOrderWithTheHandle()
    {
        var t = NewTable(3, 1, 2);
        object handle = new List<int>();
        t.Apply(ref handle);
        Assert.Equal(new[] { 1, 2, 3 }, (List<int>)handle);
    }

    [Fact]
    public void ReplaceChangesOnlyTheEqualRecord()
    {
        var t = NewTable(1, 2, 3);
        Data d = new Rec(2, "new");
        t.Replace(ref d);
        Assert.Same(d, t.Find(new Rec(2), "="));
        Assert.Null(((Rec)t.Find(new Rec(1), "=")).Tag);
        Assert.Null(((Rec)t.Find(new Rec(3), "=")).Tag);
        Assert.Equal(new[] { 1, 2, 3 }, Read(t, true));
    }

    [Fact]
    public void DisposeEmptiesTheTableForNewRecords()
    {
        var t = NewTable(1, 2);
        Assert.False(t.Empty());
        t.Dispose();
        Assert.True(t.Empty());
        Assert.Empty(Read(t, true));

        Data d = new Rec(5);
        t.Add(ref d);
        Assert.False(t.Empty());
        Assert.Equal(new[] { 5 }, Read(t, false));
    }

    /// <summary>
    /// Returns the subtree height, with 0 for null and 1 for a leaf. eb must equal right height
    /// minus left height and stay within -1..1.
    /// </summary>
    static int Check(Element e, List<int> inOrder)
    {
        if (e == null)
            return 0;
        int left = Check(e.el, inOrder);
        inOrder.Add(((Rec)e.ed).Key);
        int right = Check(e.er, inOrder);
        Assert.Equal(right - left, e.eb);
        Assert.InRange(e.eb, -1, 1);
        return 1 + Math.Max(left, right);
    }

    [Fact]
    public void MixedAddsAndDeletesKeepTheTreeBalancedAndTheChainInOrder()
    {
        // The root is read through the private field "tr", so renaming that field breaks this
        // test.
        var root = typeof(Table).GetField("tr", BindingFlags.NonPublic | BindingFlags.Instance);
        var t = NewTable();
        var expected = new SortedSet<int>();
        // The fixed seed keeps the 800 steps repeatable. With keys drawn from 0..59, re-adding
        // existing keys and deleting absent ones both occur.
        var random = new Random(1234);
        for (int step = 0; step < 800; step++)
        {
            int k = random.Next(60);
            if (random.Next(2) == 0)
            {
                Data d = new Rec(k);
                t.Add(ref d);
                expected.Add(k);
            }
            else
            {
                t.Delete(new Rec(k));
                expected.Remove(k);
            }

            var inOrder = new List<int>();
            Check((Element)root.GetValue(t), inOrder);
            Assert.Equal(expected, inOrder);
            Assert.Equal(expected, Read(t, true));
            Assert.Equal(expected.Reverse(), Read(t, false));
        }
    }
}
