/*
 * Sends requests to the Microscopy Lab server for training, inference and device configuration,
 * and turns the JSON replies into model objects. Each public method picks a helper that builds a
 * fresh RestClient and a GET, POST or DELETE request: InitializeClient for image inference,
 * InitializeClientGet for inference queries, and the InitializeTrain* helpers for training and
 * configuration. RequestData or RequestInferenceData then runs the request, turns failures into
 * JsonException and deserializes the body. Training uploads shrink each image into an ImageCache
 * folder with OpenCV, hash the result and send it as base64 TIFF. No connection state is kept
 * between calls; only the server address and the message callback live on the instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using MLWS.Interfaces;
using MLWS.Models;
using Newtonsoft.Json;
using RestSharp;

namespace MLWS
{
    /// <inheritdoc cref="IWebService" />
    /// <summary>
    ///  Used to interact with Microscopy Lab Web Service, which provides RESTful, inference and training procedures used by Microscopy Lab Application.
    /// </summary>
    public class WebService : IWebService
    {
        /// <summary>
        /// Extensions are compared exactly as written, so a file ending in ".PNG" or ".JPG" fails
        /// ValidateImage.
        /// </summary>
        private readonly List<string> validImageExtensions = new List<string> { ".bmp", ".tif", ".png", ".tiff", ".jpg", ".jpeg" };
        /// <summary>
        /// Handed to ReduceImageSize, which uses it only to report aspect ratio changes; when it is
        /// null, no warning is raised.
        /// </summary>
        private Action<string, int> messageCallback;

        /// <summary>
        /// Constructor for Web Service
        /// </summary>
        /// <param name="serverName">The server identifier i.e. 127.0.0.1</param>
        /// <param name="serverPort">A port number i.e. port 8074 </param>
        /// <param name="callback">A callback function for handling any errors</param>
        public WebService(string serverName, long serverPort, Action<string, int> callback = null)
        {
            // Every helper reads ServerName and ServerPort when it builds its client, so changing
            // either property later applies from the next request on.
            ServerName = serverName;
            ServerPort = serverPort;
            messageCallback = callback;
        }

        /// <summary>
        /// The server identifier i.e. 127.0.0.1
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>A port number i.e. port 8074</summary>
        public long ServerPort { get; set; }

        #region Training

        ///<inheritdoc/>
        public List<string> CreateProject(Training training)
        {
            // The reply's SourceData list is returned.
            var client = InitializeTrainClient(TrainApiEnum.CreateProject, training, null, null, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.CreateProject)).SourceData;
            return data;
        }

        public List<string> UploadTrainData(Training training)
        {
            // InitializeTrainClient reduces, hashes and base64-encodes every image in
            // training.DataSetList before sending, and writes the results into those items in
            // place, so the caller's Training object is changed.
            var client = InitializeTrainClient(TrainApiEnum.UploadTrainData, training, null, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.UploadTrainData);
            var dataNames = new List<string>();
            // The result lists newly uploaded names first, then the names the server reports as
            // updated.
            foreach (var d in data.UploadedData)
                dataNames.Add(d);
            foreach (var d in data.UpdatedData)
                dataNames.Add(d);
            return dataNames;
        }
        ///<inheritdoc/>
        public List<string> UpdateTrainData(Training training)
        {
            var client = InitializeTrainClient(TrainApiEnum.UpdateTrainData, training, null, null, out var request);
            // Unlike UploadTrainData, only the UpdatedData list is returned.
            var data = ((Data)RequestData(client, request, TrainApiEnum.UpdateTrainData)).UpdatedData;
            return data;
        }
        ///<inheritdoc/>
        public bool TrainDnn(Training training)
        {
            var client = InitializeTrainClient(TrainApiEnum.TrainDnn, training, null, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.TrainDnn);
            // The server signals success as an integer; 1 gives true and any other value, 0
            // included, gives false.
            return data.Success == 1;
        }
        ///<inheritdoc/>
        public int IsTrainingDone()
        {
            // A plain GET with no query parameters; the raw IsTrainingDone integer is passed back
            // unchanged.
            var client = InitializeTrainClientGet(TrainApiEnum.TrainIsDone, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.TrainIsDone);
            return data.IsTrainingDone;
        }
        ///<inheritdoc/>
        public ProgressData GetTrainingStatus()
        {
            var client = InitializeTrainClientGet(TrainApiEnum.TrainGetStatus, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.TrainGetStatus);
            // Progress values and status messages are copied from the same reply into one
            // ProgressData.
            return new ProgressData()
            {
                ProgressList = data.TrainingProgressList,
                StatusMessages = data.TrainingStatusMessages
            };
        }
        ///<inheritdoc/>
        public bool TerminateTraining()
        {
            // TrainTerminate has no case in InitializeTrainClient's switch, so this POST carries
            // an empty JSON body.
            var client = InitializeTrainClient(TrainApiEnum.TrainTerminate, null, null, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.TrainTerminate);
            return data.Success == 1;
        }
        ///<inheritdoc/>
        public bool ResetTraining(ProjectDetails projectDetails)
        {
            // Only projectDetails is serialized for TrainReset; the Training argument is not
            // needed.
            var client = InitializeTrainClient(TrainApiEnum.TrainReset, null, projectDetails, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.TrainReset);
            return data.Success == 1;
        }
        ///<inheritdoc/>
        public bool ApplyTraining(ApplyParams applyParams)
        {
            // The TrainApply branch of InitializeTrainClient reads training.DataApplyParams, so
            // the parameters are wrapped in an otherwise empty Training.
            var training = new Training() { DataApplyParams = applyParams };
            var client = InitializeTrainClient(TrainApiEnum.TrainApply, training, null, null, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.TrainApply);
            return data.Success == 1;
        }
        ///<inheritdoc/>
        public List<string> DeleteAllData(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClient(TrainApiEnum.DeleteAllData, null, projectDetails, null, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.DeleteAllData)).DeletedData;
            return data;
        }
        ///<inheritdoc/>
        public List<string> DeleteData(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClient(TrainApiEnum.DeleteData, null, projectDetails, null, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.DeleteData)).DeletedData;
            return data;
        }

        ///<inheritdoc/>
        public bool DeleteProject(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClient(TrainApiEnum.DeleteProject, null, projectDetails, null, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.DeleteProject)).Success;
            return data == 1;
        }
        ///<inheritdoc/>
        public List<string> ListData(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClientGet(TrainApiEnum.ListData, projectDetails, out var request);
            // Data names come back in the reply's Images field.
            var data = ((Data)RequestData(client, request, TrainApiEnum.ListData)).Images;
            return data;
        }
        ///<inheritdoc/>
        public List<string> ListClasses()
        {
            var client = InitializeTrainClientGet(TrainApiEnum.ListClasses, null, out var request);
            // Class names also come back in the Images field.
            var data = ((Data)RequestData(client, request, TrainApiEnum.ListClasses)).Images;
            return data;
        }
        ///<inheritdoc/>
        public List<MetaDataItem> ListMetaData(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClientGet(TrainApiEnum.ListMetaData, projectDetails, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.ListMetaData)).MetaDataList;
            return data;
        }
        ///<inheritdoc/>
        public List<EvalDnnItem> EvalDnn(Training training)
        {
            var client = InitializeTrainClient(TrainApiEnum.EvalDnn, training, null, null, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.EvalDnn)).EvalDnn;
            return data;
        }
        ///<inheritdoc/>
        public List<DataItem> GetAllData(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClientGet(TrainApiEnum.GetAllData, projectDetails, out var request);
            // This is the one training call whose reply is a DataList; RequestData picks that type
            // from the same enum value.
            var data = ((DataList)RequestData(client, request, TrainApiEnum.GetAllData)).ImageList;
            return data;
        }
        ///<inheritdoc/>
        public DataItem GetData(ProjectDetails projectDetails)
        {
            var client = InitializeTrainClientGet(TrainApiEnum.GetData, projectDetails, out var request);
            var data = (Data)RequestData(client, request, TrainApiEnum.GetData);
            // Each image arrives as base64; a null or empty field gives a null image, so an item
            // without a key point image has KeyPointImage set to null.
            var image = Base64ToImage(data.ImageBase64);
            var segmentImage = Base64ToImage(data.SegmentationImageBase64);
            var keyPointImage = Base64ToImage(data.KeyPointImageBase64);

            return new DataItem()
            {
                Image = image,
                SegmentationImage = segmentImage,
                KeyPointImage = keyPointImage,
                UserTag = data.UserTag
            };
        }

        /// <summary>
        /// Runs a training or configuration request and returns the reply as an object for the
        /// caller to cast: a DataList for GetAllData, a Data for every other call. An empty reply
        /// body gives null.
        /// </summary>
        private object RequestData(RestClient client, RestRequest request, TrainApiEnum apiMethod)
        {
            var response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                if (response.ErrorMessage != null)
                {
                    // A set ErrorMessage means the request did not complete (for example, no
                    // connection), so there is no server body to read.
                    throw new JsonException(response.ErrorMessage);
                }
                else
                {
                    // The server answered with an error status; its body is read as Data to get
                    // Error and ErrorMessage. With no body, the exception text is the HTTP status
                    // code and description, for example "NotFound : Not Found".
                    var errorData = GetDataFromJson(response.Content);
                    throw new JsonException(errorData == null ? response.StatusCode + " : " + response.StatusDescription : errorData.Error + " : " + errorData.ErrorMessage);
                }
            }
            var jsonResponse = response.Content;

            // The enum that chose the endpoint also chooses the reply type.
            switch (apiMethod)
            {
                case TrainApiEnum.GetAllData:
                    return GetDataListFromJson(jsonResponse);
                default:
                    return GetDataFromJson(jsonResponse);
            }
        }
        #endregion Training

        #region Inference

        /// <inheritdoc />
        public List<string> GetAvailableDevicesForInference()
        {
            var client = InitializeClientGet(ApiEnum.AvailableDevices, out var request);
            // The devices endpoint answers with a bare JSON array of strings, so
            // RequestInferenceData returns a List<string> here.
            var list = (List<string>)RequestInferenceData(client, request, ApiEnum.AvailableDevices);
            return list;
        }

        /// <inheritdoc />
        public List<string> GetLogsForInference()
        {
            var client = InitializeClientGet(ApiEnum.Logs, out var request);
            var data = ((Data)RequestInferenceData(client, request, ApiEnum.Logs)).Logs;
            return data;
        }

        /// <summary>
        /// Same error handling as RequestData; on success, AvailableDevices is read as a string
        /// list and Logs as Data.
        /// </summary>
        private object RequestInferenceData(RestClient client, RestRequest request, ApiEnum apiMethod)
        {
            var response = client.Execute(request);
            if (!response.IsSuccessful)
            {
                if (response.ErrorMessage != null)
                {
                    throw new JsonException(response.ErrorMessage);
                }
                else
                {
                    var errorData = GetDataFromJson(response.Content);
                    throw new JsonException(errorData == null ? response.StatusCode + " : " + response.StatusDescription : errorData.Error + " : " + errorData.ErrorMessage);
                }
            }
            var jsonResponse = response.Content;

            switch (apiMethod)
            {
                case ApiEnum.AvailableDevices:
                    return GetListFromJson(jsonResponse);
                case ApiEnum.Logs:
                    return GetDataFromJson(jsonResponse);
                default:
                    // Any other inference endpoint gives null, because those are handled through
                    // GetDataBasedOnModel.
                    return null;
            }
        }

        /// <inheritdoc />
        public Data GetImageInferenceData(string imageName, string model, float pixelSize, string genericEndpoint = "", uint anchorThreshold = 0, string direction = "", FeatureThresholds featureThresholds = null, string lamellaType = Api.Exsolve, float? refineRange = null)
        {
            RestRequest request;
            try
            {
                // InitializeClient checks the image file, encodes it, and picks the endpoint and
                // JSON payload for the model; a missing or unsupported file throws before any
                // request is sent.
                var client = InitializeClient(imageName, model, pixelSize, out request, genericEndpoint, anchorThreshold, direction, featureThresholds, lamellaType, refineRange);
                var response = client.Execute(request);
                if (!response.IsSuccessful)
                {
                    if (response.ErrorMessage != null)
                    {
                        throw new JsonException(response.ErrorMessage);
                    }
                    else
                    {
                        var errorData = GetDataFromJson(response.Content);
                        throw new JsonException(errorData == null ? response.StatusCode + " : " + response.StatusDescription : errorData.Error + " : " + errorData.ErrorMessage);
                    }
                }

                var jsonResponse = response.Content;
                // The same model string that chose the endpoint decides how the reply is decoded;
                // an unrecognised model gives null.
                return GetDataBasedOnModel(model, jsonResponse);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <inheritdoc />
        public async Task<Data> GetImageInferenceDataAsync(string imageName, string model, float pixelSize, string genericEndpoint = "", uint anchorThreshold = 0, string direction = "")
        {
            try
            {
                // Feature thresholds, lamella type and refine range are not passed on, so
                // InitializeClient uses its defaults: null, Api.Exsolve and null.
                var client = InitializeClient(imageName, model, pixelSize, out var request, genericEndpoint, anchorThreshold, direction);
                // The token cancels the request 20000 ms, that is 20 seconds, after it is created.
                var tokenSource = new CancellationTokenSource(20000);
                // The status is not checked here: the reply content goes straight to
                // GetDataBasedOnModel.
                var jsonResponse = (await client.ExecuteTaskAsync(request, tokenSource.Token)).Content;
                return GetDataBasedOnModel(model, jsonResponse);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion Inference

        #region Configuration
        ///<inheritdoc/>
        public List<DeviceConfiguration> GetDeviceConfiguration()
        {
            // The device endpoint is read with GET, written with POST and cleared with DELETE.
            var client = InitializeTrainClientGet(TrainApiEnum.DeviceConfiguration, null, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.DeviceConfiguration)).DeviceConfigurationList;
            return data;
        }
        ///<inheritdoc/>
        public bool CreateDevice(DeviceConfiguration configuration)
        {
            // The configuration is serialized as the POST body by the DeviceConfiguration case of
            // InitializeTrainClient.
            var client = InitializeTrainClient(TrainApiEnum.DeviceConfiguration, null, null, configuration, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.DeviceConfiguration)).Success;
            return data == 1;
        }
        ///<inheritdoc/>
        public bool DeleteDevice(string deviceName)
        {
            var deviceConfig = new DeviceConfiguration { DeviceName = deviceName };
            // Only the name is needed; InitializeTrainClientDelete sends it as the device_name
            // query parameter, not as a body.
            var client = InitializeTrainClientDelete(TrainApiEnum.DeviceConfiguration, deviceConfig, out var request);
            var data = ((Data)RequestData(client, request, TrainApiEnum.DeviceConfiguration)).Success;
            return data == 1;
        }
        #endregion Configuration

        /// <summary>
        /// Deserializes an inference reply according to the model that produced it. Models in the
        /// first group also return segmentation and key point images, which are decoded from base64
        /// into Image objects on the returned Data. DeviceLineRoi is deserialized as it is, and any
        /// other model, or an empty reply, gives null.
        /// </summary>
        private static Data GetDataBasedOnModel(string model, string jsonResponse)
        {
            Data data = null;
            switch (model)
            {
                case Api.LamellaPose:
                case Api.ThinWindow:
                case Api.ThinWindowLine:
                case Api.Diamonds:
                case Api.NanoWires:
                case Api.Breadloaf:
                case Api.GenericDevice:
                case Api.GenericDeviceAnchors:
                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        data = JsonConvert.DeserializeObject<Data>(jsonResponse);
                        if (data != null)
                        {
                            data.SegmentationImage = Base64ToImage(data.SegmentationImageBase64);
                            data.KeyPointImage = Base64ToImage(data.KeyPointImageBase64);
                        }
                    }
                    break;
                // DeviceLineRoi replies carry no images to decode.
                case Api.DeviceLineRoi:
                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        data = JsonConvert.DeserializeObject<Data>(jsonResponse);
                    }
                    break;
            }

            return data;
        }

        /// <summary>
        /// Shared by success and error paths; a null or empty body gives null, not an exception.
        /// </summary>
        private static Data GetDataFromJson(string jsonResponse)
        {
            Data data = null;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                data = JsonConvert.DeserializeObject<Data>(jsonResponse);
            }

            return data;
        }

        private static DataList GetDataListFromJson(string jsonResponse)
        {
            DataList data = null;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                data = JsonConvert.DeserializeObject<DataList>(jsonResponse);
            }

            return data;
        }

        /// <summary>
        /// Reads a reply that is a bare JSON array, such as ["cpu", "gpu"], into a string list; an
        /// empty body gives null.
        /// </summary>
        private static List<string> GetListFromJson(string jsonResponse)
        {
            List<string> data = null;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                data = JsonConvert.DeserializeObject<List<string>>(jsonResponse);
            }

            return data;
        }

        /// <summary>
        /// Builds the inference POST for a single image. The file is checked, loaded, and encoded
        /// as a base64 TIFF whatever its original format; the model string then picks both the
        /// endpoint and which fields go into the Lamella JSON. An unrecognised model leaves the
        /// endpoint and body empty, so the request goes to the server root with an empty body.
        /// </summary>
        private RestClient InitializeClient(string imageName, string model, float pixelSize, out RestRequest request, string genericEndpoint = "", uint anchorThreshold = 0, string direction = "", FeatureThresholds featureThresholds = null, string lamellaType = Api.Exsolve, float? refineRange = null)
        {
            ValidateImage(imageName);
            var image = new BitmapImage(new Uri(imageName, UriKind.RelativeOrAbsolute));

            var client = new RestClient(ServerName + ":" + ServerPort);
            string endpoint = string.Empty;
            string jsonToSend = string.Empty;
            var base64Image = ImageToBase64(image);
            // Only the bare file name is sent, so "C:\scans\cell.tif" is sent as "cell.tif".
            var fileNameWithoutDirectories = Path.GetFileName(imageName);

            switch (model)
            {
                case Api.LamellaPose:
                    endpoint = ApiEnum.LamellaPose.Endpoint();
                    // LamellaPose and ThinWindowLine are the only models that forward the caller's
                    // lamellaType; the device models below always send Api.Exsolve.
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, lamellaType: lamellaType, refineRange: refineRange);
                    break;
                case Api.ThinWindow:
                    endpoint = ApiEnum.ThinWindow.Endpoint();
                    // ThinWindow and DeviceLineRoi send only pixel size, file name and image; the
                    // other Lamella fields keep JsonToSend's defaults.
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image);
                    break;
                case Api.ThinWindowLine:
                    endpoint = ApiEnum.ThinWindowLine.Endpoint();
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, lamellaType: lamellaType, refineRange: refineRange);
                    break;
                case Api.DeviceLineRoi:
                    endpoint = ApiEnum.DeviceLineRoi.Endpoint();
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image);
                    break;
                case Api.NanoWires:
                    endpoint = ApiEnum.NanoWires.Endpoint();
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, direction, featureThresholds, Api.Exsolve, refineRange);
                    break;
                case Api.Diamonds:
                    endpoint = ApiEnum.Diamonds.Endpoint();
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, direction, featureThresholds, Api.Exsolve, refineRange);
                    break;
                case Api.Breadloaf:
                    endpoint = ApiEnum.Breadloaf.Endpoint();
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, direction, featureThresholds, Api.Exsolve, refineRange);
                    break;
                case Api.GenericDevice:
                    // The caller's suffix is appended to the base generic endpoint, which lets one
                    // model reach several server routes.
                    endpoint = ApiEnum.GenericDevice.Endpoint() + genericEndpoint;
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, direction, featureThresholds, Api.Exsolve, refineRange);
                    break;
                case Api.GenericDeviceAnchors:
                    endpoint = ApiEnum.GenericDeviceAnchors.Endpoint() + genericEndpoint;
                    jsonToSend = JsonToSend(pixelSize, fileNameWithoutDirectories, base64Image, anchorThreshold, direction, featureThresholds, Api.Exsolve, refineRange);
                    break;
            }
            request = new RestRequest(endpoint, Method.POST);
            //the following two are needed, otherwise it will disconnect after 100 seconds
            request.AddHeader("Connection", "Keep-Alive");
            request.AddHeader("Keep-Alive", "timeout=600");
            // The JSON string is the raw request body, sent with a UTF-8 JSON content type.
            request.AddParameter("application/json; charset=utf-8", jsonToSend, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Json;

            return client;
        }

        /// <summary>
        /// Builds a bodiless GET for an inference endpoint; it takes no query parameters.
        /// </summary>
        private RestClient InitializeClientGet(ApiEnum apiMethod, out RestRequest request)
        {
            try
            {
                var client = new RestClient(ServerName + ":" + ServerPort);
                request = new RestRequest(apiMethod.Endpoint(), Method.GET);

                //the following two are needed, otherwise it will disconnect after 100 seconds
                request.AddHeader("Connection", "Keep-Alive");
                request.AddHeader("Keep-Alive", "timeout=600");
                request.RequestFormat = DataFormat.Json;

                return client;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds a POST for a training or configuration endpoint and picks which argument to
        /// serialize as the body from apiMethod. Arguments that a given method does not use may be
        /// null; enum values with no case here, such as TrainTerminate, post an empty body.
        /// </summary>
        private RestClient InitializeTrainClient(TrainApiEnum apiMethod, Training training, ProjectDetails projectDetails, DeviceConfiguration deviceConfiguration, out RestRequest request)
        {

            try
            {
                var client = new RestClient(ServerName + ":" + ServerPort);
                var jsonToSend = string.Empty;
                switch (apiMethod)
                {
                    case TrainApiEnum.UploadTrainData:
                    case TrainApiEnum.UpdateTrainData:
                        // All three files of each item (image, segmentation and key point) must
                        // exist and have a listed extension, or the whole upload stops with
                        // FileNotFoundException before anything is sent.
                        foreach (var dataItem in training.DataSetList)
                        {
                            var imageHash = "";
                            ValidateImage(dataItem.ImageFileName);
                            // The empty hash asks ReduceImageSize to hash the reduced main image;
                            // that hash becomes the item's UserTag. With no resize size set,
                            // ReduceImageSize returns early and UserTag stays empty.
                            dataItem.Image = ImageToBase64(CreateReducedImage(dataItem.ImageFileName, training.ResizeImageWidthTo, training.ResizeImageHeightTo, ref imageHash));
                            dataItem.UserTag = imageHash;
                            // "Skip" tells ReduceImageSize not to hash or write a .hash file, so
                            // only the main image of each item gets one.
                            imageHash = "Skip";

                            ValidateImage(dataItem.SegmentationFileName);
                            dataItem.Segmentation = ImageToBase64(CreateReducedImage(dataItem.SegmentationFileName, training.ResizeImageWidthTo, training.ResizeImageHeightTo, ref imageHash));
                            imageHash = "Skip";

                            ValidateImage(dataItem.KeypointFileName);
                            dataItem.Keypoint = ImageToBase64(CreateReducedImage(dataItem.KeypointFileName, training.ResizeImageWidthTo, training.ResizeImageHeightTo, ref imageHash));
                        }
                        // Serialized only after the loop, so the body carries the base64 images
                        // just written into each item.
                        jsonToSend = JsonConvert.SerializeObject(training);
                        break;
                    case TrainApiEnum.DeleteData:
                    case TrainApiEnum.DeleteAllData:
                    case TrainApiEnum.DeleteProject:
                    case TrainApiEnum.TrainReset:
                        jsonToSend = JsonConvert.SerializeObject(projectDetails);
                        break;
                    case TrainApiEnum.TrainApply:
                        jsonToSend = JsonConvert.SerializeObject(training.DataApplyParams);
                        break;
                    case TrainApiEnum.CreateProject:
                    case TrainApiEnum.TrainDnn:
                    case TrainApiEnum.EvalDnn:
                        jsonToSend = JsonConvert.SerializeObject(training);
                        break;
                    case TrainApiEnum.DeviceConfiguration:
                        jsonToSend = JsonConvert.SerializeObject(deviceConfiguration);
                        break;
                }

                // The endpoint comes from the enum, and the POST method is the same for every case
                // in the switch.
                request = new RestRequest(apiMethod.Endpoint(), Method.POST);

                //the following two are needed, otherwise it will disconnect after 100 seconds
                request.AddHeader("Connection", "Keep-Alive");
                request.AddHeader("Keep-Alive", "timeout=600");

                request.AddParameter("application/json; charset=utf-8", jsonToSend, ParameterType.RequestBody);
                request.RequestFormat = DataFormat.Json;

                return client;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes a resized copy into an ImageCache folder beside the source and returns it as a
        /// BitmapImage for encoding. A cached file with the same name is overwritten, and imageHash
        /// is passed through to ReduceImageSize.
        /// </summary>
        private BitmapImage CreateReducedImage(string imageFileName, uint resizeWidthTo, uint resizeHeightTo, ref string imageHash)
        {
            // For "C:\data\img1.png" the cache folder is "C:\data\ImageCache" and the copy is
            // "C:\data\ImageCache\img1.png".
            var cacheDirectory = Path.Combine(Path.GetDirectoryName(imageFileName), "ImageCache");
            var filename = Path.GetFileName(imageFileName);
            var renamedOutput = Path.Combine(cacheDirectory, filename);
            if (!Directory.Exists(cacheDirectory))
            {
                Directory.CreateDirectory(cacheDirectory);
            }

            ReduceImageSize(imageFileName, renamedOutput, resizeWidthTo, resizeHeightTo, ref imageHash, messageCallback);

            // without a size to reduce to, ReduceImageSize writes nothing and the image is sent as it is
            return new BitmapImage(new Uri(resizeWidthTo == 0 || resizeHeightTo == 0 ? imageFileName : renamedOutput, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Builds a DELETE for a device endpoint; the device is named in the query string, not in a
        /// body.
        /// </summary>
        private RestClient InitializeTrainClientDelete(TrainApiEnum apiMethod, DeviceConfiguration deviceConfiguration, out RestRequest request)
        {
            try
            {
                var client = new RestClient(ServerName + ":" + ServerPort);

                request = new RestRequest(apiMethod.Endpoint(), Method.DELETE);

                //the following two are needed, otherwise it will disconnect after 100 seconds
                request.AddHeader("Connection", "Keep-Alive");
                request.AddHeader("Keep-Alive", "timeout=600");

                // A null configuration or device name adds no parameter.
                if (deviceConfiguration?.DeviceName != null) { request.AddQueryParameter("device_name", deviceConfiguration.DeviceName); }
                request.RequestFormat = DataFormat.Json;
                return client;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds a GET for a training endpoint; projectDetails may be null, and then no query
        /// parameters are added.
        /// </summary>
        private RestClient InitializeTrainClientGet(TrainApiEnum apiMethod, ProjectDetails projectDetails, out RestRequest request)
        {
            try
            {
                var client = new RestClient(ServerName + ":" + ServerPort);

                request = new RestRequest(apiMethod.Endpoint(), Method.GET);

                //the following two are needed, otherwise it will disconnect after 100 seconds
                request.AddHeader("Connection", "Keep-Alive");
                request.AddHeader("Keep-Alive", "timeout=600");

                // Each name goes into the query only when it is set, so the server receives just
                // the filters the caller filled in.
                if (projectDetails?.ProjectName != null) { request.AddQueryParameter("project_name", projectDetails.ProjectName); }
                if (projectDetails?.ClassName != null) { request.AddQueryParameter("class_name", projectDetails.ClassName); }
                if (projectDetails?.DataName != null) { request.AddQueryParameter("data_name", projectDetails.DataName); }
                // A size of 0 means no resize is requested and leaves the parameter out;
                // DesiredSizeX 512 adds resize_x=512.
                if (projectDetails != null && projectDetails.DesiredSizeX != 0) { request.AddQueryParameter("resize_x", projectDetails.DesiredSizeX.ToString()); }
                if (projectDetails != null && projectDetails.DesiredSizeY != 0) { request.AddQueryParameter("resize_y", projectDetails.DesiredSizeY.ToString()); }
                request.RequestFormat = DataFormat.Json;
                return client;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Packs one inference request into a Lamella object and serializes it; arguments that are
        /// left out keep their defaults, such as an empty direction and Api.Exsolve.
        /// </summary>
        private static string JsonToSend(float pixelSize, string filename, string base64Image, uint anchorThreshold = 0, 
            string direction = "", FeatureThresholds featureThresholds = null, string lamellaType = Api.Exsolve, float? refineRange = null)
        {
            var lamella = new Lamella
            {
                FileName = filename,
                PixelSize = pixelSize,
                Image = base64Image,
                AnchorThreshold = anchorThreshold,
                Direction = direction,
                FeatureThresholds = featureThresholds,
                LamellaType = lamellaType,
                RefineRange = refineRange
            };
            return JsonConvert.SerializeObject(lamella);
        }

        /// <summary>
        /// Reduces the size of a given image to the provided width and height if it was larger than the provided dimensions
        /// and writes the results to the output filename.
        /// </summary>
        /// <param name="imageFilename">Full filename (with path) of an image to reduce</param>
        /// <param name="outputFilename">Full filename (with path) to write normalized image to</param>
        /// <param name="resizeWidthTo">Image width will be resized to this value</param
        /// <param name="resizeHeightTo">Image height will be resized to this value</param
        ///  <param name="msgCallback">A callback function for handling any errors</param
        public static void ReduceImageSize(string imageFilename, string outputFilename, uint resizeWidthTo, uint resizeHeightTo, ref string imageHash, Action<string,int> msgCallback = null)
        {
            // With either size at 0 nothing is written and imageHash is left as it was, so
            // CreateReducedImage falls back to the source file.
            if (resizeWidthTo == 0 || resizeHeightTo == 0)
            {
                return;
            }

            // OpenCV loads the image as grayscale, so colour images are stored as single-channel
            // images in the output.
            using (var imageToReduce = new OpenCvSharp.Mat(imageFilename, OpenCvSharp.ImreadModes.Grayscale))
            {
                // Both ratios are rounded to four places before comparing: a 1024 x 768 image
                // gives 1.3333, and a 512 x 512 target gives 1.0.
                var originalAspectRatio = Math.Round(((double)imageToReduce.Width / imageToReduce.Height), 4);
                var targetAspectRatio = Math.Round(((double)resizeWidthTo / resizeHeightTo), 4);

                // A ratio change only raises a warning (level 1); the resize still goes ahead.
                if (originalAspectRatio != targetAspectRatio && msgCallback!=null)
                {
                    msgCallback(string.Format("WARNING: The image aspect ration is being changed for image {0} from {1} to {2}.", imageFilename, originalAspectRatio, targetAspectRatio), 1);
                }

                // The image is resized to exactly this size whether it is larger or smaller, and
                // the aspect ratio is not kept.
                var newSize = new OpenCvSharp.Size(resizeWidthTo, resizeHeightTo);

                using (var reducedImage = imageToReduce.Resize(newSize))
                {
                    OpenCvSharp.Cv2.ImWrite(outputFilename, reducedImage);
                    // The hash is taken from the written output file, not from the source, so it
                    // describes the image that is sent.
                    if (imageHash != "Skip")
                    {
                        imageHash = Hash.ComputeFromFile(outputFilename);
                        // The hash sits beside the output file under the same name:
                        // "ImageCache\img1.png" gives "ImageCache\img1.hash".
                        File.WriteAllText(Path.Combine(Path.GetDirectoryName(outputFilename), Path.GetFileNameWithoutExtension(outputFilename) + ".hash"), imageHash);
                    }
                }
            }
        }

        /// <summary>
        /// Throws FileNotFoundException both for a missing file and for an extension not in
        /// validImageExtensions, so callers cannot tell the two apart by exception type.
        /// </summary>
        private void ValidateImage(string imageFilename)
        {
            if (!File.Exists(imageFilename))
            {
                throw new FileNotFoundException(string.Format("Could not find file: {0}.", imageFilename));
            }

            var ext = Path.GetExtension(imageFilename);
            // Path.GetExtension keeps the dot, matching the list entries such as ".tif"; a file
            // with no extension gives an empty string and is rejected.
            if (!validImageExtensions.Contains(ext))
            {
                throw new FileNotFoundException(string.Format("File: {0} is not a valid image format.", imageFilename));
            }
        }

        /// <summary>
        /// Always encodes a single frame as TIFF, so PNG and JPEG sources are converted before they
        /// are base64-encoded.
        /// </summary>
        private string ImageToBase64(BitmapImage currentImage)
        {
            var encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(currentImage));
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Returns null for a null or empty string, so missing images in a reply become null
        /// properties, not errors.
        /// </summary>
        private static Image Base64ToImage(string base64String)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                return null;
            }

            // A string that is not valid base64 makes Convert.FromBase64String throw
            // FormatException.
            var imageBytes = Convert.FromBase64String(base64String);
            // the image reads its stream for as long as it lives, so the stream is not disposed here
            var ms = new MemoryStream(imageBytes, 0, imageBytes.Length);
            return Image.FromStream(ms, true);
        }
    }
}
