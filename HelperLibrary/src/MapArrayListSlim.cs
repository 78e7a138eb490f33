using System.Collections.Generic;
using System.Threading;

namespace HelperLibrary
{
    /// <summary>
    /// A map kept as an array sorted by key, guarded by a slim reader/writer lock.
    /// BinarySearch and the indexer take the read lock themselves. BinaryAdd takes the write
    /// lock; callers may already hold it (ArrayLock), since the lock allows recursion.
    /// </summary>
    public class MapArrayListSlim<TKey, TValue>
    {
        private readonly List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();
        private readonly IComparer<TKey> comparer = Comparer<TKey>.Default;
        private readonly ReaderWriterLockSlim arrayLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <param name="uniqueKeys">When true, adding a key that is already present replaces its value.</param>
        /// <param name="millisecondsTimeout">How long callers wait for ArrayLock.</param>
        public MapArrayListSlim(bool uniqueKeys, int millisecondsTimeout)
        {
            UniqueKeys = uniqueKeys;
            MillisecondsTimeout = millisecondsTimeout;
        }

        public bool UniqueKeys { get; private set; }

        /// <summary>The time, in milliseconds, callers wait when they take ArrayLock.</summary>
        public int MillisecondsTimeout { get; private set; }

        /// <summary>The lock guarding the array.</summary>
        public ReaderWriterLockSlim ArrayLock
        {
            get { return arrayLock; }
        }

        /// <summary>The key and value at the index, in key order.</summary>
        public KeyValuePair<TKey, TValue> this[int index]
        {
            get
            {
                arrayLock.EnterReadLock();
                try
                {
                    return items[index];
                }
                finally
                {
                    arrayLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns the index of the key, or a negative number (the bitwise complement of the index
        /// where it would be inserted) when it is not present.
        /// </summary>
        public int BinarySearch(TKey key)
        {
            arrayLock.EnterReadLock();
            try
            {
                return Search(key);
            }
            finally
            {
                arrayLock.ExitReadLock();
            }
        }

        /// <summary>Inserts the key and value at their sorted place.</summary>
        public void BinaryAdd(TKey key, TValue value)
        {
            arrayLock.EnterWriteLock();
            try
            {
                int idx = Search(key);
                if (idx >= 0)
                {
                    if (UniqueKeys)
                    {
                        items[idx] = new KeyValuePair<TKey, TValue>(key, value);
                        return;
                    }
                    // Equal keys go after the ones already there.
                    while (idx < items.Count && comparer.Compare(items[idx].Key, key) == 0)
                    {
                        idx++;
                    }
                }
                else
                {
                    idx = ~idx;
                }
                items.Insert(idx, new KeyValuePair<TKey, TValue>(key, value));
            }
            finally
            {
                arrayLock.ExitWriteLock();
            }
        }

        private int Search(TKey key)
        {
            int lo = 0;
            int hi = items.Count - 1;
            while (lo <= hi)
            {
                int mid = lo + ((hi - lo) >> 1);
                int c = comparer.Compare(items[mid].Key, key);
                if (c == 0)
                {
                    return mid;
                }
                if (c < 0)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return ~lo;
        }
    }
}
