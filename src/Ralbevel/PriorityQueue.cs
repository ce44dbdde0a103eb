/*
 * A binary min-heap kept in a list and ordered by a priority computed from each item, so Peek and
 * Take return an item with the lowest value. Add sifts a new item up; Take moves the last item to
 * the root and sifts it down. The priority function is called on every comparison, so the order
 * holds only while it gives each queued item the same value.
 */
using System;
using System.Collections.Generic;

namespace Ralbevel {
    public static class PriorityQueue {
        public static PriorityQueue<T> CreateComparingBy<T>(Func<T, double> priority) {
            return new PriorityQueue<T>(priority);
        }
    }

    // A binary min-heap: Peek and Take give the item with the lowest priority.
    public class PriorityQueue<T> {
        private readonly List<T> heap = new List<T>();
        private readonly Func<T, double> priority;

        public PriorityQueue(Func<T, double> priority) {
            this.priority = priority;
        }

        public bool IsEmpty {
            get { return heap.Count == 0; }
        }

        public void Add(T item) {
            heap.Add(item);
            int i = heap.Count - 1;
            while (i > 0) {
                // The parent of index i is (i - 1) / 2, so 3 and 4 both have parent 1. The <=
                // stops at equal priorities and leaves ties where they are.
                int parent = (i - 1) / 2;
                if (priority(heap[parent]) <= priority(heap[i])) {
                    break;
                }
                Swap(i, parent);
                i = parent;
            }
        }

        public T Peek() {
            if (IsEmpty) {
                throw new InvalidOperationException("The priority queue is empty");
            }
            return heap[0];
        }

        public T Take() {
            T first = Peek();
            // With one item, that item is copied onto itself and removed, leaving an empty list;
            // the loop then finds no children and returns.
            heap[0] = heap[heap.Count - 1];
            heap.RemoveAt(heap.Count - 1);
            int i = 0;
            while (true) {
                int smallest = i;
                // The children of i are 2i+1 and 2i+2, so 1 has 3 and 4. The smaller child is
                // swapped up while it beats the moved item.
                foreach (int child in new[] { 2 * i + 1, 2 * i + 2 }) {
                    if (child < heap.Count && priority(heap[child]) < priority(heap[smallest])) {
                        smallest = child;
                    }
                }
                if (smallest == i) {
                    return first;
                }
                Swap(i, smallest);
                i = smallest;
            }
        }

        private void Swap(int a, int b) {
            T tmp = heap[a];
            heap[a] = heap[b];
            heap[b] = tmp;
        }
    }
}
