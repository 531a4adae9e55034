// Stands in for the native IOL library: the data collection it stores in iol.db and the scan of the folder's TIFF images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Newtonsoft.Json;

namespace iol.details
{
	internal class Record
	{
		public string Id = Guid.NewGuid().ToString();

		public T Copy<T>() where T : Record => (T)this.MemberwiseClone();
	}

	internal class SampleRecord : Record
	{
		public string Name;
	}

	internal class LabelRecord : Record
	{
		public string Name;
		public uint Color;
		public int Identifier;
		public int Index;
	}

	internal class SeriesRecord : Record
	{
		public string Name;
		public string Description;
		public string SourceId;
		public iol.DateTime CreationDate;
		public List<LabelRecord> Labels = new List<LabelRecord>();
	}

	internal class ImageRecord : Record
	{
		public string Author;
		public string SampleId;
		public string SeriesId;
		public string ImageMediaId;
		public iol.DateTime CreationDate;
		public iol.DateTime LastUpdated;
		public int Status = 1;
	}

	internal class ImageMediaRecord : Record
	{
		public ulong SizeX;
		public ulong SizeY;
		public int ColorModel;
		public long PrimType;
		public byte[] Data;
	}

	internal class ProjectRecord
	{
		public const string DatabaseName = "iol.db";
		public const string GraySeriesName = "Grayscale";

		[JsonIgnore]
		public string Path;
		public string Name;
		public List<SampleRecord> Samples = new List<SampleRecord>();
		public List<SeriesRecord> Series = new List<SeriesRecord>();
		public List<ImageRecord> Images = new List<ImageRecord>();
		public List<ImageMediaRecord> Media = new List<ImageMediaRecord>();

		/// The record that every open handle of a collection folder shares, by the full path of its iol.db.
		private static readonly Dictionary<string, ProjectRecord> Opened = new Dictionary<string, ProjectRecord>(StringComparer.OrdinalIgnoreCase);
		private System.DateTime storedAt;

		public static bool Exists(string path) => File.Exists(System.IO.Path.Combine(path, DatabaseName));

		public static ProjectRecord Load(string path)
		{
			string file = System.IO.Path.Combine(path, DatabaseName);
			ProjectRecord project = JsonConvert.DeserializeObject<ProjectRecord>(File.ReadAllText(file));
			if (project == null)
			{
				throw new IOException("The data collection database is empty.");
			}
			project.Path = path;
			project.storedAt = File.GetLastWriteTimeUtc(file);
			return project;
		}

		/// What iol.db holds now, shared by every handle of this collection: the record last stored here, read again when iol.db changed since.
		/// A collection that was never stored stays as it is.
		public ProjectRecord Current()
		{
			string file = System.IO.Path.GetFullPath(System.IO.Path.Combine(this.Path, DatabaseName));
			lock (Opened)
			{
				if (!File.Exists(file))
				{
					return this;
				}
				if (!Opened.TryGetValue(file, out ProjectRecord project) || project.storedAt != File.GetLastWriteTimeUtc(file))
				{
					Opened[file] = project = Load(this.Path);
				}
				return project;
			}
		}

		public void Save()
		{
			string file = System.IO.Path.GetFullPath(System.IO.Path.Combine(this.Path, DatabaseName));
			lock (Opened)
			{
				File.WriteAllText(file, JsonConvert.SerializeObject(this));
				this.storedAt = File.GetLastWriteTimeUtc(file);
				Opened[file] = this;
			}
		}

		public static string[] ImageFiles(string path) => Directory.GetFiles(path)
			.Where(f => f.EndsWith(".tif", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase))
			.OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();

		/// Drops the samples whose file is gone, then adds a sample for each new image file until cancelled.
		/// Returns false when cancelled.
		public bool Synchronize(Func<bool> isCanceled, Action<double> progress)
		{
			string[] files = ImageFiles(this.Path);
			HashSet<string> names = new HashSet<string>(files.Select(f => System.IO.Path.GetFileName(f)), StringComparer.OrdinalIgnoreCase);
			foreach (SampleRecord gone in this.Samples.Where(s => !names.Contains(s.Name)).ToList())
			{
				List<ImageRecord> images = this.Images.Where(i => i.SampleId == gone.Id).ToList();
				this.Media.RemoveAll(m => images.Any(i => i.ImageMediaId == m.Id));
				this.Images.RemoveAll(images.Contains);
				this.Samples.Remove(gone);
			}
			string[] added = files.Where(f => !this.Samples.Any(s => string.Equals(s.Name, System.IO.Path.GetFileName(f), StringComparison.OrdinalIgnoreCase))).ToArray();
			for (int i = 0; i < added.Length; i++)
			{
				if (isCanceled())
				{
					return false;
				}
				this.AddSample(added[i]);
				progress(Math.Round(100.0 * (i + 1) / added.Length));
			}
			return true;
		}

		private void AddSample(string file)
		{
			SeriesRecord gray = this.Series.FirstOrDefault(s => s.SourceId == null);
			if (gray == null)
			{
				gray = new SeriesRecord { Name = GraySeriesName, CreationDate = Date(System.DateTime.UtcNow) };
				this.Series.Add(gray);
			}
			SampleRecord sample = new SampleRecord { Name = System.IO.Path.GetFileName(file) };
			ImageMediaRecord media = ReadTiff(file);
			this.Samples.Add(sample);
			this.Media.Add(media);
			this.Images.Add(new ImageRecord
			{
				Author = Environment.UserName,
				SampleId = sample.Id,
				SeriesId = gray.Id,
				ImageMediaId = media.Id,
				CreationDate = Date(File.GetCreationTimeUtc(file)),
				LastUpdated = Date(File.GetLastWriteTimeUtc(file))
			});
		}

		public static iol.DateTime Date(System.DateTime d) => new iol.DateTime { Year = d.Year, Month = d.Month, Day = d.Day, Hour = d.Hour, Minute = d.Minute, Second = d.Second };

		/// The first page of a TIFF file as gray pixels: 8 or 16 bit gray as stored, any other kind converted to 8 bit gray.
		private static ImageMediaRecord ReadTiff(string file)
		{
			using (Tiff tiff = Tiff.Open(file, "r"))
			{
				if (tiff == null)
				{
					throw new IOException("Unable to read the image " + file);
				}
				int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				int bits = tiff.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
				int samples = tiff.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
				ImageMediaRecord media = new ImageMediaRecord { SizeX = (ulong)width, SizeY = (ulong)height, ColorModel = 0 };
				if (samples == 1 && (bits == 8 || bits == 16) && !tiff.IsTiled())
				{
					int stride = width * bits / 8;
					media.PrimType = bits == 8 ? 6L : 7L; // k2 primitive types uint8 and uint16
					media.Data = new byte[stride * height];
					byte[] line = new byte[tiff.ScanlineSize()];
					for (int y = 0; y < height; y++)
					{
						tiff.ReadScanline(line, y);
						System.Buffer.BlockCopy(line, 0, media.Data, y * stride, stride);
					}
				}
				else
				{
					int[] rgba = new int[width * height];
					tiff.ReadRGBAImageOriented(width, height, rgba, Orientation.TOPLEFT);
					media.PrimType = 6L; // uint8
					media.Data = rgba.Select(p => (byte)((Tiff.GetR(p) * 299 + Tiff.GetG(p) * 587 + Tiff.GetB(p) * 114) / 1000)).ToArray();
				}
				return media;
			}
		}
	}
}
