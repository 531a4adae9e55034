/*
 * Plain shape record holding polygons with a parallel hierarchy list, an anchor flag and a label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace SegmentationData.Containers
{
    public class SegShape
    {
        public SegShape() { }
        /// <summary>
        /// Copies the flag and label; polygon and hierarchy lists passed in are used as given,
        /// while omitted ones are deep-copied from the source shape, or left empty when the source
        /// list is null.
        /// </summary>
        public SegShape(SegShape shape, List<PointCollection> polygons = null, List<HierarchyItem> hierarchy = null)
        {
            IsAnchor = shape.IsAnchor;
            Label = shape.Label;
            if (polygons == null)
            {
                polygons = new List<PointCollection>();
                if (shape.Polygons != null)
                {
                    // Each PointCollection is copied, so edits to the new shape leave the source
                    // untouched.
                    polygons = new List<PointCollection>(shape.Polygons.Select(p => new PointCollection(p)));
                }
            }
            Polygons = polygons;

            if (hierarchy == null)
            {
                hierarchy = new List<HierarchyItem>();
                if (shape.Hierarchy != null)
                {
                    hierarchy = new List<HierarchyItem>(shape.Hierarchy.Select(h => new HierarchyItem(h)));
                }
            }
            Hierarchy = hierarchy;
        }

        public List<PointCollection> Polygons { get; set; } = new List<PointCollection>();
        public List<HierarchyItem> Hierarchy { get; set; } = new List<HierarchyItem>();
        public bool IsAnchor { get; set; }
        public uint Label { get; set; }
    }
}
