// Stands in for the Microscopy Lab ML web service: the endpoints of TrainApiEnum and ApiEnum that MLWS.WebService calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MlServer
{
    /// <summary>
    /// Keeps device definitions, training data, projects and one training run in memory and answers over HTTP on 127.0.0.1.
    /// </summary>
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly List<JObject> devices = new List<JObject>();
        private readonly List<StoredData> data = new List<StoredData>();
        private readonly List<Project> projects = new List<Project>();
        private readonly List<string> logs = new List<string>();
        private TrainingRun run;
        private int lastIndex;

        public Server(int port)
        {
            Port = port;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        public int Port { get; }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            Log("INFO", "Listening on port " + Port);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var status = 200;
            object answer;
            lock (sync)
            {
                try
                {
                    string text;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }

                    var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text) as JObject ?? new JObject();
                    answer = Answer(request.HttpMethod + " " + path, body, request.QueryString);
                }
                catch (ServerError e)
                {
                    status = e.Status;
                    answer = new JObject { ["error"] = e.Error, ["message"] = e.Message };
                    Log("ERROR", path + ": " + e.Message);
                }
                catch (Exception e)
                {
                    status = e is JsonException ? 400 : 500;
                    answer = new JObject { ["error"] = status == 400 ? "bad request" : "internal server error", ["message"] = e.Message };
                    Log("ERROR", path + ": " + e.Message);
                }
            }

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Answer(string call, JObject body, NameValueCollection query)
        {
            switch (call)
            {
                case "GET api/v1/device-definition":
                    return new JObject { ["device_list"] = new JArray(devices) };
                case "POST api/v1/device-definition":
                    return SaveDevice(body);
                case "DELETE api/v1/device-definition":
                    return DeleteDevice(query["device_name"]);
                case "POST api/v1/upload-train-data":
                    return Upload(body, false);
                case "POST api/v1/update-train-data":
                    return Upload(body, true);
                case "GET api/v1/list-data":
                    return new JObject { ["data"] = new JArray(Select(query["project_name"], query["class_name"]).Select(d => d.Name)) };
                case "GET api/v1/list-meta-data":
                    return new JObject { ["meta_data"] = JArray.FromObject(Select(query["project_name"], query["class_name"])) };
                case "GET api/v1/list-classes":
                    return new JObject { ["data"] = new JArray(data.Select(d => d.ClassName).Distinct()) };
                case "GET api/v1/get-data":
                    return GetData(query["data_name"], query["resize_x"], query["resize_y"]);
                case "GET api/v1/get-all-data":
                    return new JObject { ["data"] = new JArray(Select(query["project_name"], query["class_name"]).Select(d => d.Images())) };
                case "POST api/v1/delete-data":
                    return DeleteData(body, false);
                case "POST api/v1/delete-all-data":
                    return DeleteData(body, true);
                case "POST api/v1/create-project":
                    return CreateProject(body);
                case "POST api/v1/delete-project":
                    projects.Remove(FindProject((string)body["project_name"]));
                    Log("INFO", "Project " + body["project_name"] + " deleted");
                    return Success(1);
                case "POST api/v1/train-dnn":
                    return TrainDnn(body);
                case "GET api/v1/train-get-status":
                    return TrainingStatus();
                case "GET api/v1/train-is-done":
                    return new JObject { ["is_done"] = run == null ? 0 : run.Terminated ? 2 : run.Epoch >= run.MaxEpochs ? 1 : 0 };
                case "POST api/v1/train-terminate":
                    return Terminate();
                case "POST api/v1/train-reset":
                    var resetProject = FindProject((string)body["project_name"]);
                    resetProject.Trained = false;
                    run = run?.Project == resetProject ? null : run;
                    Log("INFO", "Training of " + resetProject.Name + " reset");
                    return Success(1);
                case "POST api/v1/train-apply":
                    return Apply(body);
                case "POST api/v1/eval-dnn":
                    return new JObject { ["evaluation_results"] = new JArray(Selected(FindProject((string)body["project_name"])).Select(Evaluate)) };
                case "GET api/v1/available-devices":
                    return new JArray(projects.Where(p => p.Trained).Select(p => p.Name));
                case "GET api/v1/logs":
                    return new JObject { ["logs"] = new JArray(logs) };
            }

            if (call.StartsWith("POST api/v1/lamella-") || call.StartsWith("POST api/v1/device/") || call.StartsWith("POST api/v1/device-anchors/"))
            {
                return Infer(call.Substring("POST ".Length), body);
            }

            throw new ServerError(404, "not found", "No endpoint " + call);
        }

        private JObject SaveDevice(JObject device)
        {
            var name = (string)device["device_name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new ServerError(400, "bad request", "The device definition has no device_name.");
            }

            devices.RemoveAll(d => (string)d["device_name"] == name);
            devices.Add(device);
            Log("INFO", "Device " + name + " saved");
            return Success(1);
        }

        private JObject DeleteDevice(string name)
        {
            if (devices.RemoveAll(d => (string)d["device_name"] == name) == 0)
            {
                throw new ServerError(404, "not found", "Device " + name + " was not found.");
            }

            Log("INFO", "Device " + name + " deleted");
            return Success(1);
        }

        private JObject Upload(JObject training, bool updateOnly)
        {
            var className = (string)training["class_name"];
            var uploaded = new JArray();
            var updated = new JArray();
            var items = (training["data_set"] ?? new JArray()).ToList();
            // every image is decoded before anything is stored, so that a refused upload stores nothing
            var sizes = items.Select(item =>
            {
                using (var image = ImageAnalysis.Decode((string)item["image"]))
                {
                    return image.Size;
                }
            }).ToList();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var dataName = (string)item["data_name"];
                var userTag = (string)item["user_tag"];
                var stored = data.FirstOrDefault(d => dataName != null ? d.Name == dataName : userTag != null && d.ClassName == className && d.UserTag == userTag);
                if (stored == null && updateOnly)
                {
                    continue;
                }

                if (stored == null)
                {
                    stored = new StoredData { Index = ++lastIndex, ClassName = className };
                    stored.Name = dataName ?? "Image_" + stored.Index;
                    data.Add(stored);
                    uploaded.Add(stored.Name);
                }
                else
                {
                    updated.Add(stored.Name);
                }

                stored.Image = (string)item["image"];
                stored.SegmentationImage = (string)item["segmentation_image"];
                stored.KeyPointImage = (string)item["keypoint_image"];
                stored.PixelSize = (float?)item["pixel_size"] ?? 0;
                stored.UserTag = userTag;
                stored.TimeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                stored.Width = sizes[i].Width;
                stored.Height = sizes[i].Height;
            }

            Log("INFO", string.Format("Class {0}: {1} data uploaded, {2} updated", className, uploaded.Count, updated.Count));
            return new JObject { ["uploaded_data"] = uploaded, ["updated_data"] = updated };
        }

        private IEnumerable<StoredData> Select(string projectName, string className)
        {
            return projectName != null ? Selected(FindProject(projectName)) : data.Where(d => className == null || d.ClassName == className);
        }

        private IEnumerable<StoredData> Selected(Project project)
        {
            return data.Where(d => project.DataNames.Contains(d.Name));
        }

        private JObject GetData(string dataName, string resizeX, string resizeY)
        {
            var stored = data.FirstOrDefault(d => d.Name == dataName);
            if (stored == null)
            {
                throw new ServerError(400, "bad request", "No data were found. Perhaps the data are private.");
            }

            var images = stored.Images();
            if (resizeX != null || resizeY != null)
            {
                var width = resizeX != null ? int.Parse(resizeX) : stored.Width;
                var height = resizeY != null ? int.Parse(resizeY) : stored.Height;
                foreach (var key in new[] { "image", "segmentation_image", "keypoint_image" }.Where(k => images[k].Type == JTokenType.String))
                {
                    images[key] = ImageAnalysis.Resize((string)images[key], width, height);
                }
            }

            return images;
        }

        private JObject DeleteData(JObject details, bool all)
        {
            var projectName = (string)details["project_name"];
            var className = (string)details["class_name"];
            var names = all ? Select(projectName, className).Select(d => d.Name).ToList()
                : (details["data_names"]?.ToObject<List<string>>() ?? new List<string>()).Concat(new[] { (string)details["data_name"] }).ToList();
            var deleted = projectName != null
                ? FindProject(projectName).DataNames.Where(names.Contains).ToList()
                : data.Select(d => d.Name).Where(names.Contains).ToList();
            if (projectName != null)
            {
                FindProject(projectName).DataNames.RemoveAll(deleted.Contains);
            }
            else
            {
                data.RemoveAll(d => deleted.Contains(d.Name));
                projects.ForEach(p => p.DataNames.RemoveAll(deleted.Contains));
            }

            Log("INFO", string.Format("Deleted {0} data from {1}", deleted.Count, projectName ?? className ?? "the server"));
            return new JObject { ["deleted_data"] = new JArray(deleted) };
        }

        private JObject CreateProject(JObject training)
        {
            var name = (string)training["project_name"];
            if (string.IsNullOrEmpty(name))
            {
                throw new ServerError(400, "bad request", "The project has no project_name.");
            }

            var className = (string)training["class_name"];
            projects.RemoveAll(p => p.Name == name);
            var project = new Project { Name = name, ClassName = className, DataNames = data.Where(d => d.ClassName == className).Select(d => d.Name).ToList() };
            projects.Add(project);
            Log("INFO", string.Format("Project {0} created from {1} data of class {2}", name, project.DataNames.Count, className));
            return new JObject { ["source_data"] = new JArray(project.DataNames) };
        }

        private Project FindProject(string name)
        {
            var project = projects.FirstOrDefault(p => p.Name == name);
            if (project == null)
            {
                throw new ServerError(404, "not found", "Project " + name + " was not found.");
            }

            return project;
        }

        private JObject TrainDnn(JObject training)
        {
            var project = FindProject((string)training["project_name"]);
            if (run != null && !run.Terminated && run.Epoch < run.MaxEpochs)
            {
                throw new ServerError(409, "conflict", "Training of " + run.Project.Name + " is still running.");
            }

            if (project.DataNames.Count == 0)
            {
                throw new ServerError(400, "bad request", "Project " + project.Name + " has no data to train on.");
            }

            var maxEpochs = (int?)training["train_parameters"]?["max_epochs"] ?? 500;
            run = new TrainingRun { Project = project, MaxEpochs = maxEpochs, EpochsPerStatus = Math.Max(1, (maxEpochs + 3) / 4) };
            run.Messages.Add(string.Format("Training of {0} started on {1} data for {2} epochs", project.Name, project.DataNames.Count, maxEpochs));
            Log("INFO", run.Messages.Last());
            return Success(1);
        }

        private JObject TrainingStatus()
        {
            if (run != null && !run.Terminated && run.Epoch < run.MaxEpochs)
            {
                for (var i = 0; i < run.EpochsPerStatus && run.Epoch < run.MaxEpochs; i++)
                {
                    run.Epoch++;
                    var loss = (float)Math.Exp(-3.0 * run.Epoch / run.MaxEpochs);
                    run.Progress.Add(new JObject
                    {
                        ["epoch"] = run.Epoch,
                        ["fractional_progress"] = (float)run.Epoch / run.MaxEpochs,
                        ["train_loss"] = loss,
                        ["valid_loss"] = loss * 1.1f
                    });
                }

                run.Messages.Add(string.Format("Epoch {0}/{1}", run.Epoch, run.MaxEpochs));
                if (run.Epoch >= run.MaxEpochs)
                {
                    run.Project.Trained = true;
                    Log("INFO", "Training of " + run.Project.Name + " finished");
                }
            }

            return new JObject { ["progress"] = new JArray(run?.Progress ?? new List<JObject>()), ["messages"] = new JArray(run?.Messages ?? new List<string>()) };
        }

        private JObject Terminate()
        {
            if (run == null || run.Terminated || run.Epoch >= run.MaxEpochs)
            {
                return Success(0);
            }

            run.Terminated = true;
            run.Messages.Add("Training terminated at epoch " + run.Epoch);
            Log("INFO", "Training of " + run.Project.Name + " terminated at epoch " + run.Epoch);
            return Success(1);
        }

        private JObject Apply(JObject applyParams)
        {
            var project = FindProject((string)applyParams["project_name"]);
            if (!project.Trained)
            {
                throw new ServerError(400, "bad request", "Project " + project.Name + " has not been trained.");
            }

            Log("INFO", "Weights of " + project.Name + " applied to " + applyParams["target_name"]);
            return Success(1);
        }

        private JObject Evaluate(StoredData stored)
        {
            using (var image = ImageAnalysis.Decode(stored.Image))
            using (var segmentation = ImageAnalysis.Decode(stored.SegmentationImage))
            using (var keyPoint = ImageAnalysis.Decode(stored.KeyPointImage))
            {
                var analysis = new ImageAnalysis(image);
                return new JObject
                {
                    ["image"] = stored.Image,
                    ["segmentation_image"] = analysis.SegmentationPng(),
                    ["keypoint_image"] = analysis.KeyPointPng(),
                    ["segmentation_ious"] = analysis.Ious(analysis.Segmentation, segmentation),
                    ["keypoint_ious"] = analysis.Ious(analysis.KeyPoints, keyPoint),
                    ["user_tag"] = stored.UserTag
                };
            }
        }

        private JObject Infer(string endpoint, JObject lamella)
        {
            using (var image = ImageAnalysis.Decode((string)lamella["image"]))
            {
                var analysis = new ImageAnalysis(image);
                var poses = new JArray();
                var anchors = new JArray();
                if (analysis.Found)
                {
                    poses.Add(new JObject
                    {
                        ["X"] = analysis.X,
                        ["Y"] = analysis.Y,
                        ["Rotation"] = analysis.Rotation,
                        ["ConfidenceScore"] = analysis.Confidence,
                        ["W"] = analysis.BoxWidth,
                        ["H"] = analysis.BoxHeight,
                        ["COM_X"] = analysis.X,
                        ["COM_Y"] = analysis.Y,
                        ["DeviceLineY"] = analysis.DeviceLineY,
                        ["MaxFrequency"] = analysis.MaxFrequency
                    });
                    anchors.Add(new JObject { ["device-anchors"] = new JArray(new JObject { ["X"] = analysis.X, ["Y"] = analysis.Y }) });
                }

                Log("INFO", string.Format("{0}: {1} ({2}x{3}) answered with {4} pose(s)", endpoint, lamella["filename"], image.Width, image.Height, poses.Count));
                return new JObject
                {
                    ["status"] = "ok",
                    ["poses"] = poses,
                    ["anchors"] = anchors,
                    ["deviceline_y"] = analysis.DeviceLineY,
                    ["max_frequency"] = analysis.MaxFrequency,
                    ["segmentation_image"] = analysis.SegmentationPng(),
                    ["keypoint_image"] = analysis.KeyPointPng()
                };
            }
        }

        private static JObject Success(int success)
        {
            return new JObject { ["Success"] = success };
        }

        private void Log(string level, string message)
        {
            logs.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss,fff} - MlServer - {1} - {2}", DateTime.Now, level, message));
        }

        private class Project
        {
            public string Name { get; set; }
            public string ClassName { get; set; }
            public List<string> DataNames { get; set; }
            public bool Trained { get; set; }
        }

        private class TrainingRun
        {
            public Project Project { get; set; }
            public int MaxEpochs { get; set; }
            public int EpochsPerStatus { get; set; }
            public int Epoch { get; set; }
            public bool Terminated { get; set; }
            public List<JObject> Progress { get; } = new List<JObject>();
            public List<string> Messages { get; } = new List<string>();
        }
    }

    /// <summary>An error answered with its HTTP status and the error and message fields the client reads.</summary>
    public class ServerError : Exception
    {
        public ServerError(int status, string error, string message) : base(message)
        {
            Status = status;
            Error = error;
        }

        public int Status { get; }
        public string Error { get; }
    }
}
