/*
 * Gives a keypoint a float weight and an integer diameter.
 */
namespace SegmenterData.Interfaces
{
    public interface IKeypoint
    {
        float Weight { get; set; }

        int Diameter { get; set; }
    }
}
