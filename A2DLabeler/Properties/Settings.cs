/*
 * Keeps the program's per-user settings as typed properties over ApplicationSettingsBase's store,
 * which is keyed by strings. Each getter reads this[key] and casts it to the declared type, and
 * each setter writes under the same key. A setting never saved takes the value of its
 * DefaultSettingValueAttribute text, converted to the property's type. All access goes through the
 * one synchronized Default instance, and setters change only the values in memory until Save is
 * called on it.
 */
namespace SegmenterZoom.Properties
{
    /// <summary>
    /// The user settings of the program, stored per user and kept between runs.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance so calls from several threads are serialised; the
        /// field is set once, when the class is first used.
        /// </summary>
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        /// <summary>
        /// Every caller shares this instance, so a change made through it is seen everywhere in the
        /// program.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Images folder path, kept per user like every setting here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string ImagesFolder
        {
            // The key must equal the property name: an unknown key makes the base class indexer
            // throw SettingsPropertyNotFoundException.
            get { return ((string)(this["ImagesFolder"])); }
            set { this["ImagesFolder"] = value; }
        }

        /// <summary>
        /// Its default, Device, equals the Name of the one device in DeviceConfig's default, so the
        /// two defaults agree.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"Device")]
        public string DeviceName
        {
            get { return ((string)(this["DeviceName"])); }
            set { this["DeviceName"] = value; }
        }

        /// <summary>
        /// Devices as JSON whose field names match Device's properties. The default lists one
        /// device with two segments, each with a name, a hex colour and weight 1, and three
        /// keypoints of diameter 15 with weight 10 each, so every list is as long as its count. It
        /// gives no TrainingTarget or IsReadOnly.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"[{""Name"":""Device"",""Segments"":2,""SegmentNameList"":[""Segment 1"",""Segment 2""],""SegmentColors"":[""#660066"",""#13ab76""],""SegmentWeights"":[1.0,1.0],""Keypoints"":3,""KeypointDiameter"":15,""KeypointWeights"":[10.0,10.0,10.0],""PixelSize"":0.0}]")]
        public string DeviceConfig
        {
            get { return ((string)(this["DeviceConfig"])); }
            set { this["DeviceConfig"] = value; }
        }

        /// <summary>
        /// Starts False; the default text is converted to bool when no value was saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"False")]
        public bool EulaAccepted
        {
            get { return ((bool)(this["EulaAccepted"])); }
            set { this["EulaAccepted"] = value; }
        }

        /// <summary>
        /// Host of the server as text, with its port kept apart in ServerPort.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"http://localhost")]
        public string ServerName
        {
            get { return ((string)(this["ServerName"])); }
            set { this["ServerName"] = value; }
        }

        /// <summary>
        /// An unsigned port, so no negative number can be stored; its default, 8074, is also
        /// TrainServerPort's.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"8074")]
        public uint ServerPort
        {
            get { return ((uint)(this["ServerPort"])); }
            set { this["ServerPort"] = value; }
        }

        /// <summary>
        /// Has the same default as ServerName, so untouched settings name one host for both.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"http://localhost")]
        public string TrainServerName
        {
            get { return ((string)(this["TrainServerName"])); }
            set { this["TrainServerName"] = value; }
        }

        /// <summary>
        /// Separate from ServerPort, though both start at 8074.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"8074")]
        public uint TrainServerPort
        {
            get { return ((uint)(this["TrainServerPort"])); }
            set { this["TrainServerPort"] = value; }
        }

        /// <summary>
        /// A double defaulting to 1; default texts are read with the invariant culture, so no local
        /// decimal separator applies.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"1")]
        public double PolygonApproximationError
        {
            get { return ((double)(this["PolygonApproximationError"])); }
            set { this["PolygonApproximationError"] = value; }
        }

        /// <summary>
        /// First of five brush radii whose defaults, 2, 5, 10, 20 and 40, grow from smallest to
        /// largest, each about twice the last.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"2")]
        public int BrushRadius1
        {
            get { return ((int)(this["BrushRadius1"])); }
            set { this["BrushRadius1"] = value; }
        }

        /// <summary>
        /// Second brush radius, 5 unless changed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"5")]
        public int BrushRadius2
        {
            get { return ((int)(this["BrushRadius2"])); }
            set { this["BrushRadius2"] = value; }
        }

        /// <summary>
        /// Third brush radius, 10 by default, double the second.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"10")]
        public int BrushRadius3
        {
            get { return ((int)(this["BrushRadius3"])); }
            set { this["BrushRadius3"] = value; }
        }

        /// <summary>
        /// Fourth brush radius, 20 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"20")]
        public int BrushRadius4
        {
            get { return ((int)(this["BrushRadius4"])); }
            set { this["BrushRadius4"] = value; }
        }

        /// <summary>
        /// Largest default brush radius, 40.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"40")]
        public int BrushRadius5
        {
            get { return ((int)(this["BrushRadius5"])); }
            set { this["BrushRadius5"] = value; }
        }

