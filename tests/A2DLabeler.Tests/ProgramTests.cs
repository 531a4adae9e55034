/*
 * Checks parts of the program that need no window: the licence check, file name helpers, the
 * feature toggles read from App.config, the notification and loading area view models, and the
 * device list that MlServer reads from a local ML server. The loading test waits in real time and
 * the ML server test trains a project over HTTP, so both take seconds.
 */
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using SegmenterZoom.FeatureToggles;
using SegmenterZoom.Utilities;
using SegmenterZoom.ViewModel;
using Xunit;

namespace A2DLabeler.Tests
{
    /// <summary>The program's code that runs without WPF: licence check, files, feature toggles, the notification and loading areas, the ML server's device list.</summary>
    public class ProgramTests
    {
        [Fact]
        public void TheLicenceCheckRefusesEvenWithAnActivatedLicenceFileAndSaysWhy()
        {
            // the licence file as the licensing tool's activation writes it
            string licenseFile = Path.GetTempFileName();
            // A single FEATURE line for Segmenter. The check must still refuse it, fill in the
            // feature's name and say in the message that there is no licence for it.
            File.WriteAllText(licenseFile, "FEATURE Segmenter mcslmd 1.0 permanent uncounted HOSTID=0011 TS_OK SIGN=1234");
            try
            {
                Assert.False(LicenseCheck.CheckoutLicense("Segmenter", "1", licenseFile, out ULM.Feature feature, out string message));
                Assert.Equal("Segmenter", feature.Name);
                Assert.Contains("No licence for feature \"Segmenter\"", message);
            }
            finally
            {
                File.Delete(licenseFile);
            }
        }

        [Fact]
        public void ReservedWindowsFileNamesAreFoundWithAnyCaseOrExtension()
        {
            Assert.True(FileUtils.IsReservedFileName("nul.txt"));
            Assert.True(FileUtils.IsReservedFileName("Com1"));
            // Only whole reserved names count, with or without an extension. Console starts with
            // CON but is not reserved, and an empty name is not either.
            Assert.False(FileUtils.IsReservedFileName("Console"));
            Assert.False(FileUtils.IsReservedFileName(""));
        }

        [Fact]
        public void AnImagesAnnotationsAreInTheJsonFileBesideIt()
        {
            string image = Path.Combine(Path.GetTempPath(), "Images", "Image_7.tif");
            Assert.Equal(Path.Combine(Path.GetTempPath(), "Images", "Image_7.json"), FileUtils.GetJsonFileName(image));
        }

        [Fact]
        public void TheFeatureTogglesAndSoTheProductNameFollowAppConfig()
        {
            Assert.True(new TrainingFeatureToggle().FeatureEnabled);
            Assert.False(new IOLFeatureToggle().FeatureEnabled);
            Assert.False(new LabelerUiFeatureToggle().FeatureEnabled);
            // With training on and the labeler UI off, the product name is expected to be Device
            // Segmenter.
            Assert.Equal("Device Segmenter", ProductInfo.GetProductName());
        }

        [Fact]
        public void TheNewMessageIconHidesWithTheNotifications()
        {
            var notifications = new NotificationAreaViewModel { MessageCount = 1 };
            Assert.Equal(Visibility.Visible, notifications.NewMessageIconVisibility);

            // Hiding the notifications hides the icon even though the message count is still 1.
            notifications.NotificationsVisibility = Visibility.Collapsed;

            Assert.Equal(Visibility.Collapsed, notifications.NewMessageIconVisibility);
        }

        [Fact]
        public async Task TheLoadingAreaHidesTwoSecondsAfterTheLoadingEnded_UnlessAnotherLoadingStarted()
        {
            var loading = new LoadingAreaViewModel();
            Messenger.Default.Send(new LoadingStartedEvent { LoadingMessage = "Loading the thumbnails..." });
            Messenger.Default.Send(new LoadingEndedEvent { Message = "Thumbnails loaded" });
            // The second start comes before the first end's two seconds are over, so after 2.5
            // seconds the area must still be visible. Only the last end, followed by another 2.5
            // seconds, hides it.
            Messenger.Default.Send(new LoadingStartedEvent { LoadingMessage = "Loading the thumbnails..." });
            await Task.Delay(2500);
            Assert.Equal(Visibility.Visible, loading.LoadingVisibility);

            Messenger.Default.Send(new LoadingEndedEvent { Message = "Thumbnails loaded" });
            await Task.Delay(2500);
            Assert.Equal(Visibility.Hidden, loading.LoadingVisibility);
        }

        [Fact]
        public async Task TheMlServerListsTheTrainedDevices()
        {
            var server = WebServiceTests.StartServer();
            int port = server.Port;
            try
            {
                // MLWS' Training holds WPF points, which Mono cannot load: the projects are created and trained over HTTP, as the client calls
                using (var client = new WebClient())
                {
                    // GETs the endpoint when no JSON is given and POSTs the JSON otherwise, with a
                    // JSON content type either way.
                    string Call(string endpoint, string json)
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        return json == null ? client.DownloadString($"http://127.0.0.1:{port}/api/v1/{endpoint}") : client.UploadString($"http://127.0.0.1:{port}/api/v1/{endpoint}", json);
                    }

                    Call("upload-train-data", "{\"class_name\": \"Chip\", \"data_set\": [{\"image\": \"" + WebServiceTests.Tiff(2, 2, 90) + "\"}]}");
                    Call("create-project", "{\"project_name\": \"Chip_2026-12-10-02-00\", \"class_name\": \"Chip\"}");
                    // Two projects are made for the same class and only the first is trained, so
                    // the device list must hold the trained project alone.
                    Call("create-project", "{\"project_name\": \"Chip_untrained\", \"class_name\": \"Chip\"}");
                    Call("train-dnn", "{\"project_name\": \"Chip_2026-12-10-02-00\", \"train_parameters\": {\"max_epochs\": 2}}");
                    // Polls until the server no longer answers is_done 0, asking for the training
                    // status between polls.
                    while (Call("train-is-done", null).Contains("\"is_done\":0"))
                    {
                        Call("train-get-status", null);
                    }
                }

                var devices = await new SegmenterZoom.Utilities.MlServer().GetAvailableDevicesAsync("http://127.0.0.1", (uint)port);

                Assert.Equal(new[] { "Chip_2026-12-10-02-00" }, devices);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
