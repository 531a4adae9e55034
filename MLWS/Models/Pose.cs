/*
 * Pose results. Pose and PoseWithAza carry no JsonProperty attributes, so response keys bind by
 * property name, underscores included. The nullable members can stay null where the response omits
 * them.
 */
namespace MLWS.Models
{
    public class Pose
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float? Window_X { get; set; }

        public float? Window_Y { get; set; }
        
        public float Rotation { get; set; }

        public float ConfidenceScore { get; set; }
    }
    
    /// <summary>
    /// Extends Pose and is the element type of Data.Poses.
    /// </summary>
    public class PoseWithAza : Pose
    {
        public float? W { get; set; }

        public float? H { get; set; }

        public float? AZA_X { get; set; }

        public float? AZA_Y { get; set; }
        
        public float DeviceLineY { get; set; }

        public float MaxFrequency { get; set; }

        public float? COM_X { get; set; }

        public float? COM_Y { get; set; }
    }
}
