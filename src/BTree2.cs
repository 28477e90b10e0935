/*
 * Keeps Data objects in an AVL-balanced binary search tree ordered by Data.Compare, and also
 * threads each added node into a doubly linked chain in sorted order, so Fore, Back and cursors
 * can step to neighbours without walking the tree. Table owns the root, both ends of the chain and
 * a current element that Find, First, Last, Fore, Back and Apply set and read, so navigation
 * continues from whatever the last of these left behind. Add and Delete recurse down the tree,
 * pass a height-changed flag back up to drive rotations, and splice the chain as they go. Cursor
 * is a separate reader that Open places at either end of the chain and Read advances. Quality
 * turns a comparison string such as "<=" into flags that choose Find's search mode.
 */
namespace BTree2
{
    /// <summary>
    /// Reader state for walking the sorted chain apart from the table's own current element;
    /// Table.Open fills it and Table.Read advances it.
    /// </summary>
    public class Cursor
    {
        /// <summary>
        /// Element whose data the next Read returns; null once the walk has passed either end of
        /// the chain.
        /// </summary>
        public Element addr;
        /// <summary>
        /// True when addr is null and nothing is left to read; Open and Read recompute it after
        /// every move.
        /// </summary>
        public bool EOF;
        /// <summary>
        /// Which chain link Read follows: en for fore, ep for back.
        /// </summary>
        public directionEnum direction;

        /// <summary>
        /// Starts with EOF true and direction fore; addr holds an empty Element until Open assigns
        /// a real one.
        /// </summary>
        public Cursor()
        {
            this.addr = new Element();
            this.EOF = true;
            this.direction = directionEnum.fore;
        }
    }

    /// <summary>
    /// Tree node that is also a link in the sorted chain. el and er are the left and right
    /// subtrees, ep and en the previous and next elements in Compare order, eb the AVL balance (-1
    /// when the left subtree is one level taller, 0 when even, 1 when the right is taller), and ed
    /// the stored Data.
    /// </summary>
    public class Element
    {
        public Element el;
        public Element er;
        public Element ep;
        public Element en;
        public short eb;

        public Data ed;

        public Element()
        {
            this.el = null;
            this.er = null;
            this.ep = null;
            this.en = null;
            this.eb = 0;
            this.ed = null;
        }
    }

    /// <summary>
    /// Base for stored values. Compare must return -1 when this value sorts before d, 0 when equal
    /// and 1 when after; the table descends left on -1 and right on 1, and any other result during
    /// Add ends the process.
    /// </summary>
    public abstract class Data
    { 
        public abstract short Compare(ref Data d);

        /// <summary>
        /// Called once per element, in ascending order, by Table.Apply with the same handle
        /// reference, so overrides can accumulate into it or replace it; the base does nothing.
        /// </summary>
        public virtual void Apply([global::System.Runtime.InteropServices.Optional] [global::System.Runtime.InteropServices.DefaultParameterValue(null)] ref object handle)
        {
        }
    }

    /// <summary>
    /// Holds the tree root, both ends of the sorted chain, a current element for navigation, and a
    /// work element that is only in use while Add or Delete runs.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Root of the tree; null when the table is empty.
        /// </summary>
        Element tr;
        /// <summary>
        /// Current element: the one Find, First and Last return and Fore and Back move from; null
        /// means no position.
        /// </summary>
        Element tc;
        /// <summary>
        /// Scratch element. During Add it is the node to be inserted, collecting its chain
        /// neighbours on the way down; during Delete it is the matched node and then the
        /// predecessor node that gets discarded. It is set to null when Add or Delete returns.
        /// </summary>
        Element tw;
        /// <summary>
        /// Head of the sorted chain, the smallest element, where a forward cursor starts.
        /// </summary>
        Element tt;
        /// <summary>
        /// Tail of the sorted chain, the largest element, where a backward cursor starts.
        /// </summary>
        Element tb;

        /// <summary>
        /// Calls License4DLL.DLL.Check with fixed arguments, then starts with an empty tree, an
        /// empty chain and no current element.
        /// </summary>
        public Table()
        {
            string pn = "BTree2";
            string code = "XXXX-XXXX-XXXX";
            License4DLL.DLL.Check(pn, ref code);

            this.tr = null;
            this.tc = null;
            this.tw = null;
            this.tt = null;
            this.tb = null;
        }

