/*
 * Picks items at random with chances in proportion to their weights, by keeping running totals of
 * the weights and binary-searching them.
 */
using System;
using System.Collections.Generic;

namespace Ralbevel {
    // Items picked at random, each with a chance in proportion to its weight.
    public class WeightedList<T> {
        private readonly List<T> items = new List<T>();
        private readonly List<double> cumulativeWeights = new List<double>();
        private double totalWeight;

        public void Add(double weight, T item) {
            if (weight <= 0) {
                return;
            }
            totalWeight += weight;
            items.Add(item);
            cumulativeWeights.Add(totalWeight);
        }

        public T GetRandomElement(Random random) {
            if (items.Count == 0) {
                throw new InvalidOperationException("The weighted list is empty");
            }
            double target = random.NextDouble() * totalWeight;
            int index = cumulativeWeights.BinarySearch(target);
            // With weights 2 and 3, the totals are 2 and 5. A target of 1.2 is not found and
            // ~index gives 0, while 3.7 gives 1. An exact 2.0 is found at 0 and moves on to 1,
            // since the first item covers [0, 2).
            index = index < 0 ? ~index : index + 1;
            return items[Math.Min(index, items.Count - 1)];
        }
    }
}
