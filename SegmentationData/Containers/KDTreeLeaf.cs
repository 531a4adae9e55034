/*
 * Mutable pair, a class so that values stored in a KD-tree can be edited in place.
 */
namespace SegmentationData.Containers
{
    public class KDTreeLeaf<T1, T2>
    {
        public KDTreeLeaf(T1 t1, T2 t2)
        {
            Item1 = t1;
            Item2 = t2;
        }

        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
    }
}
