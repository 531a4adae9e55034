using GalaSoft.MvvmLight.Messaging;
using SegmenterZoom.Events;
using SegmenterZoom.ViewModel;
using Xunit;

namespace A2DLabeler.Tests
{
    /// <summary>The Device Segmenter's jobs whose view models run without WPF.</summary>
    public class DeviceSegmenterTests
    {
        [Fact]
        public void AppliedServersAreKeptInTheSettingsAndTheTrainingIsToldOfTheTrainingServer()
        {
            var before = new MiscConfigViewModel();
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
    }
}
