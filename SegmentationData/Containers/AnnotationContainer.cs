/*
 * Holds one annotation: a tree of polygons whose points are in the 0–ScalingFactor space, a
 * KD-tree indexing every vertex by its coordinates, a WPF Path that renders the polygons, and a
 * watershed helper that can replace the polygons. Vertex edits change the polygon points and the
 * KD-tree together. Each KD-tree value holds a polygon and a vertex index, and that index is
 * renumbered in place when vertices shift. InitilizeAnnotationAfterLoad rebuilds the whole KD-tree
 * from the polygon tree and recreates the Path. Other edits leave the Path as it was until
 * InvalidateVisual is called.
 */
using KdTree;
using KdTree.Math;
using SegmentationData.CVAlgorithms;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using IO = System.IO;

namespace SegmentationData.Containers
{
    public class AnnotationContainer
    {
        public static readonly double ScalingFactor = PolygonContainer.ScalingFactor;
        /// <summary>
        /// Returns the squared Euclidean distance, without a square root; for (0,0) and (3,4) it
        /// gives 25.
        /// </summary>
        private static Func<double[], double[], double> L2Norm = delegate (double[] x, double[] y)
        {
            double dist = 0;
            for (int i = 0; i < x.Length; i++)
            {
                dist += (x[i] - y[i]) * (x[i] - y[i]);
            }
            return dist;
        };

        /// <summary>
        /// Two-dimensional tree keyed by the (X, Y) of each vertex; the value names the owning
        /// polygon and the vertex's index in its point list.
        /// </summary>
        private KdTree<double, KDTreeLeaf<PolygonHierarchy, int>> tree;

        public Color FillBrush { get; set; } = Color.FromRgb(0, 0, 255);
        public Color StrokeBrush { get; set; } = Color.FromRgb(255, 255, 255);
        public int StrokeThickness { get; set; } = 1;

        private CVAlgorithms.WaterShed watershed;

        public bool WatershedHasMarkers => watershed.HasMarkers;
        public uint Label { get; set; }
        public string Name { get; set; }
        public bool IsAnchor { get; set; }
        public Path VisualObject { get; private set; }
        /// <summary>
        /// Root node; its own points are never indexed or drawn, since GetFlattenedTree leaves the
        /// root out.
        /// </summary>
        public PolygonHierarchy PolygonHierarchys { get; set; } = new PolygonHierarchy();

        public AnnotationContainer()
        {
            watershed = new CVAlgorithms.WaterShed();
            tree = new KdTree<double, KDTreeLeaf<PolygonHierarchy, int>>(2, new DoubleMath());
        }

        public AnnotationContainer(PolygonContainer polys) : this()
        {
            FillBrush = polys.FillBrush;
            StrokeBrush = polys.StrokeBrush;
            StrokeThickness = polys.StrokeThickness;
            Label = polys.Label;
            Name = polys.Name;
            // The loaded polygon becomes a single top-level child of the root.
            AddNewPolygon(null, polys.PolygonPoints);

            InvalidateVisual();
        }

        public AnnotationContainer(PolygonHierarchy ph, AnnotationType annotationType) : this()
        {
            FillBrush = annotationType.FillBrush;
            StrokeBrush = annotationType.StrokeBrush;
            Label = annotationType.Label;
            Name = annotationType.Name;
            PolygonHierarchys = ph;
            InitilizeAnnotationAfterLoad();
        }

