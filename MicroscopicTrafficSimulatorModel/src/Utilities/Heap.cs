/*
 * Binary min-heap stored in a list, where the children of index i sit at 2i+1 and 2i+2 and no
 * parent key is greater than its children's keys. Push sifts a new entry up, and Pop moves the
 * last entry to the root and sifts it down, both in logarithmic time. Top reads the smallest entry
 * without removing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microscopic_Traffic_Simulator___Model.Utilities
{
    internal class Heap<TKey, TValue> where TKey : IComparable
    {
        private List<KeyValuePair<TKey, TValue>> list = new List<KeyValuePair<TKey, TValue>>();

        internal KeyValuePair<TKey, TValue> Top
        {
            // Reading Top or calling Pop on an empty heap throws from the list indexer.
            get { return list[0]; }
        }

        internal int Count
        {
            get { return list.Count; }
        }

        internal void Push(TKey key, TValue value)
        {
            list.Add(new KeyValuePair<TKey, TValue>(key, value));
            var child = list.Count - 1;
            while (child > 0)
            {
                // Stops once the entry is not smaller than its parent; pushing keys 5 then 3 swaps
                // 3 up to the root.
                if (list[child].Key.CompareTo(list[(child - 1) >> 1].Key) >= 0)
                    break;
                Swap(child, (child - 1) >> 1);
                child = (child - 1) >> 1;
            }
        }

        internal KeyValuePair<TKey, TValue> Pop()
        {
            var result = list[0];
            list[0] = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);

            var parent = 0;
            while (true)
            {
                bool shouldStopLooping = true;
                int child1 = (parent << 1) + 1;
                int child2 = (parent << 1) + 2;
                if (child2 < list.Count)
                {
                    // Picks the smaller child and swaps even when the keys are equal, so the
                    // parent moves down on ties too.
                    int child = list[child1].Key.CompareTo(list[child2].Key) > 0 ? child2 : child1;
                    if (list[parent].Key.CompareTo(list[child].Key) >= 0)
                    {
                        Swap(parent, child);
                        parent = child;
                        shouldStopLooping = false;
                    }
                }
                else if (child1 < list.Count)
                {
                    if (list[parent].Key.CompareTo(list[child1].Key) >= 0)
                    {
                        Swap(parent, child1);
                        parent = child1;
                        shouldStopLooping = false;
                    }
                }
                if (shouldStopLooping)
                    break;
            }

            return result;
        }

        internal void Clear()
        {
            list.Clear();
        }

        private void Swap(int index1, int index2)
        {
            var temp = list[index1];
            list[index1] = list[index2];
            list[index2] = temp;
        }
    }
}
