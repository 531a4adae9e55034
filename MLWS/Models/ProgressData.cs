/*
 * Pairs training progress entries with status messages, as returned by GetTrainingStatus.
 */
using System.Collections.Generic;

namespace MLWS.Models
{
    public class ProgressData
    {
        public List<ProgressItem> ProgressList { get; set; }
        public List<string> StatusMessages { get; set; }
    }
}
