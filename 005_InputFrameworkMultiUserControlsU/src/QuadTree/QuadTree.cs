/*
 * Keeps objects in a quad tree so that Query can find those whose bounds meet an area without
 * testing each one. Insert grows the root until it holds the object, and then Node.Insert walks
 * down to the smallest node that holds it whole. _nodeOf records that node for each object, so
 * Remove and Count need no search. Nodes are split and never merged, and every node reads the
 * tree's limits through its _tree field.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace InputFramework.MultiUserControls.Utilities.QuadTree
{
    /// <summary>
    /// Finds objects by area. A leaf holding more than maxObjectsPerLeaf objects splits into four
    /// quarters, as long as the quarters are not smaller than minLeafSize; an object stays in the
    /// smallest node that holds its bounds whole. The tree grows outwards when an object lies
    /// outside it, so it has no fixed extent. Objects with empty bounds are not held.
    /// </summary>
    public class QuadTree<T> where T : IQuadObject
    {
        private readonly Size _minLeafSize;

        private readonly int _maxObjectsPerLeaf;

        /// <summary>
        /// Maps each held object to the node whose Objects list holds it; keys use T's equality, so
        /// Insert ignores an object equal to one already held.
        /// </summary>
        private readonly Dictionary<T, Node> _nodeOf = new Dictionary<T, Node>();

        private Node _root;

        public QuadTree(Size minLeafSize, int maxObjectsPerLeaf)
        {
            _minLeafSize = minLeafSize;
            _maxObjectsPerLeaf = maxObjectsPerLeaf;
        }

        public int Count
        {
            get { return _nodeOf.Count; }
        }

        public void Insert(T item)
        {
            Rect bounds = item.Bounds;
            // A held object is not moved even when its bounds have changed; it has to be removed
            // and inserted again.
            if (bounds.IsEmpty || _nodeOf.ContainsKey(item))
            {
                return;
            }
            if (_root == null)
            {
                // The first root is centred on the object and is at least minLeafSize: bounds
                // (10,10,2,2) with 8x8 give width 8 and X = 10 + (2 - 8) / 2 = 7, so the root is
                // (7,7,8,8).
                double width = Math.Max(bounds.Width, _minLeafSize.Width);
                double height = Math.Max(bounds.Height, _minLeafSize.Height);
                _root = new Node(this, new Rect(bounds.X + (bounds.Width - width) / 2, bounds.Y + (bounds.Height - height) / 2, width, height));
            }
            // Each Grow only doubles the root, so a far object takes several rounds.
            while (!Holds(_root.Bounds, bounds))
            {
                Grow(bounds);
            }
            _root.Insert(item, bounds);
        }

        public void Insert(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Insert(item);
            }
        }

        public bool Remove(T item)
        {
            Node node;
            if (!_nodeOf.TryGetValue(item, out node))
            {
                return false;
            }
            // Only the list entry goes; the node and its quarters stay, even when empty.
            node.Objects.Remove(item);
            _nodeOf.Remove(item);
            return true;
        }

        /// <summary>
        /// The objects whose bounds meet area.
        /// </summary>
        public List<T> Query(Rect area)
        {
            var result = new List<T>();
            if (_root != null && !area.IsEmpty)
            {
                _root.Query(area, result);
            }
            return result;
        }

        /// <summary>
        /// Doubles the root towards bounds; the old root becomes one quarter of the new one.
        /// </summary>
        private void Grow(Rect bounds)
        {
            Rect old = _root.Bounds;
            // The root grows left or up only where the object sticks out that way, and right or
            // down otherwise: old (0,0,8,8) and an object at left -5 give (-8,0,16,16).
            bool growLeft = bounds.Left < old.Left;
            bool growUp = bounds.Top < old.Top;
            var root = new Node(this, new Rect(growLeft ? old.X - old.Width : old.X, growUp ? old.Y - old.Height : old.Y, old.Width * 2, old.Height * 2));
            root.Split();
            // In that example the old root becomes index 1, top right, at (0,0,8,8), and it
            // replaces the fresh quarter made by Split.
            root.Children[(growUp ? 2 : 0) + (growLeft ? 1 : 0)] = _root;
            _root = root;
        }

        private static bool Holds(Rect outer, Rect inner)
        {
            // Edges count as inside, so an object on a quarter's border still fits that quarter.
            return outer.Left <= inner.Left && inner.Right <= outer.Right && outer.Top <= inner.Top && inner.Bottom <= outer.Bottom;
        }

        private static bool Meet(Rect a, Rect b)
        {
            // Inclusive: (0,0,1,1) and (1,0,1,1) meet.
            return a.Left <= b.Right && b.Left <= a.Right && a.Top <= b.Bottom && b.Top <= a.Bottom;
        }

        private class Node
        {
            private readonly QuadTree<T> _tree;

            public Node(QuadTree<T> tree, Rect bounds)
            {
                _tree = tree;
                this.Bounds = bounds;
                this.Objects = new List<T>();
            }

            public Rect Bounds { get; }

            public List<T> Objects { get; }

            /// <summary>
            /// Top left, top right, bottom left, bottom right; null for a leaf.
            /// </summary>
            public Node[] Children { get; private set; }

            public void Insert(T item, Rect bounds)
            {
                if (Children != null)
                {
                    foreach (Node child in Children)
                    {
                        // The first quarter that holds the bounds whole takes the object; an
                        // object that lies across a border stays here.
                        if (Holds(child.Bounds, bounds))
                        {
                            child.Insert(item, bounds);
                            return;
                        }
                    }
                }
                Objects.Add(item);
                _tree._nodeOf[item] = this;

                // Only a leaf splits, and only if its halves are at least minLeafSize, so a small
                // leaf can hold more than maxObjectsPerLeaf.
                if (Children == null && Objects.Count > _tree._maxObjectsPerLeaf
                    && Bounds.Width / 2 >= _tree._minLeafSize.Width && Bounds.Height / 2 >= _tree._minLeafSize.Height)
                {
                    Split();
                    // The objects are copied because Insert on this node, which now has children,
                    // puts the objects that fit no quarter back into Objects. Each object moves to
                    // the quarter that holds its current bounds, which may split in turn.
                    List<T> objects = new List<T>(Objects);
                    Objects.Clear();
                    foreach (T o in objects)
                    {
                        Insert(o, o.Bounds);
                    }
                }
            }

            public void Split()
            {
                double w = Bounds.Width / 2, h = Bounds.Height / 2;
                Children = new[]
                {
                    new Node(_tree, new Rect(Bounds.X, Bounds.Y, w, h)),
                    new Node(_tree, new Rect(Bounds.X + w, Bounds.Y, w, h)),
                    new Node(_tree, new Rect(Bounds.X, Bounds.Y + h, w, h)),
                    new Node(_tree, new Rect(Bounds.X + w, Bounds.Y + h, w, h)),
                };
            }

            public void Query(Rect area, List<T> result)
            {
                // Quarters lie inside their parent, so skipping the parent skips them as well.
                if (!Meet(Bounds, area))
                {
                    return;
                }
                foreach (T item in Objects)
                {
                    if (Meet(item.Bounds, area))
                    {
                        result.Add(item);
                    }
                }
                if (Children != null)
                {
                    foreach (Node child in Children)
                    {
                        child.Query(area, result);
                    }
                }
            }
        }
    }
}
