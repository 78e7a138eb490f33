using System;
using System.Collections.Generic;

namespace HelperLibrary
{
    /// <summary>
    /// A list that is also used as a first-in, first-out queue.
    /// </summary>
    public class ArrayList<T> : List<T>
    {
        /// <summary>Adds the item at the end.</summary>
        public void Enqueue(T item)
        {
            Add(item);
        }

        /// <summary>Removes and returns the first item; throws when the list is empty.</summary>
        public T Dequeue()
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("The queue is empty.");
            }

            T item = this[0];
            RemoveAt(0);
            return item;
        }
    }
}
