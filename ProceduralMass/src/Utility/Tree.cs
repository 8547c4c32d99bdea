/*
 * Generic ordered tree in which each node is itself the list of its children. The IList members
 * edit a private child list, and on each edit they also update each child's Parent, PrevNode and
 * NextNode links to match its position. A node can sit under one parent only: the insert methods
 * refuse a node that is still linked, or that is this tree's root, so they cannot form a cycle.
 * foreach and CopyTo follow the static Traversal setting, which is shared by all trees of the same
 * TNode. OneLevel yields the direct children; DepthFirst and BreathFirst yield the whole subtree,
 * starting with the node itself. The enumerators walk the sibling links rather than the child
 * list, so those links must stay consistent, while Find, Exists, ForEach and similar helpers
 * always recurse in preorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProceduralMass.Utility
{
    /// <summary>
    /// Count, the indexer and IndexOf always refer to direct children; only enumeration and CopyTo
    /// change meaning with Traversal.
    /// </summary>
    public class Tree<TNode> : IList<Tree<TNode>>
    {
        public TNode Value { get; protected set; }
        public Tree<TNode> Parent { get; protected set; }

        /// <summary>
        /// Direct children in order; each entry's PrevNode and NextNode must point to its
        /// neighbours in this list.
        /// </summary>
        protected List<Tree<TNode>> ChildNodes = new List<Tree<TNode>>();

        public Tree(TNode value)
        {
            // Each node must carry a value; null throws ArgumentNullException.
            if (value == null)
            {
                throw new ArgumentNullException();
            }
            Value = value;
        }

        /// <summary>
        /// Deep-copies the child structure but shares the same Value objects. Children are added
        /// through Add, so their Parent, PrevNode and NextNode are set as in any other tree.
        /// </summary>
        public Tree(Tree<TNode> tree)
        {
            // The recursion builds each clone's children before the clone returns. Each clone is
            // fresh and unattached, so it always passes Add's checks and is linked after the
            // previous clone.
            foreach (Tree<TNode> child in tree.ChildNodes)
            {
                this.Add(new Tree<TNode>(child));
            }
            this.Value = tree.Value;
        }

        #region IList<Tree<TNode>> Members
        public int IndexOf(Tree<TNode> item)
        {
            return ChildNodes.IndexOf(item);
        }

        public void Insert(int index, Tree<TNode> item)
        {
            // Rejects a node that is still attached somewhere (Parent or a sibling link set), and
            // rejects this tree's root. Together these rule out every ancestor, this node
            // included: an ancestor below the root has a Parent, and the topmost one is caught by
            // the Root check, so no cycle can form.
            if (item.Parent != null || item.NextNode != null || item.PrevNode != null || this.Root == item)
            {
                throw new ArgumentException();
            }
            ChildNodes.Insert(index, item);
            item.Parent = this;

            // Example: inserting X at 1 into [A, B] gives [A, X, B]. X.Prev = A and A.Next = X;
            // then, since 1 < 2, X.Next = B and B.Prev = X. At either end of the list, one of the
            // two links stays null.
            if (index > 0)
            {
                item.PrevNode = ChildNodes[index - 1];
                item.PrevNode.NextNode = item;
            }
            if (index < ChildNodes.Count - 1)
            {
                item.NextNode = ChildNodes[index + 1];
                item.NextNode.PrevNode = item;
            }
        }

        public void RemoveAt(int index)
        {
            // Only the child itself is detached; its own children stay under it, so it can be
            // reattached as a whole subtree.
            Tree<TNode> item = ChildNodes[index];
            ChildNodes.RemoveAt(index);
            item.Parent = null;
            // The removed node's neighbours are joined to each other before its own links are
            // cleared.
            if (item.PrevNode != null)
            {
                item.PrevNode.NextNode = item.NextNode;
            }
            if (item.NextNode != null)
            {
                item.NextNode.PrevNode = item.PrevNode;
            }
            item.PrevNode = null;
            item.NextNode = null;
        }

        /// <summary>
        /// REmove Sub Tree At
        /// </summary>
        public void RemoveSubTreeAt(int index)
        {
            Tree<TNode> item = ChildNodes[index];
            // Unlike RemoveAt, every descendant is unlinked first, recursively, so the removed
            // node and all nodes below it end up as separate childless nodes.
            ChildNodes[index].ClearSubTree();
            ChildNodes.RemoveAt(index);
            item.Parent = null;
            if (item.PrevNode != null)
            {
                item.PrevNode.NextNode = item.NextNode;
            }
            if (item.NextNode != null)
            {
                item.NextNode.PrevNode = item.PrevNode;
            }
            item.PrevNode = null;
            item.NextNode = null;
        }
        
        public Tree<TNode> this[int index]
        {
            get
            {
                return ChildNodes[index];
            }
            set
            {
                // Same checks as Insert. The old occupant is unlinked first but keeps its own
                // children.
                if (value.Parent != null || value.NextNode != null || value.PrevNode != null || this.Root == value)
                {
                    throw new ArgumentException();
                }
                ChildNodes[index].Parent = null;
                ChildNodes[index].NextNode = null;
                ChildNodes[index].PrevNode = null;
                ChildNodes[index] = value;
                value.Parent = this;
                // The new value is linked to the entries at index - 1 and index + 1, which also
                // replaces their links that pointed to the old occupant.
                if (index > 0)
                {
                    value.PrevNode = ChildNodes[index - 1];
                    value.PrevNode.NextNode = value;
                }
                if (index < ChildNodes.Count - 1)
                {
                    value.NextNode = ChildNodes[index + 1];
                    value.NextNode.PrevNode = value;
                }
            }
        }
        #endregion

        #region ICollection<Tree<TNode>> Members
        public void Add(Tree<TNode> item)
        {
            if (item.Parent != null || item.NextNode != null || item.PrevNode != null || this.Root == item)
            {
                throw new ArgumentException();
            }
            // count is read before adding, so it equals the new item's index, and the previous
            // last child, if any, becomes its PrevNode; NextNode stays null.
            int count = ChildNodes.Count;
            ChildNodes.Add(item);
            item.Parent = this;
            if (count > 0)
            {
                item.PrevNode = ChildNodes[count - 1];
                item.PrevNode.NextNode = item;
            }
        }

        /// <summary>
        /// Clear the content of this Tree
        /// </summary>
        public void Clear()
        {
            // Only direct children are unlinked; each keeps its own subtree.
            foreach(Tree<TNode> tn in ChildNodes)
            {
                tn.Parent = null;
                tn.PrevNode = null;
                tn.NextNode = null;
            }
            ChildNodes.Clear();
        }

        /// <summary>
        /// Clear the content of Whole Sub Tree
        /// </summary>
        public void ClearSubTree()
        {
            // Descendants are unlinked before the child itself, so after the call every node that
            // was below this one is a childless root.
            foreach (Tree<TNode> tn in ChildNodes)
            {
                tn.ClearSubTree();
                tn.Parent = null;
                tn.PrevNode = null;
                tn.NextNode = null;
            }
            ChildNodes.Clear();
        }

        /// <summary>
        /// Contains
        /// </summary>
        public bool Contains(Tree<TNode> item)
        {
            // Checks direct children only; ContainsSubTree searches deeper.
            return ChildNodes.Contains(item);
        }

        /// <summary>
        /// Contains sub tree
        /// </summary>
        public bool ContainsSubTree(Tree<TNode> item)
        {
            // Searches descendants at every depth but not this node itself, returning at the first
            // match in preorder.
            foreach (Tree<TNode> tree in ChildNodes)
            {
                if (tree == item)
                {
                    return true;
                }
                if (tree.ContainsSubTree(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copy to
        /// </summary>
        public void CopyTo(Tree<TNode>[] array, int arrayIndex)
        {
            // OneLevel, the default, copies only the direct children via List.CopyTo. The other
            // modes write the whole subtree, this node first, in enumeration order.
            switch(Tree<TNode>.Traversal)
            {
                case TraversalMode.DepthFirst:
                case TraversalMode.BreathFirst:
                    if (array == null)
                    {
                        throw new ArgumentNullException();
                    }
                    if (arrayIndex < 0 || arrayIndex > array.Length)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    // The array needs room for CountSubTree entries. For example, a root with two
                    // leaf children needs 3 slots, though Count reports 2.
                    if (array.Length - arrayIndex < CountSubTree)
                    {
                        throw new ArgumentException();
                    }
                    foreach (Tree<TNode> item in this)
                    {
                        array[arrayIndex++] = item;
                    }
                    break;
                default:
                    ChildNodes.CopyTo(array, arrayIndex);
                    break;
            }
        }

        public int Count
        {
            get { return ChildNodes.Count; }
        }

        /// <summary>
        /// Count all nodes in whole sub tree
        /// </summary>
        public int CountSubTree
        {
            get
            {
                // Starts at 1 for this node: a leaf counts 1, and a root with two leaf children
                // counts 3.
                int count = 1;
                foreach (Tree<TNode> node in ChildNodes)
                {
                    count += node.CountSubTree;
                }
                return count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Tree<TNode> item)
        {
            // List.Remove takes the first occurrence. false means the item is not a direct child,
            // and nothing is changed.
            if (ChildNodes.Remove(item))
            {
                item.Parent = null;
                if (item.PrevNode != null)
                {
                    item.PrevNode.NextNode = item.NextNode;
                }
                if (item.NextNode != null)
                {
                    item.NextNode.PrevNode = item.PrevNode;
                }
                item.PrevNode = null;
                item.NextNode = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// remove the sub tree
        /// </summary>
        public bool RemoveSubTree(Tree<TNode> item)
        {
            // Works like Remove, but the removed node's whole subtree is also taken apart through
            // ClearSubTree.
            if (ChildNodes.Remove(item))
            {
                item.ClearSubTree();
                item.Parent = null;
                if (item.PrevNode != null)
                {
                    item.PrevNode.NextNode = item.NextNode;
                }
                if (item.NextNode != null)
                {
                    item.NextNode.PrevNode = item.PrevNode;
                }
                item.PrevNode = null;
                item.NextNode = null;
                return true;
            }
            return false;
        }
        #endregion

        #region IEnumerable<Tree<TNode>> Members
        public IEnumerator<Tree<TNode>> GetEnumerator()
        {
            // The mode is read once here, so changing Traversal during a foreach affects only
            // later enumerators, not the one already returned.
            switch (Tree<TNode>.Traversal)
            {
                case TraversalMode.DepthFirst:
                    return new DepthFirstEnumerator(this);
                case TraversalMode.BreathFirst:
                    return new BreadthFirstEnumerator(this);
                default:
                    return ChildNodes.GetEnumerator();
            }
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            switch (Tree<TNode>.Traversal)
            {
                case TraversalMode.DepthFirst:
                    return new DepthFirstEnumerator(this);
                case TraversalMode.BreathFirst:
                    return new BreadthFirstEnumerator(this);
                default:
                    return ChildNodes.GetEnumerator();
            }
        }

        #endregion

        /// <summary>
        /// Add all the node from the collection, to the end of current child collection.
        /// </summary>
        public void AddRange(IEnumerable<Tree<TNode>> collection)
        {
            // Every node is checked before any is added, so one bad entry leaves the children
            // unchanged. Only Parent and the root are tested, not sibling links.
            foreach (Tree<TNode> node in collection)
            {
                if (node.Parent != null || this.Root == node)
                {
                    throw new ArgumentException();
                }
            }
            // Example: children [A] plus [X, Y] gives X.Prev = A, A.Next = X, Y.Prev = X and
            // X.Next = Y.
            Tree<TNode> lastTree = ChildNodes.Count > 0 ? ChildNodes.Last() : null;
            ChildNodes.AddRange(collection);
            foreach (Tree<TNode> node in collection)
            {
                node.Parent = this;
                node.PrevNode = lastTree;
                if (lastTree != null) lastTree.NextNode = node;
                lastTree = node;
            }
        }

        /// <summary>
        /// Insert from index
        /// </summary>
        public void InsertRange(int index, IEnumerable<Tree<TNode>> collection)
        {
            foreach (Tree<TNode> node in collection)
            {
                if (node.Parent != null || this.Root == node)
                {
                    throw new ArgumentException();
                }
            }
            // The neighbours are captured before the list shifts. Example: [A, B] with [X, Y]
            // inserted at 1 gives previous A and next B; the loop chains A to X to Y, and the last
            // two lines join Y to B. With an empty collection, A and B are simply relinked to each
            // other.
            Tree<TNode> previousTree = index > 0 ? ChildNodes[index - 1] : null;
            Tree<TNode> nextTree = index < ChildNodes.Count ? ChildNodes[index] : null;
            ChildNodes.InsertRange(index, collection);
            foreach (Tree<TNode> node in collection)
            {
                node.Parent = this;
                node.PrevNode = previousTree;
                if (previousTree != null) previousTree.NextNode = node;
                previousTree = node;
            }
            if (previousTree != null) previousTree.NextNode = nextTree;
            if (nextTree != null) nextTree.PrevNode = previousTree;
        }

        /// <summary>
        /// remove range from the list
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            if (index < 0 || index + count > ChildNodes.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            // The first index entries are skipped, then the next count entries are unlinked before
            // the list removal.
            IEnumerator<Tree<TNode>> enumerator = ChildNodes.GetEnumerator();
            for (int i = 0; i < index; i++) enumerator.MoveNext();
            for (int i = 0; i < count; i++)
            {
                enumerator.MoveNext();
                enumerator.Current.Parent = null;
                enumerator.Current.PrevNode = null;
                enumerator.Current.NextNode = null;
            }
            ChildNodes.RemoveRange(index, count);

            // The entries that are now adjacent at index are joined. Example: [A, B, C, D] with
            // (1, 2) unlinks B and C, leaving [A, D] with A.Next = D and D.Prev = A.
            Tree<TNode> previousTree = index > 0 ? ChildNodes[index - 1] : null;
            Tree<TNode> nextTree = index < ChildNodes.Count ? ChildNodes[index] : null;
            if (previousTree != null) previousTree.NextNode = nextTree;
            if (nextTree != null) nextTree.PrevNode = previousTree;
        }

        /// <summary>
        /// remove range from sub tree
        /// </summary>
        public void RemoveRangeSubTree(int index, int count)
        {
            if (index < 0 || index + count > ChildNodes.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Works like RemoveRange, but each removed child's subtree is taken apart first.
            IEnumerator<Tree<TNode>> enumerator = ChildNodes.GetEnumerator();
            for (int i = 0; i < index; i++) enumerator.MoveNext();
            for (int i = 0; i < count; i++)
            {
                enumerator.MoveNext();
                enumerator.Current.ClearSubTree();
                enumerator.Current.Parent = null;
                enumerator.Current.PrevNode = null;
                enumerator.Current.NextNode = null;
            }
            ChildNodes.RemoveRange(index, count);

            Tree<TNode> previousTree = index > 0 ? ChildNodes[index - 1] : null;
            Tree<TNode> nextTree = index < ChildNodes.Count ? ChildNodes[index] : null;
            if (previousTree != null) previousTree.NextNode = nextTree;
            if (nextTree != null) nextTree.PrevNode = previousTree;
        }

        /// <summary>
        /// Null for a leaf. The enumerators start their sibling walk from FirstNode or LastNode.
        /// </summary>
        public Tree<TNode> FirstNode
        {
            get
            {
                if (ChildNodes.Count > 0) return ChildNodes.First();
                else return null;
            }
        }

        public Tree<TNode> LastNode
        {
            get
            {
                if (ChildNodes.Count > 0) return ChildNodes.Last();
                else return null;
            }
        }

        /// <summary>
        /// -1 for a root; otherwise found by a linear search of the parent's child list.
        /// </summary>
        public int Index
        {
            get
            {
                if (Parent == null) return -1;
                else return this.Parent.IndexOf(this);
            }
        }

        public Tree<TNode> PrevNode { get; protected set; }
        public Tree<TNode> NextNode { get; protected set; }
        /// <summary>
        /// A leaf has Height 1; each level adds one on top of the tallest child.
        /// </summary>
        public int Height
        {
            get
            {
                int maxHeight = 0;
                int h;
                foreach (Tree<TNode> tree in ChildNodes)
                {
                    h = tree.Height;
                    if (h > maxHeight) maxHeight = h;
                }
                return maxHeight + 1;
            }
        }
        /// <summary>
        /// Counts the Parent steps up to the root: 0 for a root, 1 for its children.
        /// </summary>
        public int Depth
        {
            get
            {
                int depth = 0;
                Tree<TNode> node = this;
                while (node.Parent != null)
                {
                    node = node.Parent;
                    depth++;
                }
                return depth;
            }
        }
        public bool IsLeaf { get { return ChildNodes.Count == 0; } }
        public bool IsRoot { get { return Parent == null; } }

        /// <summary>
        /// Follows Parent links to the top; a detached node is its own root.
        /// </summary>
        public Tree<TNode> Root
        {
            get
            {
                Tree<TNode> r = this;
                while (r.Parent != null)
                {
                    r = r.Parent;
                }
                return r;
            }
        }

        /// <summary>
        /// Shows the value followed by the number of direct children, for example "X(3)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1})", Value.ToString(), ChildNodes.Count);
        }

        /// <summary>
        /// Preorder, this node first, stopping at the first match. Like Find, FindAll, ForEach and
        /// TrueForAll, it ignores Traversal.
        /// </summary>
        public bool Exists(Predicate<Tree<TNode>> match)
        {
            if(match(this)) return true;
            foreach(Tree<TNode> child in ChildNodes)
            {
                if(child.Exists(match)) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first match in preorder, or null.
        /// </summary>
        public Tree<TNode> Find(Predicate<Tree<TNode>> match)
        {
            if (match(this)) return this;
            Tree<TNode> result;
            foreach (Tree<TNode> child in ChildNodes)
            {
                result = child.Find(match);
                if (result != null) return result;
            }
            return null;
        }

        public List<Tree<TNode>> FindAll(Predicate<Tree<TNode>> match)
        {
            List<Tree<TNode>> result = new List<Tree<TNode>>();
            FindAll(match, result);
            return result;
        }

        /// <summary>
        /// Fills one shared list, so the results come out in preorder.
        /// </summary>
        void FindAll(Predicate<Tree<TNode>> match, List<Tree<TNode>> result)
        {
            if (match(this)) result.Add(this);            
            foreach (Tree<TNode> child in ChildNodes)
            {
                child.FindAll(match, result);
            }
        }

        public void ForEach(Action<Tree<TNode>> action)
        {
            action(this);
            foreach (Tree<TNode> child in ChildNodes)
            {
                child.ForEach(action);
            }
        }

        public bool TrueForAll(Predicate<Tree<TNode>> match)
        {
            if (!match(this)) return false;
            foreach (Tree<TNode> child in ChildNodes)
            {
                if (!child.TrueForAll(match)) return false;
            }
            return true;
        }

        /// <summary>
        /// OneLevel is the default value, 0, of Traversal.
        /// </summary>
        public enum TraversalMode
        {
            OneLevel,
            DepthFirst,
            BreathFirst,
        }

        /// <summary>
        /// Static, so one setting is shared by every Tree of the same TNode, subclasses such as
        /// ShapeTreeNode included; callers set it right before each foreach.
        /// </summary>
        public static TraversalMode Traversal { get; set; }

        /// <summary>
        /// Preorder walk with an explicit stack whose top is always Current.
        /// </summary>
        public class DepthFirstEnumerator : IEnumerator<Tree<TNode>>
        {
            Tree<TNode> Tree;
            /// <summary>
            /// The stack is empty before the first MoveNext, so Current, which uses Stack.Peek,
            /// throws until MoveNext has been called.
            /// </summary>
            bool FirstTime = true;
            Stack<Tree<TNode>> TreeNodeStack = new Stack<Tree<TNode>>();
            internal DepthFirstEnumerator(Tree<TNode> tree)
            {
                this.Tree = tree;
            }

            #region IEnumerator<Tree<TNode>> Members
            public Tree<TNode> Current
            {
                get { return TreeNodeStack.Peek(); }
            }
            #endregion

            #region IDisposable Members
            /// <summary>
            /// Leaves FirstTime false and the stack empty, so any later MoveNext returns false.
            /// </summary>
            public void Dispose()
            {
                Tree = null;
                TreeNodeStack.Clear();
                FirstTime = false;
            }
            #endregion

            #region IEnumerator Members
            object System.Collections.IEnumerator.Current
            {
                get { return (Tree<TNode>)Current; }
            }

            /// <summary>
            /// The first call yields the start node. Each later call pops Current and pushes its
            /// children from last to first, leaving the first child on top; popping a leaf just
            /// uncovers the next pending sibling. Trace for R with children A and B, where A has
            /// child C: R, A, C, B, then false.
            /// </summary>
            public bool MoveNext()
            {
                if (FirstTime)
                {
                    TreeNodeStack.Push(Tree);
                    FirstTime = false;
                    return true;
                }
                if (TreeNodeStack.Count == 0) return false;
                Tree<TNode> current = TreeNodeStack.Pop();
                current = current.LastNode;
                while(current != null)
                {
                    TreeNodeStack.Push(current);
                    current = current.PrevNode;
                }
                return TreeNodeStack.Count > 0;
            }

            public void Reset()
            {
                TreeNodeStack.Clear();
                FirstTime = true;
            }
            #endregion
        }

        /// <summary>
        /// Level-order walk with a queue whose head is always Current.
        /// </summary>
        public class BreadthFirstEnumerator : IEnumerator<Tree<TNode>>
        {
            Tree<TNode> Tree;
            bool FirstTime = true;
            Queue<Tree<TNode>> TreeNodeQueue = new Queue<Tree<TNode>>();
            internal BreadthFirstEnumerator(Tree<TNode> tree)
            {
                this.Tree = tree;
            }

            #region IEnumerator<Tree<TNode>> Members
            public Tree<TNode> Current
            {
                get { return TreeNodeQueue.Peek(); }
            }
            #endregion

            #region IDisposable Members
            public void Dispose()
            {
                Tree = null;
                TreeNodeQueue.Clear();
                FirstTime = false;
            }
            #endregion

            #region IEnumerator Members
            object System.Collections.IEnumerator.Current
            {
                get { return (Tree<TNode>)Current; }
            }

            /// <summary>
            /// Each later call dequeues Current and enqueues its children from first to last. Trace
            /// for R with children A and B, where A has child C: R, A, B, C, then false.
            /// </summary>
            public bool MoveNext()
            {
                if (FirstTime)
                {
                    TreeNodeQueue.Enqueue(Tree);
                    FirstTime = false;
                    return true;
                }
                if (TreeNodeQueue.Count == 0) return false;
                Tree<TNode> current = TreeNodeQueue.Dequeue();
                current = current.FirstNode;
                while (current != null)
                {
                    TreeNodeQueue.Enqueue(current);
                    current = current.NextNode;
                }
                return TreeNodeQueue.Count > 0;
            }

            public void Reset()
            {
                TreeNodeQueue.Clear();
                FirstTime = true;
            }
            #endregion
        }
    }
}
