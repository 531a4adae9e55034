// Stand-in for KdTree.KdTree<TKey, TValue> (KdTree package): a k-d tree with add, remove and nearest-neighbour search.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace KdTree
{
    public class KdTreeNode<TKey, TValue>
    {
        public KdTreeNode(TKey[] point, TValue value)
        {
            Point = point;
            Value = value;
        }

        public TKey[] Point { get; }
        public TValue Value { get; }

        internal KdTreeNode<TKey, TValue> Left;
        internal KdTreeNode<TKey, TValue> Right;
    }

    public class KdTree<TKey, TValue> : IEnumerable<KdTreeNode<TKey, TValue>>
    {
        private readonly int dimensions;
        private readonly ITypeMath<TKey> typeMath;
        private KdTreeNode<TKey, TValue> root;

        public KdTree(int dimensions, ITypeMath<TKey> typeMath)
        {
            this.dimensions = dimensions;
            this.typeMath = typeMath;
        }

        /// <summary>
        /// Every point is kept here, duplicates too, and nothing is returned; the KdTree package's
        /// Add returns a bool and by default skips a point that is already in the tree.
        /// </summary>
        public void Add(TKey[] point, TValue value)
        {
            Insert(new KdTreeNode<TKey, TValue>(point, value));
        }

        private void Insert(KdTreeNode<TKey, TValue> node)
        {
            node.Left = node.Right = null;
            if (root == null)
            {
                root = node;
                return;
            }

            var parent = root;
            for (int depth = 0; ; depth++)
            {
                int d = depth % dimensions;
                bool left = typeMath.Compare(node.Point[d], parent.Point[d]) < 0;
                var child = left ? parent.Left : parent.Right;
                if (child == null)
                {
                    if (left) parent.Left = node; else parent.Right = node;
                    return;
                }
                parent = child;
            }
        }

        /// <summary>Removes one node at the given point; the nodes below it are inserted again.</summary>
        public void RemoveAt(TKey[] point)
        {
            KdTreeNode<TKey, TValue> parent = null;
            var node = root;
            for (int depth = 0; node != null && !SamePoint(node.Point, point); depth++)
            {
                parent = node;
                node = typeMath.Compare(point[depth % dimensions], node.Point[depth % dimensions]) < 0 ? node.Left : node.Right;
            }
            if (node == null)
            {
                return;
            }

            var below = Walk(node.Left).Concat(Walk(node.Right)).ToList();
            if (parent == null) root = null;
            else if (parent.Left == node) parent.Left = null;
            else parent.Right = null;

            foreach (var n in below)
            {
                Insert(n);
            }
        }

        public KdTreeNode<TKey, TValue>[] GetNearestNeighbours(TKey[] point, int count)
        {
            var best = new List<(TKey Distance, KdTreeNode<TKey, TValue> Node)>();
            Search(root, 0, point, count, best);
            return best.Select(b => b.Node).ToArray();
        }

        private void Search(KdTreeNode<TKey, TValue> node, int depth, TKey[] point, int count, List<(TKey Distance, KdTreeNode<TKey, TValue> Node)> best)
        {
            if (node == null)
            {
                return;
            }

            TKey distance = typeMath.DistanceSquaredBetweenPoints(point, node.Point);
            int index = best.FindIndex(b => typeMath.Compare(distance, b.Distance) < 0);
            best.Insert(index < 0 ? best.Count : index, (distance, node));
            if (best.Count > count)
            {
                best.RemoveAt(count);
            }

            int d = depth % dimensions;
            bool left = typeMath.Compare(point[d], node.Point[d]) < 0;
            Search(left ? node.Left : node.Right, depth + 1, point, count, best);

            // The other side can only hold a nearer point if the splitting plane is nearer than the worst kept one.
            TKey planeDistance = typeMath.Multiply(typeMath.Subtract(point[d], node.Point[d]), typeMath.Subtract(point[d], node.Point[d]));
            if (best.Count < count || typeMath.Compare(planeDistance, best[best.Count - 1].Distance) < 0)
            {
                Search(left ? node.Right : node.Left, depth + 1, point, count, best);
            }
        }

        private bool SamePoint(TKey[] a, TKey[] b)
        {
            for (int i = 0; i < dimensions; i++)
            {
                if (typeMath.Compare(a[i], b[i]) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        private static IEnumerable<KdTreeNode<TKey, TValue>> Walk(KdTreeNode<TKey, TValue> node)
        {
            var stack = new Stack<KdTreeNode<TKey, TValue>>();
            if (node != null) stack.Push(node);
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                yield return n;
                if (n.Right != null) stack.Push(n.Right);
                if (n.Left != null) stack.Push(n.Left);
            }
        }

        public IEnumerator<KdTreeNode<TKey, TValue>> GetEnumerator()
        {
            return Walk(root).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Only these four members exist in this stub, while the package's ITypeMath also has members
    /// such as Add, Zero and MinValue, so a class written against this stub need not fit the real
    /// interface.
    /// </summary>
    public interface ITypeMath<T>
    {
        int Compare(T a, T b);
        T Subtract(T a, T b);
        T Multiply(T a, T b);
        T DistanceSquaredBetweenPoints(T[] a, T[] b);
    }
}
