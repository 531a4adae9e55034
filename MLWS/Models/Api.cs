/*
 * String constants that name model and lamella types. Exsolve is the default lamellaType of
 * IWebService.GetImageInferenceData. Several values match the last segment of an ApiEnum route,
 * but ThinWindow and ThinWindowLine do not.
 */
namespace MLWS.Models
{
    public class Api
    {
        public const string LamellaPose = "lamella-pose";

        public const string ThinWindow = "thin-window";

        public const string DeviceLineRoi = "deviceline-roi";
        
        public const string NanoWires = "nanowires";
        
        public const string Diamonds = "diamonds";

        public const string Breadloaf = "breadloaf";

        public const string ThinWindowLine = "thin-window-line";

        public const string GenericDevice = "GenericDevice";

        public const string GenericDeviceAnchors = "GenericDeviceAnchors";

        public const string Exsolve = "exsolve";

        public const string Helios1200 = "h1200";
    }
}
