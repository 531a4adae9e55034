/*
 * Declares the client contract for a remote inference and training service: image inference,
 * device and log queries, project and training-data management, a training lifecycle, and device
 * configuration management. Most project and data calls take a ProjectDetails or Training model as
 * input. The training lifecycle is split into separate calls to start, poll, read status, stop,
 * reset and apply.
 */
using MLWS.Models;
using System.Collections.Generic;

namespace MLWS.Interfaces
{
    public interface IWebService
    {
        /// <summary>
        /// Optional arguments default to an empty string, zero, null and the Api.Exsolve lamella
        /// type. Their types match the Lamella request model's fields, for example a uint anchor
        /// threshold and a nullable refine range.
        /// </summary>
        Data GetImageInferenceData(string imageName, string model, float pixelSize, string genericEndpoint = "", uint anchorThreshold = 0, 
            string direction = "", FeatureThresholds featureThresholds = null, string lamellaType= Api.Exsolve, float? refineRange = null);

        List<string> GetAvailableDevicesForInference();

        List<string> GetLogsForInference();

        List<string> CreateProject(Training training);

        List<string> UploadTrainData(Training training);

        List<string> UpdateTrainData(Training training);

        bool TrainDnn(Training training);

        int IsTrainingDone();

        ProgressData GetTrainingStatus();

        bool TerminateTraining();

        bool ResetTraining(ProjectDetails projectDetails);

        bool ApplyTraining(ApplyParams applyDetails);

        List<string> DeleteAllData(ProjectDetails projectDetails);

        List<string> DeleteData(ProjectDetails projectDetails);

        bool DeleteProject(ProjectDetails projectDetails);

        List<string> ListData(ProjectDetails projectDetails);

        List<string> ListClasses();

        List<MetaDataItem> ListMetaData(ProjectDetails projectDetails);

        List<DataItem> GetAllData(ProjectDetails projectDetails);

        DataItem GetData(ProjectDetails projectDetails);

        List<DeviceConfiguration> GetDeviceConfiguration();

        bool CreateDevice(DeviceConfiguration configuration);

        bool DeleteDevice(string deviceName);
    }
}
