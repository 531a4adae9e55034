/*
 * Tests MLWS.WebService against an in-process MlServer.Server started on a free loopback port for
 * each test instance. Each test first sets up the server's state by posting raw JSON to /api/v1
 * endpoints through Post. It then checks what WebService parses from the server's replies:
 * devices, data listings and images, training progress, and errors. Tiff builds the uniform gray,
 * base64-encoded TIFF images used as uploaded data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MLWS;
using MLWS.Models;
using Newtonsoft.Json;
using Xunit;

namespace A2DLabeler.Tests
{
    /// <summary>MLWS.WebService against the ML server stand-in, whose state each test sets up over HTTP.</summary>
    public class WebServiceTests : IDisposable
    {
        private readonly MlServer.Server server;
        private readonly WebService webService;

        public WebServiceTests()
        {
            server = StartServer();
            webService = new WebService("http://127.0.0.1", server.Port);
        }

        /// <summary>Starts the ML server stand-in on a free port of this machine.</summary>
        internal static MlServer.Server StartServer()
        {
            // Port 0 lets the system pick a free port; the probe is stopped to release that port
            // before the server binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new MlServer.Server(port);
            server.Start();
            return server;
        }

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void DeviceDefinitionsAreListedAndADeletedDeviceIsGone()
        {
            Post("device-definition", new { device_name = "Chip", class_names = new[] { "Background", "Gate" }, keypoint_radius = new[] { 0f, 4f }, pixel_size = 2.5f });
            // This device is posted without keypoint radius or pixel size.
            Post("device-definition", new { device_name = "Wire", class_names = new[] { "Background" } });

            var devices = webService.GetDeviceConfiguration();
            // Devices come back in the order they were posted.
            Assert.Equal(new[] { "Chip", "Wire" }, devices.Select(d => d.DeviceName));
            Assert.Equal(new[] { "Background", "Gate" }, devices[0].ClassNames);
            Assert.Equal(4f, devices[0].KeypointRadius.Last());
            Assert.Equal(2.5f, devices[0].PixelSize);

            Assert.True(webService.DeleteDevice("Chip"));
            Assert.Equal(new[] { "Wire" }, webService.GetDeviceConfiguration().Select(d => d.DeviceName));
        }

        [Fact]
        public void UploadedDataIsListedAndReturned()
        {
            // A 6 by 4 image with gray 200 and a segmentation whose every pixel is 1, which the
            // later pixel checks rely on.
            var image = Tiff(6, 4, 200);
            var segmentation = Tiff(6, 4, 1);
            Post("upload-train-data", new
            {
                class_name = "Chip",
                data_set = new[]
                {
                    new { image, segmentation_image = segmentation, keypoint_image = segmentation, pixel_size = 2.5f, user_tag = "hash-1" },
                    new { image = Tiff(3, 5, 90), segmentation_image = segmentation, keypoint_image = segmentation, pixel_size = 2.5f, user_tag = "hash-2" }
                }
            });
            // This item belongs to class Wire, so the Chip listings below count only the two Chip
            // items.
            Post("upload-train-data", new { class_name = "Wire", data_set = new[] { new { image, segmentation_image = image, keypoint_image = image, pixel_size = 1f, user_tag = "hash-3" } } });
            // Chip_1 ties a project name to class Chip; GetAllData below looks up data by this
            // name.
            Post("create-project", new { project_name = "Chip_1", class_name = "Chip" });
            // An upload item with only an image field is rejected with an error status, which
            // WebClient raises as WebException; the count of 2 below shows nothing was added.
            Assert.Throws<WebException>(() => Post("upload-train-data", new { class_name = "Chip", data_set = new[] { new { image = "bm90IGFuIGltYWdl" } } }));

            var names = webService.ListData(new ProjectDetails { ClassName = "Chip" });
            Assert.Equal(2, names.Count);

            var metaData = webService.ListMetaData(new ProjectDetails { ClassName = "Chip" });
            // Metadata comes in the same order as the names from ListData.
            Assert.Equal(names, metaData.Select(m => m.Name));
            Assert.Equal(new[] { "hash-1", "hash-2" }, metaData.Select(m => m.UserTag));
            Assert.Equal(new[] { 3, 5 }, new[] { metaData[1].Width, metaData[1].Height });
            Assert.Equal(2.5f, metaData[0].PixelSize);

            var dataItem = webService.GetData(new ProjectDetails { DataName = names[0] });
            Assert.Equal("hash-1", dataItem.UserTag);
            Assert.Equal(new Size(6, 4), dataItem.Image.Size);
            // (5, 3) is the bottom-right pixel of the 6 by 4 image.
            Assert.Equal(200, ((Bitmap)dataItem.Image).GetPixel(5, 3).R);
            Assert.Equal(1, ((Bitmap)dataItem.SegmentationImage).GetPixel(0, 0).R);
            // Asking for 12 by 8 doubles both sides; the new corner (11, 7) still holds
            // segmentation value 1.
            var resized = webService.GetData(new ProjectDetails { DataName = names[0], DesiredSizeX = 12, DesiredSizeY = 8 });
            Assert.Equal(new Size(12, 8), resized.Image.Size);
            Assert.Equal(new Size(12, 8), resized.KeyPointImage.Size);
            Assert.Equal(1, ((Bitmap)resized.SegmentationImage).GetPixel(11, 7).R);

            var allData = webService.GetAllData(new ProjectDetails { ProjectName = "Chip_1" });
            // GetAllData returns the base64 strings exactly as uploaded.
            Assert.Equal(new[] { image, segmentation, segmentation }, new[] { allData[0].ImageBase64, allData[0].SegmentationImageBase64, allData[0].KeyPointImageBase64 });
            Assert.Equal(new[] { "hash-1", "hash-2" }, allData.Select(d => d.UserTag));
        }

        [Fact]
        public void TrainingReportsProgressThenDone()
        {
            var image = Tiff(4, 4, 120);
            Post("upload-train-data", new { class_name = "Chip", data_set = new[] { new { image, segmentation_image = image, keypoint_image = image, pixel_size = 1f, user_tag = "hash-1" } } });
            Post("create-project", new { project_name = "Chip_7", class_name = "Chip" });
            Post("train-dnn", new { project_name = "Chip_7", train_parameters = new { max_epochs = 8 } });

            // Seeding with 0 makes the first poll report an epoch above 0.
            var lastEpochs = new List<int> { 0 };
            // IsTrainingDone returns 0 while training runs. Every poll must report a higher epoch
            // than the one before, and the count limit fails the test instead of letting it poll
            // forever.
            while (webService.IsTrainingDone() == 0)
            {
                var status = webService.GetTrainingStatus();
                Assert.True(status.ProgressList.Last().Epoch > lastEpochs.Last());
                lastEpochs.Add(status.ProgressList.Last().Epoch);
                Assert.True(lastEpochs.Count < 10);
            }

            // The last epoch equals max_epochs 8, and more than two entries means progress was
            // seen on at least two polls.
            Assert.Equal(8, lastEpochs.Last());
            Assert.True(lastEpochs.Count > 2);
            Assert.Equal(1, webService.IsTrainingDone());
            // Once training finishes, the project name is offered as an inference device.
            Assert.Contains("Chip_7", webService.GetAvailableDevicesForInference());
            Assert.Contains(webService.GetLogsForInference(), line => line.Contains("Training of Chip_7 finished"));
        }

        [Fact]
        public void ServerAndConnectionErrorsReachTheCallerAsJsonException()
        {
            // A server error reaches the caller as JsonException, with the server's text after
            // "bad request : ".
            var notFound = Assert.Throws<JsonException>(() => webService.GetData(new ProjectDetails { DataName = "Image_9" }));
            Assert.StartsWith("bad request : No data were found. Perhaps the data are private", notFound.Message);

            // With the server stopped, the connection failure is reported as JsonException too.
            server.Stop();
            Assert.Throws<JsonException>(() => webService.GetDeviceConfiguration());

            // an error status with an empty body is reported by its status
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{server.Port}/");
                listener.Start();
                // The listener answers one request on the server's old port with 503 and an empty
                // body; the message then starts with that status's HttpStatusCode name.
                listener.BeginGetContext(result => { var context = listener.EndGetContext(result); context.Response.StatusCode = 503; context.Response.Close(); }, null);
                Assert.StartsWith("ServiceUnavailable", Assert.Throws<JsonException>(() => webService.GetDeviceConfiguration()).Message);
            }
        }

        /// <summary>
        /// Sends the body as JSON; WebClient throws WebException on an error status, which the
        /// upload test relies on.
        /// </summary>
        private void Post(string endpoint, object body)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString($"http://127.0.0.1:{server.Port}/api/v1/{endpoint}", JsonConvert.SerializeObject(body));
            }
        }

        /// <summary>
        /// Fills a width by height bitmap with one opaque gray and returns it as base64 TIFF, the
        /// form the upload endpoints take.
        /// </summary>
        internal static string Tiff(int width, int height, int gray)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
                    }
                }

                bitmap.Save(stream, ImageFormat.Tiff);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