        /// <summary>
        /// Width and ImageHeight both default to 512, a square size.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"512")]
        public int ImageWidth
        {
            get { return ((int)(this["ImageWidth"])); }
            set { this["ImageWidth"] = value; }
        }

        /// <summary>
        /// Height, 512 by default, equal to ImageWidth's default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"512")]
        public int ImageHeight
        {
            get { return ((int)(this["ImageHeight"])); }
            set { this["ImageHeight"] = value; }
        }

        /// <summary>
        /// A float read from the text 0.5, half way between 0 and 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.5")]
        public float MinimumTrainingConfidenceScore
        {
            get { return ((float)(this["MinimumTrainingConfidenceScore"])); }
            set { this["MinimumTrainingConfidenceScore"] = value; }
        }

        /// <summary>
        /// A double, 0.1 unless changed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.1")]
        public double PixelSizeVariationThreshold
        {
            get { return ((double)(this["PixelSizeVariationThreshold"])); }
            set { this["PixelSizeVariationThreshold"] = value; }
        }

        /// <summary>
        /// Whole-number count, 500 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"500")]
        public int MaxEpochs
        {
            get { return ((int)(this["MaxEpochs"])); }
            set { this["MaxEpochs"] = value; }
        }

        /// <summary>
        /// A float, 0.75 by default, read from invariant text like every decimal default here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.75")]
        public float DropoutKeep
        {
            get { return ((float)(this["DropoutKeep"])); }
            set { this["DropoutKeep"] = value; }
        }

        /// <summary>
        /// Zero by default, stored as a double.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public double KeypointMixPenalty
        {
            get { return ((double)(this["KeypointMixPenalty"])); }
            set { this["KeypointMixPenalty"] = value; }
        }

        /// <summary>
        /// Whole number, 100 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"100")]
        public int EarlyStoppingAveraging
        {
            get { return ((int)(this["EarlyStoppingAveraging"])); }
            set { this["EarlyStoppingAveraging"] = value; }
        }

        /// <summary>
        /// A double defaulting to 50.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"50")]
        public double EarlyStoppingDelta
        {
            get { return ((double)(this["EarlyStoppingDelta"])); }
            set { this["EarlyStoppingDelta"] = value; }
        }

        /// <summary>
        /// Whole number, 2 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"2")]
        public int BatchSize
        {
            get { return ((int)(this["BatchSize"])); }
            set { this["BatchSize"] = value; }
        }

        /// <summary>
        /// Float default 0.3; its companion AugmentContrast defaults to 0.25.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.3")]
        public float AugmentBrightness
        {
            get { return ((float)(this["AugmentBrightness"])); }
            set { this["AugmentBrightness"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.25")]
        public float AugmentContrast
        {
            get { return ((float)(this["AugmentContrast"])); }
            set { this["AugmentContrast"] = value; }
        }

        /// <summary>
        /// Both flip settings start True, parsed from the text True.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"True")]
        public bool AugmentFlipX
        {
            get { return ((bool)(this["AugmentFlipX"])); }
            set { this["AugmentFlipX"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"True")]
        public bool AugmentFlipY
        {
            get { return ((bool)(this["AugmentFlipY"])); }
            set { this["AugmentFlipY"] = value; }
        }

        /// <summary>
        /// Rotation and the two translations below all default to 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public float AugmentRotation
        {
            get { return ((float)(this["AugmentRotation"])); }
            set { this["AugmentRotation"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public float AugmentTransX
        {
            get { return ((float)(this["AugmentTransX"])); }
            set { this["AugmentTransX"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0")]
        public float AugmentTransY
        {
            get { return ((float)(this["AugmentTransY"])); }
            set { this["AugmentTransY"] = value; }
        }

        /// <summary>
        /// A float, 0.5 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.5")]
        public float OccludeMaskThreshold
        {
            get { return ((float)(this["OccludeMaskThreshold"])); }
            set { this["OccludeMaskThreshold"] = value; }
        }

        /// <summary>
        /// Lower end of a pair with AugmentPoissonMax; defaults 7 and 40 keep the minimum below the
        /// maximum.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"7")]
        public float AugmentPoissonMin
        {
            get { return ((float)(this["AugmentPoissonMin"])); }
            set { this["AugmentPoissonMin"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"40")]
        public float AugmentPoissonMax
        {
            get { return ((float)(this["AugmentPoissonMax"])); }
            set { this["AugmentPoissonMax"] = value; }
        }

        /// <summary>
        /// Lower end of a scale pair with AugmentScaleMax; defaults 0.9 and 1.05 lie either side of
        /// 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"0.9")]
        public float AugmentScaleMin
        {
            get { return ((float)(this["AugmentScaleMin"])); }
            set { this["AugmentScaleMin"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"1.05")]
        public float AugmentScaleMax
        {
            get { return ((float)(this["AugmentScaleMax"])); }
            set { this["AugmentScaleMax"] = value; }
        }

        /// <summary>
        /// Kept as one string; the default holds two numbers split by a comma, so readers must
        /// separate them.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"1,3")]
        public string BlurSizes
        {
            get { return ((string)(this["BlurSizes"])); }
            set { this["BlurSizes"] = value; }
        }
    }
}