        /// <summary>
        /// Discards the KD-tree and re-indexes every vertex of every node below the root, then
        /// rebuilds the Path; used after the polygon tree is replaced or moved as a whole.
        /// </summary>
        public void InitilizeAnnotationAfterLoad()
        {
            List<PolygonHierarchy> nodes = PolygonHierarchys.GetFlattenedTree();

            tree = new KdTree<double, KDTreeLeaf<PolygonHierarchy, int>>(2, new DoubleMath());
            foreach (PolygonHierarchy node in nodes)
            {
                for (int i = 0; i < node.PolygonPoints.Count; i++)
                {
                    tree.Add(
                         new double[]
                         {
                                node.PolygonPoints[i].X,
                                node.PolygonPoints[i].Y,
                         },
                         new KDTreeLeaf<PolygonHierarchy, int>(node, i));
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// The caller must already have moved the point in its polygon and passes the coordinates
        /// it had before, which are the key removed from the tree.
        /// </summary>
        public void UpdatePointPosition(KDTreeLeaf<PolygonHierarchy, int> leaf, double[] oldPointPosition)
        {
            double[] newPosition = new double[] { leaf.Item1.PolygonPoints[leaf.Item2].X, leaf.Item1.PolygonPoints[leaf.Item2].Y };
            tree.RemoveAt(oldPointPosition);
            tree.Add(newPosition, leaf);
        }

        public KDTreeLeaf<PolygonHierarchy, int> AddNewPolygon(PolygonHierarchy parent, PointCollection points)
        {
            // The point collection is used as given, not copied, so the node and the caller share
            // it.
            var node = new PolygonHierarchy() { PolygonPoints = points };
            if (parent != null)
            {
                node.Parent = parent;
                parent.Children.Add(node);
            }
            else
            {
                node.Parent = PolygonHierarchys;
                PolygonHierarchys.Children.Add(node);
            }

            for (int i = 0; i < points.Count; i++)
            {
                tree.Add(
                     new double[]
                     {
                            points[i].X,
                            points[i].Y,
                     },
                     new KDTreeLeaf<PolygonHierarchy, int>(node, i));
            }

            // Returns a leaf for the new polygon's first vertex, a new object separate from the
            // one stored in the tree.
            return new KDTreeLeaf<PolygonHierarchy, int>(node, 0);
        }

        public void RemovePolygon(PolygonHierarchy parent, PolygonHierarchy polygon)
        {
            parent.Children.Remove(polygon);
        }

        public void RemovePolygonPoint(PolygonHierarchy polygon, int pointIndex)
        {
            // The tree entry is found by the vertex's coordinates, so this must run before the
            // point is removed from the polygon.
            tree.RemoveAt(new double[] { polygon.PolygonPoints[pointIndex].X, polygon.PolygonPoints[pointIndex].Y });
            polygon.PolygonPoints.RemoveAt(pointIndex);

            if (polygon.PolygonPoints.Count == 0)
            {
                // A polygon left with no points is detached from its parent.
                RemovePolygon(polygon.Parent, polygon);
            }
            else
            {
                // Vertices after the removed one shift down by one, so their stored indices are
                // lowered to match; with points 0..4 and index 2 removed, entries 3 and 4 become 2
                // and 3. This works because KDTreeLeaf is a class, so the stored value is changed
                // in place.
                var enumerator = tree.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.Item1 == polygon)
                    {
                        if (enumerator.Current.Value.Item2 > pointIndex)
                        {
                            enumerator.Current.Value.Item2 -= 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the point as the polygon's last vertex and indexes it with that final position.
        /// </summary>
        public void AddPolygonPoint(PolygonHierarchy h, System.Windows.Point fractionalXY)
        {
            h.PolygonPoints.Add(fractionalXY);

            tree.Add(
                 new double[]
                 {
                        fractionalXY.X,
                        fractionalXY.Y,
                 },
                 new KDTreeLeaf<PolygonHierarchy, int>(h, h.PolygonPoints.Count - 1));

        }
        /// <summary>
        /// Inserts the point into the edge, across all polygons, that lies nearest to it; edge i
        /// runs from vertex i-1 to vertex i, and vertex 0's edge closes the loop from the last
        /// vertex.
        /// </summary>
        public void AddPolygonPoint(System.Windows.Point fractionalXY)
        {
            List<PolygonHierarchy> allPolygons = PolygonHierarchys.GetFlattenedTree();

            double minDist = double.MaxValue;
            int minVert = 0;
            PolygonHierarchy polygonToInsertInto = null;
            foreach (PolygonHierarchy h in allPolygons)
            {
                var nVerts = h.PolygonPoints.Count;
                for (int i = 0; i < h.PolygonPoints.Count; i++)
                {
                    // Wraps -1 to the last index, so i = 0 tests the closing edge.
                    var previousIndex = Mod(i - 1, nVerts);

                    double dist = DistanceToLineSegment(h.PolygonPoints[previousIndex], h.PolygonPoints[i], fractionalXY);
                    // Strict less-than keeps the first edge found on a tie.
                    if (dist < minDist)
                    {
                        minDist = dist;
                        minVert = i;
                        polygonToInsertInto = h;
                    }
                }
            }

            if (polygonToInsertInto != null)
            {
                // Inserting at index i puts the point between vertex i-1 and vertex i; for the
                // closing edge, index 0 still lies between the last and first vertex on the closed
                // outline.
                polygonToInsertInto.PolygonPoints.Insert(minVert, fractionalXY);

                // Existing indices are shifted before the new leaf is added, so the new entry at
                // minVert is not shifted too.
                var enumerator = tree.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value.Item1 == polygonToInsertInto)
                    {
                        if (enumerator.Current.Value.Item2 >= minVert)
                        {
                            enumerator.Current.Value.Item2 += 1;
                        }
                    }
                }

                tree.Add(
                     new double[]
                     {
                            fractionalXY.X,
                            fractionalXY.Y,
                     },
                     new KDTreeLeaf<PolygonHierarchy, int>(polygonToInsertInto, minVert));
            }
        }

        public void InvalidateVisual()
        {
            CreateVisualObject();
        }

        /// <summary>
        /// Marker type 0 adds an outside marker and 1 an inside marker; any other value is ignored.
        /// </summary>
        public void AddWatershedMarker(System.Windows.Point marker, int markerType)
        {
            switch (markerType)
            {
                case 0:
                    watershed.OutPoints.Add(marker);
                    break;

                case 1:
                    watershed.InPoints.Add(marker);
                    break;
            }
        }

        public void BeginWatershedMarkers()
        {
            watershed.BeginMarkers();
        }

        public void EndWatershedMarking(BitmapImage image)
        {
            if (watershed.IsDrawingMarkers)
            {
                watershed.EndMarkers(image);
            }
        }

        /// <summary>
        /// Runs only once EndWatershedMarking has produced both kinds of marker, and replaces the
        /// whole polygon tree with the watershed result before re-indexing it.
        /// </summary>
        public void ExtractWatershedPolys(BitmapImage image, double epsilon, double filterSize)
        {
            if (watershed.HasMarkers)
            {
                PolygonHierarchys = watershed.RunWaterShed(image, epsilon, filterSize);
                InitilizeAnnotationAfterLoad();
            }
        }

        /// <summary>
        /// Maps marker coordinates from the 0–ScalingFactor space onto the rendered image: a marker
        /// at X = 500 on an image drawn 800 wide is placed 400 from its left edge, then offset by
        /// the image's top-left position.
        /// </summary>
        public void DrawMarkers(DrawingContext drawingContext, Size microscopeImageRenderedSizeScaled, Point microscopeImageRenderedPositionTopLeft)
        {
            var xmultiplier = microscopeImageRenderedSizeScaled.Width / PolygonContainer.ScalingFactor;
            var ymultiplier = microscopeImageRenderedSizeScaled.Height / PolygonContainer.ScalingFactor;
            foreach (var marker in watershed.InPoints)
                drawingContext.DrawEllipse(watershed.InMarkerBrush, watershed.InMarkerPen, new Point(marker.X * xmultiplier + microscopeImageRenderedPositionTopLeft.X, marker.Y * ymultiplier + microscopeImageRenderedPositionTopLeft.Y), watershed.Radius, watershed.Radius);

            foreach (var marker in watershed.OutPoints)
                drawingContext.DrawEllipse(watershed.OutMarkerBrush, watershed.OutMarkerPen, new Point(marker.X * xmultiplier + microscopeImageRenderedPositionTopLeft.X, marker.Y * ymultiplier + microscopeImageRenderedPositionTopLeft.Y), watershed.Radius, watershed.Radius);
        }

        /// <summary>
        /// Returns the coordinates of the stored vertex nearest to the test point, or null when the
        /// tree is empty.
        /// </summary>
        public System.Windows.Point? GetNearestPoint(System.Windows.Point test)
        {
            if (tree != null)
            {
                var result = tree.GetNearestNeighbours(
                new double[]
                {
             test.X,
                     test.Y,
                },
                1);
                return result.Length == 0 ? (System.Windows.Point?)null : new System.Windows.Point(result[0].Point[0], result[0].Point[1]);
            }
            return null;
        }

        /// <summary>
        /// Same search as GetNearestPoint, but returns the stored leaf itself, so its index can be
        /// edited or passed to UpdatePointPosition.
        /// </summary>
        public KDTreeLeaf<PolygonHierarchy, int> GetNearestPointIndex(System.Windows.Point test)
        {
            if (tree != null)
            {
                var result = tree.GetNearestNeighbours(
                new double[]
                {
                            test.X,
                            test.Y,
                },
                1);
                return result.Length == 0 ? null : result[0].Value;
            }
            return null;
        }

        /// <summary>
        /// Finds the polygon containing the point by even-odd ray casting: each edge whose Y range
        /// straddles the point and whose crossing lies left of it flips the flag.
        /// </summary>
        public PolygonHierarchy FindEnclosingPolygon(System.Windows.Point test)
        {
            List<PolygonHierarchy> allPolygons = PolygonHierarchys.GetFlattenedTree();

            List<PolygonHierarchy> enclosingPolys = new List<PolygonHierarchy>();
            foreach (PolygonHierarchy h in allPolygons)
            {
                bool contains = false;
                for (int i = 0, j = h.PolygonPoints.Count - 1; i < h.PolygonPoints.Count; j = i++)
                {
                    if (((h.PolygonPoints[i].Y >= test.Y) != (h.PolygonPoints[j].Y >= test.Y)) &&
                         (h.PolygonPoints[i].X + (test.Y - h.PolygonPoints[i].Y) / (h.PolygonPoints[j].Y - h.PolygonPoints[i].Y) * (h.PolygonPoints[j].X - h.PolygonPoints[i].X) < test.X))
                    {
                        contains = !contains;
                    }
                }

                if (contains)
                {
                    enclosingPolys.Add(h);
                }
            }

            // Returns the first enclosing polygon none of whose direct children also encloses the
            // point, which is the innermost one along that branch; returns null if no polygon
            // encloses it.
            foreach (PolygonHierarchy h in enclosingPolys)
            {
                if (!h.Children.Exists(enclosingPolys.Contains))
                {
                    return h;
                }
            }

            return null;
        }

        public void DrawAnchor(double radius, System.Windows.Point center)
        {
            // Adds a 20-point circle as a top-level polygon.
            AddNewPolygon(PolygonHierarchys, MakeCircle(radius, center, 20));
        }

        public void TranslatePoints(System.Windows.Point shift)
        {
            foreach (var poly in PolygonHierarchys.GetFlattenedTree())
            {
                for (int i = 0; i < poly.PolygonPoints.Count; i++)
                {
                    var tmp = poly.PolygonPoints[i];
                    poly.PolygonPoints[i] = new Point(tmp.X + shift.X, tmp.Y + shift.Y);
                }
            }
            // Moving every vertex invalidates all KD-tree keys, so the index is rebuilt.
            InitilizeAnnotationAfterLoad();
        }

        private void CreateVisualObject()
        {
            List<PolygonHierarchy> allPolygons = PolygonHierarchys.GetFlattenedTree();
            VisualObject = new Path();
            VisualObject.Stroke = new SolidColorBrush(StrokeBrush);
            VisualObject.Fill = new SolidColorBrush(FillBrush);
            VisualObject.StrokeThickness = StrokeThickness;
            var gg = new GeometryGroup();
            // Even-odd filling makes a polygon nested inside another render as a hole.
            gg.FillRule = FillRule.EvenOdd;
            foreach (PolygonHierarchy polygon in allPolygons)
            {
                if (polygon.PolygonPoints.Count > 0)
                {
                    if (polygon.PolygonPoints.Count == 1)
                    {
                        // A polygon with one point is drawn as a dot of radius 5.
                        gg.Children.Add(new EllipseGeometry(polygon.PolygonPoints[0], 5, 5));
                        continue;
                    }

                    StreamGeometry geo = new StreamGeometry();

                    using (StreamGeometryContext geoContext = geo.Open())
                    {
                        // The figure is closed and filled, so the last vertex joins back to the
                        // first.
                        geoContext.BeginFigure(polygon.PolygonPoints[0], true, true);
                        geoContext.PolyLineTo(polygon.PolygonPoints, true, true);
                    }
                    geo.Freeze();
                    gg.Children.Add(geo);
                }
            }
            VisualObject.Data = gg;
        }

        private PointCollection MakeCircle(double radius, Point center, int numSteps)
        {
            var points = new PointCollection(numSteps);
            for (int i = 0; i < numSteps; i++)
            {
                // Points are evenly spaced; with 20 steps they lie 18 degrees apart, starting at
                // angle 0 to the right of the center.
                double angle = 2 * Math.PI * (i / (double)numSteps);

                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);

                points.Add(new Point(center.X + x, center.Y + y));
            }

            return points;
        }

        private double DistanceToLine(System.Windows.Point p1, System.Windows.Point p2, System.Windows.Point test)
        {
            // Perpendicular distance from test to the infinite line through p1 and p2: the
            // cross-product magnitude divided by the segment length.
            return Math.Abs(((p2.Y - p1.Y) * test.X) - ((p2.X - p1.X) * test.Y) + p2.X * p1.Y - p2.Y * p1.X) / Hypot(p1, p2);
        }

        private double DistanceToLineSegment(System.Windows.Point p1, System.Windows.Point p2, System.Windows.Point test)
        {
            // Return minimum distance between line segment p1p2 and point test
            double dxp2p1 = p2.X - p1.X;
            double dyp2p1 = p2.Y - p1.Y;
            double dxtestp1 = test.X - p1.X;
            double dytestp1 = test.Y - p1.Y;
            double dotprod = dxtestp1 * dxp2p1 + dytestp1 * dyp2p1;
            // The projection falls before p1, so p1 is the nearest point.
            if (dotprod <= 0)
                return Hypot(test, p1);

            double dotmag = dxp2p1 * dxp2p1 + dyp2p1 * dyp2p1;
            // The projection falls at or beyond p2, so p2 is nearest.
            if (dotmag <= dotprod)
                return Hypot(test, p2);

            // t in (0,1) is the projection's fraction along the segment; for p1 (0,0), p2 (10,0)
            // and test (4,3), t = 0.4 and the distance is 3.
            double t = dotprod / dotmag;
            Point projection = new Point(p1.X + t * dxp2p1, p1.Y + t * dyp2p1);
            return Hypot(test, projection);
        }

        private double Hypot(System.Windows.Point p1, System.Windows.Point p2)
        {
            return Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        private int Mod(int x, int m)
        {
            // Remainder that is never negative for positive m: Mod(-1, 5) is 4, where -1 % 5 alone
            // gives -1.
            return ((x % m) + m) % m;
        }
    }
}
