using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MLWS;
using SegmenterZoom.Properties;

namespace SegmenterZoom.Utilities
{
    /// <summary>
    /// The program's calls to the ML server that several views make.
    /// </summary>
    public class MlServer
    {
        /// <summary>
        /// The names of the trained devices (e.g. "Device_2024-01-31-10-15") the server offers for inference.
        /// </summary>
        public Task<List<string>> GetAvailableDevicesAsync(string serverName, uint serverPort)
        {
            return Task.Run(() => new WebService(serverName, serverPort).GetAvailableDevicesForInference());
        }

        /// <summary>
        /// Shows the log of the training server.
        /// </summary>
        public void ShowServerLog()
        {
            var webService = new WebService(Settings.Default.TrainServerName, Settings.Default.TrainServerPort);
            List<string> log = webService.GetLogsForInference();
            ViewWindow.Show("Server log", string.Join(Environment.NewLine, log), 750, 500);
        }
    }
}
