/*
 * Keeps the device configurations shown in a WPF view, plus an edit form that works on a separate
 * pending Device before any change is committed. At construction it loads devices from the
 * training server when the training toggle is on, and falls back to JSON stored in application
 * settings. It then subscribes to messenger events for device-name selection and pixel-size
 * updates. Edits and additions go into PendingDevice and PendingDeviceSegmentList.
 * ApplyPendingDevice validates them, puts the result into DeviceList, re-sorts the list, sends the
 * device to the server and rewrites the settings JSON. On the server, device configurations carry
 * a leading background class and keypoint entry that the local model leaves out, so saving adds
 * that entry and loading skips it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using MLWS;
using MLWS.Models;
using SegmentationData.Events;
using SegmenterData.Interfaces;
using SegmenterZoom.Events;
using SegmenterZoom.FeatureToggles;
using SegmenterZoom.Models;

namespace SegmenterZoom.ViewModel
{
    public class ConfigViewModel : ViewModelBase
    {
        private const int DeviceEditHeight = 470; // height of edit form

        /// <summary>
        /// Set by AddNewDevice and cleared by EditSelectedDevice and by a successful
        /// ApplyPendingDevice. It decides whether ApplyPendingDevice always checks name uniqueness
        /// and applies the keypoint defaults.
        /// </summary>
        private bool addingNewDevice;
        private ObservableCollection<Models.Device> deviceList;
		private ObservableCollection<IDeviceSegment> pendingDeviceSegmentList;
		/// <summary>
		/// Name of the device when editing began. ApplyPendingDevice uses it to find and remove the
		/// original entry, and to tell whether the name was changed, since only a changed name is
		/// checked for uniqueness.
		/// </summary>
		private string pendingDeviceName = string.Empty;
        /// <summary>
        /// Form height before the edit form opened; ApplyPendingDevice and CancelPendingDevice
        /// restore it.
        /// </summary>
        private int previousDeviceListHeight;

        private IDevice selectedDevice;
        private Models.Device pendingDevice = new Models.Device();
        private int pendingDeviceEditHeight;
        private Visibility pendingDeviceEditVisibility = Visibility.Hidden;

        private bool deviceListPopUpIsOpen;

        /// <summary>
        /// Initializes a new instance of ConfigViewModel.
        /// </summary> 
        public ConfigViewModel()
        {
	        // Server loading is tried only when the training toggle is enabled. A false result
	        // from GetDeviceConfigurations (no devices or an error) also falls back to the
	        // settings JSON. GetDeviceConfigurations catches its own exceptions, so the catch
	        // below mostly sees failures from ReadDeviceConfig.
	        try
	        {
		        if (!new TrainingFeatureToggle().FeatureEnabled || !GetDeviceConfigurations())
		        {
			        ReadDeviceConfig();
		        }
	        }
	        catch (Exception ex)
	        {
		        Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, ex.Message));
	        }
	        finally
	        {
				// Registration sits in finally so both handlers are attached even when loading
				// fails. The false argument is keepTargetAlive, so the messenger holds the handler
				// weakly.
				Messenger.Default.Register<SelectedDeviceNameChangedEvent>(this, deviceNameChangedEvent =>
				{
					UpdateSelectedDevice(deviceNameChangedEvent.DeviceName);
				}, false);

				Messenger.Default.Register<UseThisPixelSizeEvent>(this, UseThisPixelSizeEventHandler, false);
			}
        }

        /// <summary>
        /// Reuses the normal edit path: SelectedDevice is opened into PendingDevice, only PixelSize
        /// is changed, and the apply step saves it. SelectedDevice must be non-null here.
        /// </summary>
        private void UseThisPixelSizeEventHandler(UseThisPixelSizeEvent useThisPixelSizeEvent)
        {
            EditSelectedDevice(SelectedDevice.Name);
            PendingDevice.PixelSize = useThisPixelSizeEvent.PixelSize;
            ApplyPendingDevice();
            Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, $"{SelectedDevice.Name}'s pixel size has been set to {useThisPixelSizeEvent.PixelSize} for all training images."));
        }

        private void UpdateSelectedDevice(string deviceName)
        {
            try
            {
                // First throws when no device has that name; the warning below is sent and the
                // selection stays unchanged.
                var d = DeviceList.First(x => x.Name == deviceName);
                SelectedDevice = d;
            }
            catch (Exception)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, $"Cannot load device {deviceName}"));
            }
        }

        #region ICommands
        /// <summary>
        /// Each getter builds a new RelayCommand on every read; the string parameters are names
        /// that the view passes in.
        /// </summary>
        public ICommand EditItemCommand => new RelayCommand<string>(deviceToEdit => { EditSelectedDevice(deviceToEdit); });
        public ICommand DeleteItemCommand => new RelayCommand<string>(deviceToDelete => { DeleteSelectedDevice(deviceToDelete); });
        public ICommand ApplyPendingDeviceCommand => new RelayCommand(ApplyPendingDevice);
        public ICommand CancelPendingDeviceCommand => new RelayCommand(CancelPendingDevice);
        public ICommand AddNewDeviceCommand => new RelayCommand(AddNewDevice);
        public ICommand AddNewSegmentCommand => new RelayCommand(AddNewSegment);
        public ICommand DeleteSegmentItemCommand => new RelayCommand<string>(segmentToDelete => { DeleteSelectedSegment(segmentToDelete); });


        #endregion ** ICommands **

        #region Methods

        /// <summary>
        /// Builds a new Device from the matching entry so the form does not edit the list entry
        /// object itself. The list-valued properties are assigned by reference, not copied. If no
        /// name matches, PendingDevice and pendingDeviceName keep their earlier values.
        /// </summary>
        private void EditSelectedDevice(string deviceToEdit)
        {
            PendingDeviceEditVisibility = Visibility.Visible;

            // set the height of edit form
            if (PendingDeviceEditHeight != DeviceEditHeight)
            {
                // The pre-edit height is stored only when the form is not already open. Example:
                // list at 200 gets stored as 200 and the form is set to 470; a second open sees
                // 470 and skips this, so 200 is still what gets restored.
                previousDeviceListHeight = PendingDeviceEditHeight;
                PendingDeviceEditHeight = DeviceEditHeight;
            }

            addingNewDevice = false;

            foreach (var device in DeviceList)
            {
                if (device.Name == deviceToEdit)
                {
                    PendingDevice = new Models.Device(device.IsReadOnly)
                    {
                        Name = device.Name,
                        TrainingTarget = device.TrainingTarget,
                        Keypoints = device.Keypoints,
                        KeypointWeights = device.KeypointWeights,
                        KeypointDiameter = device.KeypointDiameter,
                        Segments = device.Segments,
                        SegmentNameList = device.SegmentNameList,
                        SegmentWeights = device.SegmentWeights,
                        SegmentColors = device.SegmentColors,
                        PixelSize = device.PixelSize
                    };

					pendingDeviceName = PendingDevice.Name;
					break;
                }
            }

            // The rows are new DeviceSegment objects, so editing them changes nothing until
            // ApplySegmentChanges writes them back. The color and weight lists must be at least as
            // long as SegmentNameList.
            PendingDeviceSegmentList = CreateDeviceSegments(PendingDevice);
        }

        private void DeleteSelectedDevice(string deviceToDelete)
        {
            if (string.IsNullOrEmpty(deviceToDelete)) return;

            // The last remaining device is never deleted, which keeps DeviceList[0] valid for the
            // selection below.
            if (DeviceList.Count <= 1) return;

            var device = DeviceList.Where(d => d.Name == deviceToDelete).First();

            if (device != null)
            {
                DeviceList.Remove(device);
                // Selection moves to the first remaining device, whichever one was deleted.
                SelectedDevice = DeviceList[0];

                // remove the device from the database and file
                try
                {
                    // A server failure only raises a notification. The local list and the settings
                    // JSON are still updated below, so the two stores can differ afterwards.
                    new WebService(Properties.Settings.Default.TrainServerName, Properties.Settings.Default.TrainServerPort, null).DeleteDevice(device.Name);
                }
                catch (Exception ex)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, ex.Message));
                }
                Properties.Settings.Default.DeviceConfig = JsonConvert.SerializeObject(DeviceList, Formatting.Indented);
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Segment validation runs first and already writes the segment lists into PendingDevice,
        /// even if the name check below then rejects the apply.
        /// </summary>
        private void ApplyPendingDevice()
        {
			// Check segment names and colors and set weights
            if (!ApplySegmentChanges())
                return;

            // check if the new device name is valid, if adding new device
            if (addingNewDevice)
            {
                if (!CheckNewDeviceName(PendingDevice.Name))
                    return;

                PendingDevice.Segments = PendingDevice.SegmentNameList.Count;

                // keypoints range
                if (PendingDevice.Keypoints <= 0 || PendingDevice.Keypoints > 100)
                    PendingDevice.Keypoints = 1;

                // keypoint diameter checking
                if (PendingDevice.KeypointDiameter <= 0 || PendingDevice.KeypointDiameter > 100)
                    PendingDevice.KeypointDiameter = 30;
            }
            else
            {
                // check if the changed device name is valid (the name has been changed)
                if (pendingDeviceName != pendingDevice.Name && !CheckNewDeviceName(PendingDevice.Name))
                    return;

                // remove the not changed device from the device list since it already exists
                var existing = DeviceList.FirstOrDefault(d => d.Name == pendingDeviceName);
                // If no entry has the original name, existing is null and Remove does nothing.
                DeviceList.Remove(existing);
            }

            // set the weight of the keypoints
            ApplyKeyPointChanges();

			// add the device to the device list
            DeviceList.Add(PendingDevice);
            // Setting the selection here sends DeviceSelectionEvent before the list is re-sorted.
            SelectedDevice = PendingDevice;

            // order the list with name
            DeviceList = new ObservableCollection<Models.Device>(DeviceList.OrderBy(d => d.Name));

            addingNewDevice = false;

            // back to device window
	        DeviceListPopUpIsOpen = false;
			PendingDeviceEditVisibility = Visibility.Hidden;
            PendingDeviceEditHeight = previousDeviceListHeight;

            // save the pending device configuration to the database and file
            SaveDeviceConfiguration(PendingDevice.Name);
			// The settings JSON always holds the whole list and is written even if the server call
			// failed.
			string deviceConfigText = JsonConvert.SerializeObject(DeviceList, Formatting.Indented);
			Properties.Settings.Default.DeviceConfig = deviceConfigText;
			Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Rejects an empty name and any name already present in DeviceList. During an edit the
        /// original entry is still in the list, which is why the caller skips this check when the
        /// name is unchanged.
        /// </summary>
        private bool CheckNewDeviceName(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Choose a name for the device: empty name is not allowed."));
                return false;
            }

            if ((from d in DeviceList where d.Name == deviceName select d).Any())
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Choose a unique device name."));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false at the first problem, after sending a notification.
        /// </summary>
        private bool ApplySegmentChanges()
        {
            PendingDevice.SegmentNameList = new ObservableCollection<string>(PendingDeviceSegmentList.Select(l => l.Name));
            if (PendingDevice.SegmentNameList.Count == 0)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "At least one segment is mandatory."));
                return false;
            }

            foreach (var segment in PendingDeviceSegmentList)
            {
                try
                {
                    // The brush is discarded; the conversion only confirms that the color string
                    // parses (for example "#660066" or a named color). Checking stops at the first
                    // invalid color.
                    _ = new System.Windows.Media.BrushConverter().ConvertFrom(segment.Color);
                }
                catch (Exception)
                {
                    Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Invalid color: " + segment.Color));
                    return false;
                }
            }

            // Colors, weights, the segment count and DeviceSegments are all taken from the same
            // rows in the same order. CreateDeviceSegments and SaveDeviceConfiguration index these
            // lists by position, so they must stay equal in length.
            PendingDevice.SegmentColors = new List<string>(PendingDeviceSegmentList.Select(c => c.Color));
            PendingDevice.SegmentWeights = new List<float>(PendingDeviceSegmentList.Select(w => w.Weight));
            PendingDevice.Segments = PendingDevice.SegmentWeights.Count;
            PendingDevice.DeviceSegments = new ObservableCollection<IDeviceSegment>(PendingDeviceSegmentList);
            return true;
        }

        /// <summary>
        /// Example: Keypoints = 3 gives [10, 10, 10]. SaveDeviceConfiguration reads
        /// KeypointWeights[i] for each i below Keypoints, so this keeps the counts matched.
        /// </summary>
        private void ApplyKeyPointChanges()
        {
            PendingDevice.KeypointWeights = new List<float>();

            for (var i = 0; i < PendingDevice.Keypoints; i++)
            {
                PendingDevice.KeypointWeights.Add(10f);
            }
        }

        /// <summary>
        /// Pending changes are dropped only by hiding the form. PendingDevice itself keeps its
        /// values until the next edit or add replaces it.
        /// </summary>
        private void CancelPendingDevice()
        {
	        DeviceListPopUpIsOpen = false;
			PendingDeviceEditVisibility = Visibility.Hidden;
            PendingDeviceEditHeight = previousDeviceListHeight;
        }

        /// <summary>
        /// The default segment colors and weights and the keypoint weights set here are overwritten
        /// on apply, by ApplySegmentChanges and ApplyKeyPointChanges. With no segment rows added,
        /// apply is rejected. The name "New device" fails the uniqueness check if a device already
        /// has that name.
        /// </summary>
        private void AddNewDevice()
        {
            PendingDeviceEditVisibility = Visibility.Visible;
            
            // set the height of an edit window
            if (PendingDeviceEditHeight != DeviceEditHeight)
            {
                previousDeviceListHeight = PendingDeviceEditHeight;
                PendingDeviceEditHeight = DeviceEditHeight;
            }


            var newDevice = new Models.Device
            {
                Name = "New device",
                Keypoints = 3,
                KeypointWeights = new List<float> { 1f, 10f, 10f, 10f },
                KeypointDiameter = 15,
                Segments = 0,
                SegmentNameList = new ObservableCollection<string>(),
                SegmentWeights = new List<float> { 1.0f, 1.0f },
                SegmentColors = new List<string> { "#676767", "#555555" }
            };

            PendingDeviceSegmentList = new ObservableCollection<IDeviceSegment>();

            addingNewDevice = true;

            PendingDevice = newDevice;

            pendingDeviceName = PendingDevice.Name;

        }

        private void AddNewSegment()
        {
            // The number comes from the row count, so after a deletion it can repeat an existing
            // name. Example: rows "Segment 1" and "Segment 3" give count 2, so the new row is
            // "Segment 3" again.
            var number = this.PendingDeviceSegmentList.Count + 1;

            this.PendingDeviceSegmentList.Add(new DeviceSegment
            {
                Name = $"Segment {number}",
                Color = "#660066",
                Weight = 1
            });
        }

        private void DeleteSelectedSegment(string segmentToDelete)
        {
            // A row is removed only when exactly one row has that name. Duplicates cause a
            // notification instead, and an unknown name does nothing.
            var found = this.PendingDeviceSegmentList.Where(s => s.Name == segmentToDelete).ToList();

            if (found.Count > 1)
            {
                Messenger.Default.Send(new NotificationEvent(AlertLevel.Information, "Make sure the segment names are unique."));
                return;
            }

            if (found.Count == 1)
            {
                this.PendingDeviceSegmentList.Remove(found[0]);
            }
        }

		#endregion ** Methods **

		#region Properties

		/// <summary>
		/// Gets and sets the list of devices
		/// </summary>
		public ObservableCollection<Models.Device> DeviceList
		{
			get { return deviceList; }
			set
			{
				// Equality is by reference, so assigning a new collection always raises
				// PropertyChanged.
				if (deviceList == value) return;
				deviceList = value;
				RaisePropertyChanged(() => DeviceList);
			}
		}

		/// <summary>
		/// Gets and sets the selected device
		/// </summary>
		public IDevice SelectedDevice
		{
			get { return selectedDevice; }
			set
			{
				if (selectedDevice == value) return;
				selectedDevice = value;

				RaisePropertyChanged(() => SelectedDevice);
				// Other listeners learn of the new selection only through this message, and only
				// when it is non-null.
				if (selectedDevice != null)
				{
					Messenger.Default.Send(new DeviceSelectionEvent { Device = SelectedDevice });
				}
			}
		}

		/// <summary>
		/// Model of the pending device
		/// </summary>
		public Models.Device PendingDevice
        {
            get { return this.pendingDevice; }
            set
            {
                if (this.pendingDevice == value) return;

                this.pendingDevice = value;

                RaisePropertyChanged(() => this.PendingDevice);
            }
        }

		/// <summary>
		/// List of device segments
		/// </summary>
		public ObservableCollection<IDeviceSegment> PendingDeviceSegmentList
		{
			get { return this.pendingDeviceSegmentList; }
			set
			{
				if (this.pendingDeviceSegmentList == value) return;

				this.pendingDeviceSegmentList = value;

				RaisePropertyChanged(() => this.PendingDeviceSegmentList);
			}
		}

		/// <summary>
		/// Gets and sets the height of PendingDeviceEdit
		/// </summary>
		public int PendingDeviceEditHeight
        {
            get { return pendingDeviceEditHeight; }
            set
            {
                if (pendingDeviceEditHeight == value) return;
                pendingDeviceEditHeight = value;
                RaisePropertyChanged(() => PendingDeviceEditHeight);
            }
        }

        /// <summary>
        /// Gets and sets the visibility of PendingDeviceEdit
        /// </summary>
        public Visibility PendingDeviceEditVisibility
        {
            get { return pendingDeviceEditVisibility; }
            set
            {
                if (pendingDeviceEditVisibility == value) return;
                pendingDeviceEditVisibility = value;
                RaisePropertyChanged(() => PendingDeviceEditVisibility);

                // The raw Visibility value is sent as the message, so any recipient registered for
                // Visibility hears the form opening and closing.
                Messenger.Default.Send(pendingDeviceEditVisibility);
            }
        }

		public bool DeviceListPopUpIsOpen
		{
			get { return deviceListPopUpIsOpen; }
			// There is no equality guard: every assignment raises PropertyChanged and sends
			// MessageBool, even when the value is unchanged.
			set
			{
				deviceListPopUpIsOpen = value;
				RaisePropertyChanged(() => DeviceListPopUpIsOpen);

				Messenger.Default.Send(new MessageBool { Type = MessageBool.MsgType.DeviceListPopup, Active = deviceListPopUpIsOpen });
			}
		}

		public Visibility AddDeviceVisibility
		{
			get
			{
				// The toggle is read again on every get, and no change notification is raised for
				// this property.
				var addDeviceToggle = new AddDeviceFeatureToggle();
				return addDeviceToggle.FeatureEnabled == true ? Visibility.Visible : Visibility.Collapsed;
			}
		}

        #endregion

        /// <summary>
        /// Converts a local Device into the server's DeviceConfiguration. Any exception, including
        /// from lookup or indexing, becomes an error notification.
        /// </summary>
        private void SaveDeviceConfiguration(string deviceNameToSave)
        {
			var trainServerName = Properties.Settings.Default.TrainServerName;
			var serverPort = Properties.Settings.Default.TrainServerPort;
			
			try
			{
                // find the device based on its name
                var device = DeviceList.SingleOrDefault(d => d.Name == deviceNameToSave && !d.IsReadOnly);

                if (device != null)
                {
	                // The server form starts with a background class. Example: segments ["Cell"]
	                // with color "#660066" and weight 1 give ClassNames ["Background","Cell"],
	                // ClassColors ["Transparent","#660066"] and ClassWeights [1, 1].
	                var classNames = new List<string> { "Background" };
	                classNames.AddRange(device.SegmentNameList);

					var classColors = new List<string> { "Transparent" };
					classColors.AddRange(device.SegmentColors);

					var classWeights = new List<float> { 1.0f };
					classWeights.AddRange(device.SegmentWeights);

					// The keypoint lists also start with a placeholder entry. Example: Keypoints 2
					// with diameter 15 gives names ["0","1","2"], radii [0, 15, 15] and colors
					// ["Transparent","Yellow","Yellow"].
					var keyPointNames = new List<string> { "0" };
					var keyPointColors = new List<string> { "Transparent" };
					var keyPointWeights = new List<float> { 1.0f };
					var keyPointRadius = new List<float> { 0.0f };

	                for (var i = 0; i < device.Keypoints; i++)
	                {
		                keyPointNames.Add($"{i + 1}");

		                keyPointColors.Add("Yellow");

		                keyPointRadius.Add(device.KeypointDiameter);

		                // KeypointWeights must hold at least Keypoints entries, or this throws
		                // into the catch.
		                keyPointWeights.Add(device.KeypointWeights[i]);
	                }

	                var deviceConfiguration = new DeviceConfiguration
	                {
		                DeviceName = device.Name,
		                TargetName = device.TrainingTarget ?? "",
		                ClassNames = classNames,

		                ClassColors = classColors,
		                ClassWeights = classWeights,
		                KeypointNames = keyPointNames,

		                KeypointColors = keyPointColors,
		                KeypointWeights = keyPointWeights,
		                KeypointRadius = keyPointRadius,

		                PixelSize = device.PixelSize
					};

					var mlGrpcService = new WebService(trainServerName, serverPort, null);

					// The result of CreateDevice is discarded.
					_ = mlGrpcService.CreateDevice(deviceConfiguration);
				}
			}
			catch (Exception ex)
			{
				Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, ex.Message));
			}
		}

        /// <summary>
        /// Returns true only when the server returned at least one device; false makes the
        /// constructor fall back to the settings JSON.
        /// </summary>
        private bool GetDeviceConfigurations()
        {
	        var trainServerName = Properties.Settings.Default.TrainServerName;
	        var deviceName = Properties.Settings.Default.DeviceName;
	        var serverPort = Properties.Settings.Default.TrainServerPort;

			try
	        {
		        var devices = new WebService(trainServerName, serverPort, null).GetDeviceConfiguration();

		        if (devices == null || devices.Count == 0)
		        {
			        Messenger.Default.Send(new NotificationEvent(AlertLevel.Warning, "Unable to read device configurations from the database."));
			        return false;
		        }

		        // DeviceList is replaced before the loop. If mapping throws partway, the partly
		        // filled list remains until ReadDeviceConfig replaces it.
		        DeviceList = new ObservableCollection<Models.Device>();

		        foreach (var device in devices)
		        {
			        // This reverses the save step: Skip(1) and the minus-one counts drop the
			        // placeholder entries. Example: KeypointNames ["0","1","2"] gives Keypoints 2.
			        // The diameter comes from the last radius, which is the placeholder 0 when
			        // there are no keypoints.
			        var newDevice = new Models.Device
			        {
						Name = device.DeviceName,
						TrainingTarget = device.TargetName,
						SegmentNameList = new ObservableCollection<string>(device.ClassNames.Skip(1)),
						SegmentColors = device.ClassColors.Skip(1).ToList(),
						SegmentWeights = device.ClassWeights.Skip(1).ToList(),
						Segments = device.ClassNames.Count - 1,
						Keypoints = device.KeypointNames.Count - 1,
						KeypointDiameter = (int)device.KeypointRadius.Last(),
						KeypointWeights = device.KeypointWeights.Skip(1).ToList(),
						IsReadOnly = device.Preconfigured,
				        PixelSize = device.PixelSize
					};

            		newDevice.DeviceSegments = CreateDeviceSegments(newDevice);

			        DeviceList.Add(newDevice);

			        // The saved DeviceName setting picks the initial selection; otherwise the
			        // first device is chosen below.
			        if (device.DeviceName == deviceName)
			        {
				        SelectedDevice = newDevice;
			        }
		        }

		        if (SelectedDevice == null && DeviceList.Count > 0)
			        SelectedDevice = DeviceList[0];

		        return true;
	        }
	        catch (Exception ex)
	        {
		        Messenger.Default.Send(new NotificationEvent(AlertLevel.Error, ex.Message));
		        return false;
	        }
        }

        /// <summary>
        /// Any exception here, from deserialization or a missing result, reaches the constructor's
        /// catch.
        /// </summary>
        private void ReadDeviceConfig()
        {
	        var deviceName = Properties.Settings.Default.DeviceName;

	        var items = JsonConvert.DeserializeObject<List<Models.Device>>(Properties.Settings.Default.DeviceConfig);

	        DeviceList = new ObservableCollection<Models.Device>();

	        foreach (var device in items)
	        {
		        DeviceList.Add(device);

		        // DeviceSegments is rebuilt from the name, color and weight lists, whatever was
		        // deserialized.
		        device.DeviceSegments = CreateDeviceSegments(device);

		        if (device.Name == deviceName)
		        {
			        SelectedDevice = device;
		        }
	        }

	        // items[0] is the same object as DeviceList[0].
	        if (SelectedDevice == null && items.Count > 0)
				SelectedDevice = items[0];
        }

		/// <summary>
		/// Pairs entries by index. It throws ArgumentOutOfRangeException if the colors or weights
		/// list is shorter than the names, and returns an empty list when there are no names.
		/// </summary>
		private static ObservableCollection<IDeviceSegment> CreateDeviceSegments(Models.Device device)
		{
			var list = new ObservableCollection<IDeviceSegment>();

			for (var i = 0; i < device.SegmentNameList.Count; i++)
			{
				var segment = new DeviceSegment
				{
					Color = device.SegmentColors[i],
					Name = device.SegmentNameList[i],
					Weight = device.SegmentWeights[i]
				};

				list.Add(segment);
			}

			return list;
		}


	}
}
