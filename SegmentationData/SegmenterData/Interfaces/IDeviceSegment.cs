/*
 * Gives one device segment a name, a color string and a float weight.
 */
namespace SegmenterData.Interfaces
{
    public interface IDeviceSegment
    {
        string Name { get; set;}
        string Color { get; set; }
        float Weight { get; set; }
    }
}
