/*
 * Exercises the Device Segmenter's server settings and device editor view models against a local
 * ML server from WebServiceTests.StartServer, checking what they store and which messages they
 * send. The tests change the program's shared settings. Each one saves the values it touches first
 * and writes them back in a finally block, either through the settings view's own apply command or
 * through WithTrainingServer, which points the training server at the local server for the length
 * of a test. Messenger.Default carries the notifications that two of the tests listen to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MLWS;
using MLWS.Models;
using SegmentationData.Events;
using SegmenterZoom.Events;
using SegmenterZoom.ViewModel;
using Xunit;

// the tests share the program's Messenger, whose notifications some of them count, and its settings
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace A2DLabeler.Tests
{
    /// <summary>The Device Segmenter's jobs whose view models run without WPF.</summary>
    public class DeviceSegmenterTests
    {
        [Fact]
        public void AppliedServersAreKeptInTheSettingsAndTheTrainingIsToldOfTheTrainingServer()
        {
            var before = new MiscConfigViewModel();
            // The current pending values are taken first so that the finally block can apply them
            // again and leave the user's settings as they were, even when an assertion fails.
            string trainingServer = before.PendingTrainingServerName, inferenceServer = before.PendingInferenceServerName;
            uint trainingPort = before.PendingTrainingServerPort, inferencePort = before.PendingInferenceServerPort;
            string told = null;
            var recipient = new object();
            Messenger.Default.Register<ServerNameChangedEvent>(recipient, e => told = e.Name);
            try
            {
                before.PendingTrainingServerName = "trainhost";
                before.PendingTrainingServerPort = 8101;
                before.PendingInferenceServerName = "inferhost";
                before.PendingInferenceServerPort = 8102;
                before.ApplyConfigCommand.Execute(null);

                // the settings as a new settings view reads them
                var after = new MiscConfigViewModel();
                Assert.Equal("trainhost", after.PendingTrainingServerName);
                Assert.Equal(8101u, after.PendingTrainingServerPort);
                Assert.Equal("inferhost", after.PendingInferenceServerName);
                Assert.Equal(8102u, after.PendingInferenceServerPort);
                Assert.Equal("http://trainhost", told);
            }
            finally
            {
                before.PendingTrainingServerName = trainingServer;
                before.PendingTrainingServerPort = trainingPort;
                before.PendingInferenceServerName = inferenceServer;
                before.PendingInferenceServerPort = inferencePort;
                before.ApplyConfigCommand.Execute(null);
            }
        }

        [Fact]
        public void AnEditedDeviceKeepsItsSegmentWeightsOnTheServerAndAnEditWithAnInvalidColourKeepsTheDevice()
        {
            WithTrainingServer(server =>
            {
                var config = new ConfigViewModel();
                config.AddNewDeviceCommand.Execute(null);
                config.PendingDevice.Name = "Chip";
                config.AddNewSegmentCommand.Execute(null);
                config.AddNewSegmentCommand.Execute(null);
                config.PendingDeviceSegmentList[0].Weight = 2;
                config.PendingDeviceSegmentList[1].Weight = 3;
                config.ApplyPendingDeviceCommand.Execute(null);

                config.EditItemCommand.Execute("Chip");
                config.ApplyPendingDeviceCommand.Execute(null);

                // The device has two segments weighted 2 and 3, and it was then edited and applied
                // unchanged. The server is expected to hold three weights, 1 first and then these
                // two, so the edit must neither add nor drop a weight.
                var stored = new WebService("http://127.0.0.1", server.Port).GetDeviceConfiguration().Single(d => d.DeviceName == "Chip");
                Assert.Equal(new[] { 1f, 2f, 3f }, stored.ClassWeights);

                config.EditItemCommand.Execute("Chip");
                // Five hex digits are not a valid colour. Applying must neither drop the device
                // from the list nor close the edit pane, which stays visible.
                config.PendingDeviceSegmentList[0].Color = "#12345";
                config.ApplyPendingDeviceCommand.Execute(null);

                Assert.Contains(config.DeviceList, d => d.Name == "Chip");
                Assert.Equal(Visibility.Visible, config.PendingDeviceEditVisibility);
            });
        }

        [Fact]
        public void TheFirstServerDeviceIsSelectedWhenNoneIsStored_AReadOnlyDeviceIsEditedWithoutError_AndADeletedDeviceStaysDeleted()
        {
            var errors = new List<string>();
            // The list itself is the recipient and only Error notifications are kept, so the empty
            // check below fails on any error raised while the read-only device is edited.
            Messenger.Default.Register<NotificationEvent>(errors, e => { if (e.NotificationType == AlertLevel.Error) errors.Add(e.NotificationMessage); });
            WithTrainingServer(server =>
            {
                var webService = new WebService("http://127.0.0.1", server.Port);
                // Preconfigured marks the device as read-only. It is made on the server before the
                // view model is built, so the new view model finds it as its only device and
                // selects it.
                webService.CreateDevice(new DeviceConfiguration
                {
                    DeviceName = "Lamella", Preconfigured = true, ClassNames = new List<string> { "Background", "Edge" }, ClassColors = new List<string> { "Transparent", "#00ff00" },
                    ClassWeights = new List<float> { 1, 1 }, KeypointNames = new List<string> { "0" }, KeypointWeights = new List<float> { 1 }, KeypointRadius = new List<float> { 0 }
                });
                var config = new ConfigViewModel();
                Assert.Same(config.DeviceList.Single(), config.SelectedDevice);

                config.EditItemCommand.Execute("Lamella");
                config.ApplyPendingDeviceCommand.Execute(null);
                Assert.Empty(errors);

                config.AddNewDeviceCommand.Execute(null);
                config.PendingDevice.Name = "Chip";
                config.AddNewSegmentCommand.Execute(null);
                config.ApplyPendingDeviceCommand.Execute(null);
                // Deleting right after applying checks that the deletion reaches the server and
                // that a fresh view model, reading the devices again, does not bring the device
                // back.
                config.DeleteItemCommand.Execute("Chip");

                Assert.Equal(new[] { "Lamella" }, webService.GetDeviceConfiguration().Select(d => d.DeviceName));
                Assert.Equal(new[] { "Lamella" }, new ConfigViewModel().DeviceList.Select(d => d.Name));
            });
        }

        /// <summary>Runs a test with the settings' training server pointed at the ML server stand-in, then restores them.</summary>
        private static void WithTrainingServer(Action<MlServer.Server> test)
        {
            var server = WebServiceTests.StartServer();
            var settings = SegmenterZoom.Properties.Settings.Default;
            // DeviceConfig is not changed here but is saved and restored with the server settings,
            // so whatever a test's view models store in it is undone. Save then writes the
            // restored values back.
            string serverName = settings.TrainServerName, deviceConfig = settings.DeviceConfig;
            uint serverPort = settings.TrainServerPort;
            try
            {
                settings.TrainServerName = "http://127.0.0.1";
                settings.TrainServerPort = (uint)server.Port;
                test(server);
            }
            finally
            {
                server.Stop();
                settings.TrainServerName = serverName;
                settings.TrainServerPort = serverPort;
                settings.DeviceConfig = deviceConfig;
                settings.Save();
            }
        }
    }
}
