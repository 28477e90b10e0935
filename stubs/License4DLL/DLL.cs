// Stand-in for the outside licence library License4DLL, which can't be had here. It stands for the
// licence server and always refuses: Check throws and never returns normally.
namespace License4DLL
{
    public static class DLL
    {
        public static void Check(string pn, ref string code)
        {
            throw new global::System.Exception("The licence for " + pn + " is refused.");
        }
    }
}
