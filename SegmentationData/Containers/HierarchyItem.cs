/*
 * Mutable record of four integer links, Next, Previous, Child and Parent, with a copy constructor
 * that SegShape uses to duplicate its hierarchy list.
 */
namespace SegmentationData.Containers
{
    public class HierarchyItem
    {
        public HierarchyItem() { }

        public HierarchyItem(HierarchyItem item)
        {
            Next = item.Next;
            Previous = item.Previous;
            Child = item.Child;
            Parent = item.Parent;
        }
        public int Next { get; set; }
        public int Previous { get; set; }
        public int Child { get; set; }
        public int Parent { get; set; }
    }
}
