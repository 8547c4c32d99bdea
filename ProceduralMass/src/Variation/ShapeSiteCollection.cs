/*
 * Holds the sites around one vertex in a fixed four-slot array, each linked to its neighbours as a
 * circular list through Next and Prev. The initial count is the number of lines of the vertex's
 * shape, or four when it has none. Insert refuses when four sites are present and Remove refuses
 * when three are; otherwise they shift array slots, renumber Index and relink the neighbours. The
 * enumerator walks indices 0 to Count − 1 through the indexer.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ProceduralMass.Variation
{
    public class ShapeSiteCollection : IEnumerable<ShapeSite>
    {
        public int Count
        {
            get;
            protected set;
        }

        public ShapeVertex Vertex
        {
            get;
            protected set;
        }

        private ShapeSite[] _sites;

        internal ShapeSiteCollection(ShapeVertex vertex)
        {
            Vertex = vertex;
            Count = 4;
            _sites = new ShapeSite[4];
            if (vertex.Shape != null) Count = vertex.Shape.GetLines().Count;
            for (int i = 0; i < Count; i++)
                _sites[i] = new ShapeSite(this, i);
            // Closes the ring: with three sites, site 0's Prev is site 2 and site 2's Next is site
            // 0.
            for (int i = 0; i < Count; i++)
            {
                _sites[i].Next = _sites[(i + 1) % Count];
                _sites[i].Prev = _sites[(i + Count - 1) % Count];
            }
        }

        public ShapeSite this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException();
                return _sites[index];
            }
        }

        /// <summary>
        /// 在指定位置插入一个Site
        /// </summary>
        public ShapeSite Insert(int index)
        {
            int i, pos;
            // Returns null when four sites are already present or the index is outside 0..3.
            if (Count == 4 || index < 0 || index > 3)
                return null;
            ShapeSite result = new ShapeSite(this, index);
            // Shifts the sites at index and above up by one slot, renumbering each one.
            for (i = 2; i >= index; i--)
            {
                _sites[i + 1] = _sites[i];
                _sites[i + 1].Index = i + 1;
            }
            _sites[index] = result;
            pos = index - 1;
            // & 3 wraps indices onto the four slots, so −1 becomes 3. For example, inserting at 0
            // into [s0, s1, s2] gives [new, s0, s1, s2], with new.Prev set to slot 3 (s2) and
            // new.Next set to s0.
            result.Next = _sites[(++index) & 3];
            _sites[index & 3].Prev = result;
            _sites[pos & 3].Next = result;
            result.Prev = _sites[pos & 3];
            Count++;
            return result;
        }

        /// <summary>
        /// 删除指定位置的Site
        /// </summary>
        public bool Remove(int index)
        {
            int pos;
            // Returns false unless four sites are present and the index is within 0..3, and a site
            // that still has edges is kept.
            if (Count == 3 || index < 0 || index > 3)
                return false;
            if (_sites[index].Edges.Count > 0) return false;
            for (int i = index; i < 3; i++)
            {
                _sites[i] = _sites[i + 1];
                _sites[i].Index = i;
            }
            _sites[3] = null;
            // After the shift three sites remain, so the predecessor slot wraps to 2 when removing
            // the first or last site, and removing the last makes slot 0 the successor. For
            // example, removing 0 from [s0, s1, s2, s3] leaves [s1, s2, s3] with s3.Next = s1.
            if (index == 3 || index == 0) pos = 2; else pos = index - 1;
            if (index == 3) index = 0;
            _sites[pos & 3].Next = _sites[index];
            _sites[index].Prev = _sites[pos & 3];
            Count--;
            return true;
        }

        /// <summary>
        /// 删除指定的Site
        /// </summary>
        public bool Remove(ShapeSite site)
        {
            if (Count == 3) return false;
            // Searches all four slots by reference; a site not in the collection returns false.
            for (int i = 0; i < 4; i++)
                if (_sites[i] == site) return Remove(i);
            return false;
        }

        #region Enumerable Members

        public IEnumerator<ShapeSite> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Enumerator Class

        public class Enumerator : IEnumerator<ShapeSite>
        {
            private ShapeSiteCollection _collection;
            private int index;

            internal Enumerator(ShapeSiteCollection collection)
            {
                _collection = collection;
                index = -1;
            }

            #region IEnumerator<ShapeSite> Members

            public ShapeSite Current
            {
                // Goes through the indexer, so reading before the first MoveNext or after the end
                // throws ArgumentOutOfRangeException.
                get { return _collection[index]; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                // After Dispose the enumerator holds no collection and cannot be used again.
                _collection = null;
                index = -1;
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                index++;
                // Count is read on each step, so sites inserted or removed during enumeration
                // change what is visited.
                return index < _collection.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            #endregion
        }

        #endregion
    }
}
