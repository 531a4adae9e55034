/*
 * Lists the operations of a versioned training service, each member tagged with a
 * DescriptionAttribute that holds its relative URL path, so a member can be turned into an
 * endpoint path by reading its attribute through reflection.
 */
using System.ComponentModel;

namespace MLWS.Models
{
  
    
    /// <summary>
    /// Member values are implicit, counting from 0 in declaration order, so inserting or reordering
    /// members changes the numbers of the ones after them.
    /// </summary>
    public enum TrainApiEnum
    {
        [Description(@"api/v1/upload-train-data")]
        UploadTrainData,

        [Description(@"api/v1/update-train-data")]
        UpdateTrainData,

        [Description(@"api/v1/list-data")]
        ListData,

        [Description(@"api/v1/list-meta-data")]
        ListMetaData,

        [Description(@"api/v1/list-classes")]
        ListClasses,

        [Description(@"api/v1/create-project")]
        CreateProject,

        [Description(@"api/v1/get-data")]
        GetData,

        [Description(@"api/v1/get-all-data")]
        GetAllData,

        [Description(@"api/v1/delete-data")]
        DeleteData,

        [Description(@"api/v1/delete-all-data")]
        DeleteAllData,

        [Description(@"api/v1/delete-project")]
        DeleteProject,

        [Description(@"api/v1/train-dnn")]
        TrainDnn,

        [Description(@"api/v1/train-get-status")]
        TrainGetStatus,

        [Description(@"api/v1/train-is-done")]
        TrainIsDone,

        [Description(@"api/v1/train-terminate")]
        TrainTerminate,

        [Description(@"api/v1/train-reset")]
        TrainReset,

        [Description(@"api/v1/train-apply")]
        TrainApply,

        [Description(@"api/v1/eval-dnn")]
        EvalDnn,

        /// <summary>
        /// The member name and its path differ here, "configuration" versus "definition", so look
        /// up paths by attribute rather than by name.
        /// </summary>
        [Description(@"api/v1/device-definition")]
        DeviceConfiguration,

    }


}
