using System;
using BTree2;

// A record keyed by Id. Compare returns -1, 0 or 1 for this record against d.
class Person : Data
{
    public int Id;
    public string Name;

    public Person(int id, string name)
    {
        Id = id;
        Name = name;
    }

    public override short Compare(ref Data d)
    {
        int other = ((Person)d).Id;
        return (short)(Id < other ? -1 : Id > other ? 1 : 0);
    }
}

static class Program
{
    static void Main()
    {
        // The licence check runs here; without a licence it throws and the program stops.
        var table = new Table();
        foreach (var p in new[] { new Person(3, "Carol"), new Person(1, "Alice"), new Person(2, "Bob") })
        {
            Data d = p;
            table.Add(ref d);
        }

        var found = (Person)table.Find(new Person(2, null), "=");
        Console.WriteLine("Found: " + found.Name);

        Cursor curs = null;
        Data rec = null;
        table.Open(true, ref curs);
        while (!curs.EOF)
        {
            table.Read(ref curs, ref rec);
            var person = (Person)rec;
            Console.WriteLine(person.Id + " " + person.Name);
        }
    }
}
