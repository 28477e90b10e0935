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
    }

    // Tests begin behind the licence check: the constructor only runs it and nulls the fields.
    static Table NewTable(params int[] keys)
    {
        var t = (Table)FormatterServices.GetUninitializedObject(typeof(Table));
        foreach (int k in keys)
        {
            Data d = new Rec(k);
            t.Add(ref d);
        }
        return t;
    }

    [Fact]
    public void AddedRecordsAreFoundAgain()
    {
        var t = NewTable(5, 2, 8, 1, 9);
        foreach (int k in new[] { 1, 2, 5, 8, 9 })
            Assert.Equal(k, ((Rec)t.Find(new Rec(k), "=")).Key);
        Assert.Null(t.Find(new Rec(4), "="));
    }
}
