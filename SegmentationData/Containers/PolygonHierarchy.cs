/*
 * Tree of polygons in which each node holds a point list and child polygons. It converts from and
 * to the flat point lists and the Next/Previous/Child/Parent index arrays that OpenCV contour
 * functions use. Parent links are not serialized.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace SegmentationData.Containers
{
    [Serializable]
    public class PolygonHierarchy
    {
        public List<PolygonHierarchy> Children { get; set; } = new List<PolygonHierarchy>();
        public PointCollection PolygonPoints { get; set; } = new PointCollection();
        [XmlIgnore]
        public PolygonHierarchy Parent { get; set; }
        public PolygonHierarchy() { }

        /// <summary>
        /// Returns every node below this one, excluding itself: direct children first, then each
        /// child's descendants. For root children A and B where A has child C, the order is A, B,
        /// C.
        /// </summary>
        public List<PolygonHierarchy> GetFlattenedTree()
        {
            List<PolygonHierarchy> nodes = new List<PolygonHierarchy>(Children);
            foreach (PolygonHierarchy node in Children)
            {
                nodes.AddRange(node.GetFlattenedTree());
            }
            return nodes;
        }

        public static void FromOpenCV(List<PointCollection> points, List<HierarchyIndex> heirarachy, PolygonHierarchy parent, int next)
        {
            // An empty contour list gives no nodes.
            if (next >= points.Count)
            {
                return;
            }

            // Walks one sibling chain through Next until -1, building each node's own children
            // first through its Child link.
            while (next != -1)
            {
                PolygonHierarchy node = new PolygonHierarchy() { PolygonPoints = points[next] };
                if (heirarachy[next].Child != -1)
                {
                    FromOpenCV(points, heirarachy, node, heirarachy[next].Child);
                }

                parent.Children.Add(node);
                next = heirarachy[next].Next;
            }
        }

        /// <summary>
        /// Appends this node's non-empty children as consecutive entries, each with Next pointing
        /// to the index after it, then resets the last one's Next to -1. Each child's Child link is
        /// set to points.Count, the index where its recursive call places its first child.
        /// </summary>
        public void ToOpenCV(List<PointCollection> points, List<HierarchyIndex> heirarachy, int parent = -1)
        {
            int previous = -1;
            int next = points.Count + 1;
            foreach (PolygonHierarchy child in Children)
            {
                if (child.PolygonPoints.Count > 0)
                {
                    points.Add(child.PolygonPoints);
                    heirarachy.Add(new HierarchyIndex(next, previous, -1, parent));
                    previous = points.Count - 1;
                    next = points.Count + 1;
                }
            }

            if (previous != -1)
            {
                heirarachy[previous].Next = -1;
            }

            foreach (PolygonHierarchy child in Children)
            {
                int index = points.IndexOf(child.PolygonPoints);
                if (child.Children.Count > 0)
                {
                    heirarachy[index].Child = points.Count;
                }
                child.ToOpenCV(points, heirarachy, index);
            }
        }
    }
}