        /// <summary>
        /// Inserts d, or replaces the data of an element that compares equal to it, and leaves tc
        /// on that element. The new node is prepared in tw before the descent because AddDo records
        /// the chain neighbours into it on the way down.
        /// </summary>
        public void Add(ref Data d)
        {
            tc = null;
            tw = new Element();
            bool height = false;
            AddDo(ref tr, ref height, d);
            // Drops the spare Element that AddDo allocates after inserting, or the prepared one
            // left unused when d replaced an existing value.
            tw = null;
        }

        /// <summary>
        /// Recursive AVL insert. e is passed by ref so that a new leaf or a rotation can replace
        /// the parent's child link, or tr, directly. h comes back true when the subtree rooted at e
        /// grew one level taller, which tells each ancestor to adjust eb or rotate.
        /// </summary>
        void AddDo(ref Element e, ref bool h, Data d)
        {
            // Empty slot reached: the prepared tw becomes the new leaf, already carrying the ep
            // and en recorded on the descent, and a fresh spare takes tw's place. The subtree went
            // from nothing to one node, so h becomes true.
            if (global::Microsoft.VisualBasic.Information.IsNothing(e))
            {
                e = this.tw;
                this.tw = new Element();
                e.ed = d;
                this.tc = e;
                h = true;
                // Splices the new leaf into the chain between the neighbours found on the way down
                // and updates tt or tb if it became an end.
                AddDoChain(ref e);
                return;
            }

            switch (d.Compare(ref e.ed))
            {
                case -1:
                    // Turning left makes this node the nearest larger value seen so far, so it is
                    // recorded as the new node's successor; deeper left turns overwrite it with
                    // closer ones.
                    tw.en = e;
                    AddDo(ref e.el, ref h, d);
                    // Left subtree grew. Example inserting 3, 2, 1: once 1 sits under 2, node 2
                    // moves from 0 to -1 and passes h up; node 3 is already -1, so it takes the
                    // rotation case.
                    if (h)
                    {
                        switch (e.eb)
                        {
                            // Was right-heavy and is now even; the total height is unchanged, so
                            // the ancestors stop adjusting.
                            case 1:

                                {
                                    e.eb = 0;
                                    h = false;
                                    break;
                                }
                            // Was even and is now left-heavy and one level taller, so h stays true
                            // for the ancestors.
                            case 0:

                                {
                                    e.eb = -1;
                                    break;
                                }

                            // The left side is now two levels taller and must be rotated; after
                            // either rotation the subtree has its height from before the insert,
                            // so h becomes false.
                            case -1:
                                {
                                    Element a;
                                    a = e.el;
                                    // Left child leaning left takes a single right rotation. In
                                    // the 3, 2, 1 example, 3.el becomes 2.er (null), 2.er becomes
                                    // 3, and the ref e makes 2 the subtree root with both balances
                                    // at 0.
                                    switch ((a.eb == -1) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                e.el = a.er;
                                                a.er = e;
                                                e.eb = 0;
                                                e = a;
                                                break;
                                            }
                                        // Left child leaning right takes a double rotation that
                                        // lifts a's right child b above both a and e, and b's old
                                        // balance decides which of them ends one level short.
                                        // Example inserting 3, 1, 2: b is 2 with balance 0, so 1
                                        // and 3 both end at 0 under 2.
                                        default:
                                            {
                                                Element b;
                                                b = a.er;
                                                a.er = b.el;
                                                b.el = a;
                                                e.el = b.er;
                                                b.er = e;
                                                switch ((b.eb == -1) ? 1 : 0)
                                                {
                                                    case 1:
                                                        {
                                                            e.eb = 1;
                                                            break;
                                                        }
                                                    default:
                                                        {
                                                            e.eb = 0;
                                                            break;
                                                        }
                                                }
                                                switch ((b.eb == 1) ? 1 : 0)
                                                {
                                                    case 1:
                                                        {
                                                            a.eb = -1;
                                                            break;
                                                        }
                                                    default:
                                                        {
                                                            a.eb = 0;
                                                            break;
                                                        }
                                                }
                                                e = b;
                                                break;
                                            }
                                    }
                                    // Whichever node now roots the subtree is even after an insert
                                    // rotation.
                                    e.eb = 0;
                                    h = false;
                                    break;
                                }

                        }
                    }

                    break;
                // Equal key: the new data replaces the old in place, the tree shape and chain are
                // untouched, and the prepared tw is left unused.
                case 0:
                    {
                        h = false;
                        e.ed = d;
                        this.tc = e;
                        break;
                    }

                case 1:
                    {
                        // Turning right makes this node the nearest smaller value seen so far,
                        // recorded as the new node's predecessor.
                        tw.ep = e;
                        AddDo(ref e.er, ref h, d);
                        // Mirror of the left branch for a right subtree that grew: -1 becomes 0
                        // and stops, 0 becomes 1 and keeps h, and 1 needs a rotation.
                        if (h)
                        {
                            switch (e.eb)
                            {
                                case -1:
                                    {
                                        e.eb = 0;
                                        h = false;
                                        break;
                                    }
                                case 0:
                                    {
                                        e.eb = 1;
                                        break;
                                    }
                                case 1:
                                    {
                                        Element a = e.er;
                                        // Right child leaning right takes a single left rotation;
                                        // otherwise a's left child b is lifted above a and e, and
                                        // e and a take their balances from b's old one.
                                        switch ((a.eb == 1) ? 1 : 0)
                                        {
                                            case 1:
                                                {
                                                    e.er = a.el;
                                                    a.el = e;
                                                    e.eb = 0;
                                                    e = a;
                                                    break;
                                                }
                                            default:
                                                {
                                                    Element b = a.el;
                                                    a.el = b.er;
                                                    b.er = a;
                                                    e.er = b.el;
                                                    b.el = e;
                                                    switch ((b.eb == 1) ? 1 : 0)
                                                    {
                                                        case 1:
                                                            {
                                                                e.eb = -1;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                e.eb = 0;
                                                                break;
                                                            }
                                                    }
                                                    switch ((b.eb == -1) ? 1 : 0)
                                                    {
                                                        case 1:
                                                            {
                                                                a.eb = 1;
                                                                break;
                                                            }
                                                        default:
                                                            {
                                                                a.eb = 0;
                                                                break;
                                                            }
                                                    }
                                                    e = b;
                                                    break;
                                                }
                                        }
                                        e.eb = 0;
                                        h = false;
                                        break;
                                    }

                            }
                        }

                        break;
                    }

                default:
                    {
                        // Compare returned something other than -1, 0 or 1, and ABEND ends the
                        // process.
                        ABEND("FatalError(Table.AddAddDo)");
                        break;
                    }

            }
        }

        /// <summary>
        /// Links a new leaf into the sorted chain. On entry e.ep and e.en are the nearest smaller
        /// and larger ancestors recorded during the descent. With a predecessor, e takes over the
        /// predecessor's old next and both sides point back to e; otherwise e is linked in front of
        /// its successor. Example: adding 1 to a tree of 2 and 3 gives ep null and en 2, so 2.ep
        /// becomes 1 and 1 becomes tt.
        /// </summary>
        void AddDoChain(ref Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e.ep) == false)
            {
                e.en = e.ep.en;
                e.ep.en = e;
                if (global::Microsoft.VisualBasic.Information.IsNothing(e.en) == false)
                    e.en.ep = e;
            }
            else if (global::Microsoft.VisualBasic.Information.IsNothing(e.en) == false)
            {
                e.ep = e.en.ep;
                e.en.ep = e;
                if (global::Microsoft.VisualBasic.Information.IsNothing(e.ep) == false)
                    e.ep.en = e;
            }

            // A node with no previous or no next link is now first or last in order, so the chain
            // ends follow it.
            if (global::Microsoft.VisualBasic.Information.IsNothing(e.ep))
                this.tt = e;
            if (global::Microsoft.VisualBasic.Information.IsNothing(e.en))
                this.tb = e;
        }

        /// <summary>
        /// Visits every element in ascending order and calls its Data.Apply with one shared handle;
        /// afterwards tc is left on the largest element, or null when the table is empty.
        /// </summary>
        public void Apply([global::System.Runtime.InteropServices.Optional] [global::System.Runtime.InteropServices.DefaultParameterValue(null)] ref object handle)
        {
            tc = null;
            ApplyDo(tr, ref handle);
        }

        void ApplyDo(Element e, ref object handle)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false)
            {
                ApplyDo(e.el, ref handle);
                // tc is set before each callback, so it names the element being applied while that
                // callback runs.
                this.tc = e;
                e.ed.Apply(ref handle);
                ApplyDo(e.er, ref handle);
            }
        }

        /// <summary>
        /// Returns the data at tc without moving it.
        /// </summary>
        Data Current()
        {
            return GetData(ref tc);
        }

        /// <summary>
        /// Steps tc one element back along the chain and returns that data. Once tc has run off the
        /// front, or no position was set, it stays null and every call returns null until First,
        /// Last, Find or Apply sets a position again.
        /// </summary>
        public Data Back()
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(tc) == false)
                tc = tc.ep;
            return GetData(ref tc);
        }

        /// <summary>
        /// Removes the element that compares equal to f, if there is one; a value with no match
        /// leaves the tree unchanged. tc is cleared either way.
        /// </summary>
        public void Delete(Data f)
        {
            tc = null;
            bool height = false;
            if (global::Microsoft.VisualBasic.Information.IsNothing(tr) == false)
                DeleteDo(ref f, ref tr, ref height);
        }

        /// <summary>
        /// Recursive AVL delete. h comes back true when the subtree rooted at e lost a level, and
        /// each ancestor then rebalances toward the side that did not shrink.
        /// </summary>
        void DeleteDo(ref Data f, ref Element e, ref bool h)
        {
            // Not found: nothing is removed and the height is unchanged.
            if (global::Microsoft.VisualBasic.Information.IsNothing(e))
            {
                h = false;
                return;
            }

            switch (f.Compare(ref e.ed))
            {
                case -1:
                    {
                        // Left subtree may have shrunk; DeleteDoBalanceRight handles a shorter
                        // left side.
                        DeleteDo(ref f, ref e.el, ref h);
                        if (h)
                            DeleteDoBalanceRight(ref e, ref h);
                        break;
                    }
                case 1:
                    {
                        // Right subtree may have shrunk; DeleteDoBalanceLeft handles a shorter
                        // right side.
                        DeleteDo(ref f, ref e.er, ref h);
                        if (h)
                            DeleteDoBalanceLeft(ref e, ref h);
                        break;
                    }
                default:
                    {
                        // The matching node leaves the chain first, so its neighbours link to each
                        // other before the tree is reshaped.
                        DeleteDoChainD(ref e);
                        // tw keeps the matched node while e, a ref to the parent's child link, is
                        // being replaced.
                        this.tw = e;
                        tw.ed = null;
                        // At most one child: that child, possibly null, takes the node's place,
                        // and the subtree is one level shorter.
                        if (global::Microsoft.VisualBasic.Information.IsNothing(tw.er))
                        {
                            e = tw.el;
                            h = true;
                        }
                        else if (global::Microsoft.VisualBasic.Information.IsNothing(tw.el))
                        {
                            e = tw.er;
                            h = true;
                        }
                        else
                        {
                            // Two children: DeleteDoMove finds the rightmost node of the left
                            // subtree, moves its data and chain position into this node and
                            // removes that node instead, so this node stays in the tree with its
                            // own child links.
                            DeleteDoMove(ref tw.el, ref h);
                            if (h)
                                DeleteDoBalanceRight(ref e, ref h);
                        }

                        tw = null;
                        break;
                    }
            }
        }

        /// <summary>
        /// Rebalances e after its right subtree lost a level. A balance of 1 becomes 0 and the
        /// whole subtree is shorter, so h stays true; 0 becomes -1 with the height kept, so h
        /// becomes false; -1 means the left side is two levels taller and must rotate. Example:
        /// deleting 3 from root 2 with children 1 and 3 takes the 0 case and leaves 2 at -1.
        /// </summary>
        void DeleteDoBalanceLeft(ref Element e, ref bool h)
        {
            switch (e.eb)
            {
                case 1:
                    {
                        e.eb = 0;
                        break;
                    }
                case 0:
                    {
                        e.eb = -1;
                        h = false;
                        break;
                    }

                case -1:
                    {
                        Element a;
                        a = e.el;
                        short c;
                        c = a.eb;
                        // Left child even or leaning left takes a single right rotation that makes
                        // a the root. If a was even the subtree keeps its height (e at -1, a at 1,
                        // h false); if a leaned left both become 0 and the subtree is one shorter,
                        // so h stays true.
                        switch ((c <= 0) ? 1 : 0)
                        {
                            case 1:
                                {
                                    e.el = a.er;
                                    a.er = e;
                                    switch ((c == 0) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                e.eb = -1;
                                                a.eb = 1;
                                                h = false;
                                                break;
                                            }
                                        default:
                                            {
                                                e.eb = 0;
                                                a.eb = 0;
                                                break;
                                            }
                                    }
                                    e = a;
                                    break;
                                }

                            // Left child leaning right takes a double rotation that lifts a's
                            // right child b; b's old balance d sets e and a, b ends at 0, and the
                            // subtree is one level shorter, so h stays true.
                            default:
                                {
                                    Element b;
                                    b = a.er;
                                    short d;
                                    d = b.eb;
                                    a.er = b.el;
                                    b.el = a;
                                    e.el = b.er;
                                    b.er = e;
                                    switch ((d == -1) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                e.eb = 1;
                                                break;
                                            }
                                        default:
                                            {
                                                e.eb = 0;
                                                break;
                                            }
                                    }
                                    switch ((d == 1) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                a.eb = -1;
                                                break;
                                            }
                                        default:
                                            {
                                                a.eb = 0;
                                                break;
                                            }
                                    }
                                    e = b;
                                    b.eb = 0;
                                    break;
                                }
                        }

                        break;
                    }

            }
        }

        /// <summary>
        /// Mirror of DeleteDoBalanceLeft for a left subtree that lost a level: -1 becomes 0 with h
        /// kept, 0 becomes 1 with h false, and 1 rotates through the right child a, singly when
        /// a.eb is 0 or 1 and doubly through a.el when it is -1.
        /// </summary>
        void DeleteDoBalanceRight(ref Element e, ref bool h)
        {
            switch (e.eb)
            {
                case -1:
                    {
                        e.eb = 0;
                        break;
                    }
                case 0:
                    {
                        e.eb = 1;
                        h = false;
                        break;
                    }

                case 1:
                    {
                        Element a;
                        a = e.er;
                        short c;
                        c = a.eb;
                        switch ((c >= 0) ? 1 : 0)
                        {
                            case 1:
                                {
                                    e.er = a.el;
                                    a.el = e;
                                    switch ((c == 0) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                e.eb = 1;
                                                a.eb = -1;
                                                h = false;
                                                break;
                                            }
                                        default:
                                            {
                                                e.eb = 0;
                                                a.eb = 0;
                                                break;
                                            }
                                    }
                                    e = a;
                                    break;
                                }

                            default:
                                {
                                    Element b;
                                    b = a.el;
                                    short d;
                                    d = b.eb;
                                    a.el = b.er;
                                    b.er = a;
                                    e.er = b.el;
                                    b.el = e;
                                    switch ((d == 1) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                e.eb = -1;
                                                break;
                                            }
                                        default:
                                            {
                                                e.eb = 0;
                                                break;
                                            }
                                    }
                                    switch ((d == -1) ? 1 : 0)
                                    {
                                        case 1:
                                            {
                                                a.eb = 1;
                                                break;
                                            }
                                        default:
                                            {
                                                a.eb = 0;
                                                break;
                                            }
                                    }
                                    e = b;
                                    b.eb = 0;
                                    break;
                                }
                        }

                        break;
                    }

            }
        }

        /// <summary>
        /// Unlinks e from the sorted chain by joining its neighbours to each other, and moves tt or
        /// tb inward when e was at an end. e's own ep and en are not cleared.
        /// </summary>
        void DeleteDoChainD(ref Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e.ep) == false)
            {
                e.ep.en = e.en;
            }
            else
            {
                this.tt = e.en;
            }

            if (global::Microsoft.VisualBasic.Information.IsNothing(e.en))
            {
                this.tb = e.ep;
                return;
            }

            e.en.ep = e.ep;
        }

        /// <summary>
        /// Makes the neighbours recorded in e.ep and e.en point at e, setting tt or tb when e has
        /// no neighbour on that side; used when a node takes over another node's place in the
        /// chain.
        /// </summary>
        void DeleteDoChainM(ref Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e.ep) == false)
            {
                e.ep.en = e;
            }
            else
            {
                this.tt = e;
            }

            if (global::Microsoft.VisualBasic.Information.IsNothing(e.en))
            {
                this.tb = e;
                return;
            }

            e.en.ep = e;
        }

        /// <summary>
        /// Walks right from the root of the deleted node's left subtree to its largest element, the
        /// predecessor, removes it from the tree, and passes h up so each node on that path can
        /// rebalance.
        /// </summary>
        void DeleteDoMove(ref Element e, ref bool h)
        {
            switch ((global::Microsoft.VisualBasic.Information.IsNothing(e.er) == false) ? 1 : 0)
            {
                case 1:
                    {
                        DeleteDoMove(ref e.er, ref h);
                        if (h)
                            DeleteDoBalanceLeft(ref e, ref h);
                        break;
                    }
                default:
                    {
                        // At the predecessor p, tw is the deleted node. DeleteDoChainD already
                        // made p's next link skip the deleted node, so copying p's data and links
                        // into tw and running DeleteDoChainM gives tw p's exact place in the
                        // chain. Example: deleting 2 from 1, 2, 3 copies 1's data into the node
                        // that held 2, whose links become ep null and en 3, and both 3.ep and tt
                        // then point to it.
                        tw.ed = e.ed;
                        tw.ep = e.ep;
                        tw.en = e.en;
                        DeleteDoChainM(ref tw);
                        // The predecessor node is now the one discarded, and its left child,
                        // possibly null, takes its place one level shorter.
                        this.tw = e;
                        e = e.el;
                        h = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Detaches the data and child links of every node, then resets all table state, leaving an
        /// empty table that accepts new adds.
        /// </summary>
        public void Dispose()
        {
            DisposeDo(ref tr);
            this.tr = null;
            this.tc = null;
            this.tw = null;
            this.tt = null;
            this.tb = null;
        }

        /// <summary>
        /// Post-order, so both subtrees are cleared before the ref to this node is nulled.
        /// </summary>
        void DisposeDo(ref Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false)
            {
                DisposeDo(ref e.el);
                DisposeDo(ref e.er);
                e.ed = null;
                e = null;
            }
        }

        /// <summary>
        /// True when the table holds no elements.
        /// </summary>
        public bool Empty()
        {
            return global::Microsoft.VisualBasic.Information.IsNothing(tr);
        }

        /// <summary>
        /// True when Find with the same comparison string returns an element; like Find, it moves
        /// tc.
        /// </summary>
        public bool Exists(ref Data f, string sq)
        {
            return global::Microsoft.VisualBasic.Information.IsNothing(Find(f, sq)) == false;
        }

        /// <summary>
        /// Returns the element chosen by sq and makes it current, or returns null. A string with
        /// '&lt;' picks the largest element below f, or at most f when it also has '='. Otherwise a
        /// string with '&gt;' picks the smallest above f, or at least f with '='. Any other string
        /// asks for an exact match. Example with 10, 20, 30: f 25 with '&lt;' gives 20, f 20 with
        /// '&lt;' gives 10, and f 20 with '&gt;=' gives 20.
        /// </summary>
        public Data Find(Data f, string sq)
        {
            var q = new Quality(sq);
            if (q.Less())
            {
                tc = null;
                FindLess(ref f, ref q, tr);
            }
            else if (q.Greater())
            {
                tc = null;
                FindGreater(ref f, ref q, tr);
            }
            else
            {
                this.tc = FindEqual(ref f, tr);
            }

            return GetData(ref tc);
        }

        /// <summary>
        /// Iterative search that returns the node comparing equal, or null when the walk falls off
        /// a leaf.
        /// </summary>
        Element FindEqual(ref Data f, Element e)
        {
            while (true)
            {
                if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false)
                {
                    switch (f.Compare(ref e.ed))
                    {
                        case -1:
                            {
                                e = e.el;
                                break;
                            }
                        case 1:
                            {
                                e = e.er;
                                break;
                            }
                        default:
                            {
                                return e;
                            }
                    }
                }
                else
                {
                    return e;
                }
            }
        }

        /// <summary>
        /// Stores in tc the smallest element above f, or equal to it when q has '='. The left
        /// subtree is searched first so a smaller qualifying value wins, and a non-null tc stops
        /// all remaining calls, which is why Find clears tc first.
        /// </summary>
        void FindGreater(ref Data f, ref Quality q, Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false && global::Microsoft.VisualBasic.Information.IsNothing(tc))
            {
                FindGreater(ref f, ref q, e.el);
                if (global::Microsoft.VisualBasic.Information.IsNothing(tc))
                {
                    switch (f.Compare(ref e.ed))
                    {
                        case -1:
                            {
                                this.tc = e;
                                break;
                            }
                        case 1:
                            {
                                FindGreater(ref f, ref q, e.er);
                                break;
                            }

                        default:
                            {
                                if (q.Equal() == false)
                                {
                                    FindGreater(ref f, ref q, e.er);
                                }
                                else
                                {
                                    this.tc = e;
                                }

                                break;
                            }

                    }
                }
            }
        }

        /// <summary>
        /// Mirror of FindGreater: searches the right subtree first, then takes this node when f
        /// sorts after it (or equals it with '='), and otherwise goes left, so the first hit is the
        /// largest qualifying element.
        /// </summary>
        void FindLess(ref Data f, ref Quality q, Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false && global::Microsoft.VisualBasic.Information.IsNothing(tc))
            {
                FindLess(ref f, ref q, e.er);
                if (global::Microsoft.VisualBasic.Information.IsNothing(tc))
                {
                    switch (f.Compare(ref e.ed))
                    {
                        case -1:
                            {
                                FindLess(ref f, ref q, e.el);
                                break;
                            }
                        case 1:
                            {
                                this.tc = e;
                                break;
                            }

                        default:
                            {
                                if (q.Equal() == false)
                                {
                                    FindLess(ref f, ref q, e.el);
                                }
                                else
                                {
                                    this.tc = e;
                                }

                                break;
                            }

                    }
                }
            }
        }

        /// <summary>
        /// Sets tc to the smallest element and returns its data; returns null when the table is
        /// empty.
        /// </summary>
        public Data First()
        {
            this.tc = null;
            FirstDo(tr);
            return GetData(ref tc);
        }

        /// <summary>
        /// Follows left links only; tc is set at the deepest left node, since every shallower call
        /// then finds tc already set.
        /// </summary>
        void FirstDo(Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false)
            {
                FirstDo(e.el);
                if (global::Microsoft.VisualBasic.Information.IsNothing(tc))
                    this.tc = e;
            }
        }

        /// <summary>
        /// Forward counterpart of Back that follows en; after the last element it returns null and
        /// stays there.
        /// </summary>
        public Data Fore()
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(tc) == false)
                this.tc = tc.en;
            return GetData(ref tc);
        }

        /// <summary>
        /// Null-tolerant read of an element's data, shared by every method that returns Data.
        /// </summary>
        Data GetData(ref Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e))
                return null;
            return e.ed;
        }

        /// <summary>
        /// Mirror of First: tc becomes the rightmost, largest element.
        /// </summary>
        public Data Last()
        {
            this.tc = null;
            LastDo(tr);
            return GetData(ref tc);
        }

        void LastDo(Element e)
        {
            if (global::Microsoft.VisualBasic.Information.IsNothing(e) == false)
            {
                LastDo(e.er);
                if (global::Microsoft.VisualBasic.Information.IsNothing(tc))
                    this.tc = e;
            }
        }

        /// <summary>
        /// Creates a new cursor at the head of the chain reading forward when fore is true, or at
        /// the tail reading backward otherwise; EOF is true at once for an empty table. Opening
        /// leaves tc alone.
        /// </summary>
        public void Open(bool fore, ref Cursor curs)
        {
            curs = new Cursor();
            switch (fore)
            {
                case false:
                    {
                        curs.addr = tb;
                        curs.direction = directionEnum.back;
                        break;
                    }
                case true:
                    {
                        curs.addr = tt;
                        curs.direction = directionEnum.fore;
                        break;
                    }
            }

            curs.EOF = global::Microsoft.VisualBasic.Information.IsNothing(curs.addr);
        }

        /// <summary>
        /// Returns the cursor's data in d, then steps to the next or previous element; d becomes
        /// null when called at EOF. Example with 1 and 2: a forward cursor reads 1 with EOF false,
        /// then 2 with EOF true.
        /// </summary>
        public void Read(ref Cursor curs, ref Data d)
        {
            d = GetData(ref curs.addr);
            if (curs.direction == directionEnum.fore)
            {
                if (global::Microsoft.VisualBasic.Information.IsNothing(curs.addr) == false)
                    curs.addr = curs.addr.en;
            }
            else if (curs.direction == directionEnum.back)
            {
                if (global::Microsoft.VisualBasic.Information.IsNothing(curs.addr) == false)
                    curs.addr = curs.addr.ep;
            }

            curs.EOF = global::Microsoft.VisualBasic.Information.IsNothing(curs.addr);
        }

        /// <summary>
        /// Stores d in the element that compares equal to it; the key is unchanged, so the tree
        /// order and the chain need no change. tc is left on that element.
        /// </summary>
        public void Replace(ref Data d)
        {
            Find(d, "=");
            // No equal element exists: the process is ended instead of d being inserted.
            if (global::Microsoft.VisualBasic.Information.IsNothing(tc))
            {
                ABEND("FatalError(Table.Replace)");
                return;
            }

            tc.ed = null;
            tc.ed = d;
        }

        /// <summary>
        /// When msg is not empty, shows it with the description of the Visual Basic Err object in a
        /// critical message box brought to the foreground, then kills the current process.
        /// </summary>
        private void ABEND(string msg)
        {
            if (msg != "")
                _ = global::Microsoft.VisualBasic.Interaction.MsgBox(msg + "\r\n" + global::Microsoft.VisualBasic.Information.Err().Description, global::Microsoft.VisualBasic.MsgBoxStyle.Critical | global::Microsoft.VisualBasic.MsgBoxStyle.MsgBoxSetForeground);
            global::System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }

    /// <summary>
    /// Parses a comparison string for Table.Find by checking with binary, case-sensitive comparison
    /// whether it contains '&lt;', '=' and '&gt;'. Order does not matter, so "&lt;=" and "=&lt;"
    /// mean the same.
    /// </summary>
    public sealed class Quality
    {
        readonly bool[] q;

        public Quality(string sq)
        {
            this.q = new bool[3];
            // InStr gives a 1-based position, or 0 when the character is absent, so each flag
            // simply means "contains".
            q[0] = global::Microsoft.VisualBasic.Strings.InStr(sq, "<", global::Microsoft.VisualBasic.CompareMethod.Binary) != 0;
            q[1] = global::Microsoft.VisualBasic.Strings.InStr(sq, "=", global::Microsoft.VisualBasic.CompareMethod.Binary) != 0;
            q[2] = global::Microsoft.VisualBasic.Strings.InStr(sq, ">", global::Microsoft.VisualBasic.CompareMethod.Binary) != 0;
        }

        public bool Less()
        {
            return q[0];
        }

        public bool Equal()
        {
            return q[1];
        }

        public bool Greater()
        {
            return q[2];
        }
    }

    /// <summary>
    /// Cursor reading direction: Read follows en for fore and ep for back, and does not move for
    /// any other value.
    /// </summary>
    public enum directionEnum
    {
        fore = 1,
        back = 2
    }
}
