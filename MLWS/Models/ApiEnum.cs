/*
 * Lists the service's inference and query routes. Each member carries its relative URL path in a
 * Description attribute, which ApiEnumExtensions.Endpoint reads back as the route string.
 */
using System.ComponentModel;

namespace MLWS.Models
{
    public enum ApiEnum
    {
        [Description("api/v1/lamella-pose")]
        LamellaPose,
        [Description("api/v1/lamella-deviceline")]
        ThinWindow,
        [Description("api/v1/lamella-devicelineline")]
        ThinWindowLine,
        [Description("api/v1/lamella-deviceline-roi")]
        DeviceLineRoi,
        [Description("api/v1/device/nanowires")]
        NanoWires,
        [Description("api/v1/device/diamonds")]
        Diamonds,
        [Description("api/v1/device/breadloaf")]
        Breadloaf,
        /// <summary>
        /// Only GenericDevice and GenericDeviceAnchors end their route in a slash.
        /// </summary>
        [Description("api/v1/device/")]
        GenericDevice,
        [Description("api/v1/device-anchors/")]
        GenericDeviceAnchors,
        [Description("api/v1/available-devices")]
        AvailableDevices,
        [Description("api/v1/logs")]
        Logs
    }
}
