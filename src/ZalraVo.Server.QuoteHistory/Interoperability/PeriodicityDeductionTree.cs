/*
 * Arranges periodicities into a forest in which each periodicity points to the one it is derived
 * from, with Periodicity.None marking roots. It answers queries on roots, children and the path up
 * to a root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalraVo.BusinessObjects;

namespace ZalraVo.Server.QuoteHistory.Interoperability
{
    public class PeriodicityDeductionTree
    {
        private readonly Dictionary<Periodicity, Periodicity> tree;

        public PeriodicityDeductionTree(IEnumerable<Periodicity> periodicities)
        {
            tree = new Dictionary<Periodicity, Periodicity>();
            var sorted = periodicities.ToArray();
            Array.Sort(sorted);

            // Walks from the last periodicity in sort order to the first, and each one takes as
            // parent the closest earlier one it can be derived from. For sorted [a, b, c], c tests
            // b, then a, and takes the first match. Duplicate periodicities make Add throw.
            for (var i = sorted.Length - 1; i >= 0; i--)
            {
                var child = sorted[i];
                var parentFound = false;

                for (var j = i - 1; j >= 0; j--)
                {
                    var candidateParent = sorted[j];
                    if (!child.CanBeDerivedFrom(candidateParent))
                        continue;

                    tree.Add(child, candidateParent);
                    parentFound = true;
                    break;
                }

                if (!parentFound)
                    tree.Add(child, Periodicity.None);
            }
        }

        public IDictionary<Periodicity, Periodicity> Items
        {
            get { return tree; }
        }

        public IEnumerable<Periodicity> Roots
        {
            get
            {
                return tree.Where(item => item.Value == Periodicity.None)
                    .Select(item => item.Key);
            }
        }


        public IEnumerable<Periodicity> GetChildren(Periodicity parent)
        {
            if (!tree.ContainsKey(parent))
                throw new ArgumentOutOfRangeException("parent", "Deduction tree doesn't contain such periodicity");

            return tree.Where(edge => edge.Value == parent)
                .Select(x => x.Key);
        }


        /// <summary>
        /// This is an iterator, so the missing-key check and the walk run only when the result is
        /// enumerated. It yields startFrom first and then each parent until it reaches a root.
        /// </summary>
        public IEnumerable<Periodicity> GetPathToRoot(Periodicity startFrom)
        {
            if (!tree.ContainsKey(startFrom))
                throw new ArgumentOutOfRangeException("startFrom", "Deduction tree doesn't contain such periodicity");

            var current = startFrom;

            while (current != Periodicity.None)
            {
                yield return current;
                current = tree[current];
            }
        }
    }
}
