// Stands in for the native IOL library: the functions of iol and k2::base that IOLWrapper calls through Module1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using iol;
using iol.details;

internal static unsafe class Module1
{
	#region memory

	public static void* AllocateBlock(ulong size)
	{
		byte* block = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
		for (ulong i = 0; i < size; i++)
		{
			block[i] = 0;
		}
		return block;
	}

	public static void delete(void* block, ulong size) => Marshal.FreeHGlobal((IntPtr)block);

	private static T* New<T>(T value) where T : unmanaged
	{
		T* result = (T*)AllocateBlock((ulong)sizeof(T));
		*result = value;
		return result;
	}

	private static IntPtr Hold(object target) => GCHandle.ToIntPtr(GCHandle.Alloc(target));

	private static T Held<T>(IntPtr handle) => (T)GCHandle.FromIntPtr(handle).Target;

	private static void Release(ref IntPtr handle)
	{
		if (handle != IntPtr.Zero)
		{
			GCHandle.FromIntPtr(handle).Free();
			handle = IntPtr.Zero;
		}
	}

	public static void AssignCppBlock24(std.CppBlock24* target, std.CppBlock24* source) => *target = *source;

	public static void DestroyCppBlock24(std.CppBlock24* block) => *block = default;

	#endregion

	#region destructors

	public static void DestroyImage(Image* image) => Release(ref image->record);
	public static void DestroySeries(Series* series) => Release(ref series->record);
	public static void DestroyImageMedia(ImageMedia* media) => Release(ref media->record);
	public static void DestroyLabel(Label* label) => Release(ref label->record);
	public static void DestroySample(Sample* sample) => Release(ref sample->record);
	public static void DestroyResponse(Response* response) => Release(ref response->message);
	public static void ResetGuid(GuidValue* id) => Release(ref id->value);
	public static void ResetImageId(ImageUUID* id) => Release(ref id->value);
	public static void ResetImageMediaId(ImageMediaUUID* id) => Release(ref id->value);
	public static void ResetSampleId(SampleUUID* id) => Release(ref id->value);
	public static void ResetSeriesId(SeriesUUID* id) => Release(ref id->value);

	public static void DestroyProjectHandle(std.NativeProjectHandle* handle, uint flags)
	{
		if (handle->pointer != null)
		{
			Release(ref handle->pointer->record);
			delete(handle->pointer, (ulong)sizeof(ProjectInterface));
		}
		if ((flags & 1U) != 0)
		{
			delete(handle, (ulong)sizeof(std.NativeProjectHandle));
		}
	}

	public static void DestroySynchronizationHandle(std.NativeSynchronizationHandle* handle, uint flags)
	{
		if (handle->pointer != null)
		{
			Release(ref handle->pointer->handler);
			delete(handle->pointer, (ulong)sizeof(ProjectSynchronizationHandlerImpl));
		}
		if ((flags & 1U) != 0)
		{
			delete(handle, (ulong)sizeof(std.NativeSynchronizationHandle));
		}
	}

	#endregion

	#region responses

	private static Response* Ok() => New(new Response { successful = 1 });

	private static Response* Error(string message) => New(new Response { successful = 0, message = Hold(message) });

	private static Response* Run(Action action)
	{
		try
		{
			action();
			return Ok();
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is KeyNotFoundException || e is ArgumentException || e is Newtonsoft.Json.JsonException)
		{
			return Error(e.Message);
		}
	}

	public static string GetResponseMessage(Response* response) => response->message == IntPtr.Zero ? "" : Held<string>(response->message);

	#endregion

	#region date and time

	public static iol.DateTime* NewDateTime(int year, int month, int day, int hour, int minute, int second) =>
		New(new iol.DateTime { Year = year, Month = month, Day = day, Hour = hour, Minute = minute, Second = second });

	public static bool IsTimeValid(iol.DateTime* t) => t->Year >= 1 && t->Year <= 9999 && t->Month >= 1 && t->Month <= 12 && t->Day >= 1
		&& t->Day <= System.DateTime.DaysInMonth(t->Year, t->Month) && t->Hour >= 0 && t->Hour < 24 && t->Minute >= 0 && t->Minute < 60 && t->Second >= 0 && t->Second < 60;

	public static int* GetYearPart(iol.DateTime* t) => &t->Year;
	public static int* GetMonthPart(iol.DateTime* t) => &t->Month;
	public static int* GetDayPart(iol.DateTime* t) => &t->Day;
	public static int* GetHourPart(iol.DateTime* t) => &t->Hour;
	public static int* GetMinutePart(iol.DateTime* t) => &t->Minute;
	public static int* GetSecondPart(iol.DateTime* t) => &t->Second;

	#endregion

	#region k2::base::Buffer

	public static k2.@base.Buffer* NewByteBuffer(ulong size) =>
		New(new k2.@base.Buffer { data = (byte*)AllocateBlock(size), size = size, capacity = size });

	public static void ClearByteBuffer(k2.@base.Buffer* buffer)
	{
		if (buffer->data != null)
		{
			delete(buffer->data, buffer->capacity);
		}
		*buffer = default;
	}

	public static void SetByteBufferData(k2.@base.Buffer* buffer, byte[] data)
	{
		if ((ulong)data.LongLength > buffer->capacity)
		{
			ClearByteBuffer(buffer);
			buffer->data = (byte*)AllocateBlock((ulong)data.LongLength);
			buffer->capacity = (ulong)data.LongLength;
		}
		Marshal.Copy(data, 0, (IntPtr)buffer->data, data.Length);
		buffer->size = (ulong)data.LongLength;
	}

	public static byte[] GetByteBufferData(k2.@base.Buffer* buffer)
	{
		byte[] data = new byte[buffer->size];
		if (buffer->size > 0)
		{
			Marshal.Copy((IntPtr)buffer->data, data, 0, data.Length);
		}
		return data;
	}

	#endregion

	#region records

	private static Series* NewSeries(SeriesRecord record) => New(new Series { record = Hold(record) });
	private static Image* NewImage(ImageRecord record) => New(new Image { record = Hold(record) });
	private static ImageMedia* NewImageMedia(ImageMediaRecord record) => New(new ImageMedia { record = Hold(record) });
	private static Label* NewLabel(LabelRecord record) => New(new Label { record = Hold(record) });

	public static Series* NewSeries() => NewSeries(new SeriesRecord());
	public static Image* NewImage() => NewImage(new ImageRecord());
	public static ImageMedia* NewImageMedia() => NewImageMedia(new ImageMediaRecord());
	public static Label* NewLabel(string name, uint color, int identifier) => NewLabel(new LabelRecord { Name = name, Color = color, Identifier = identifier });

	private static SeriesRecord Of(Series* series) => Held<SeriesRecord>(series->record);
	private static ImageRecord Of(Image* image) => Held<ImageRecord>(image->record);
	private static ImageMediaRecord Of(ImageMedia* media) => Held<ImageMediaRecord>(media->record);
	private static SampleRecord Of(Sample* sample) => Held<SampleRecord>(sample->record);
	private static LabelRecord Of(Label* label) => Held<LabelRecord>(label->record);
	private static ProjectRecord Of(ProjectInterface* project) => Held<ProjectRecord>(project->record).Current();

	public static string GetSeriesId(Series* series) => Of(series).Id;
	public static string GetSeriesName(Series* series) => Of(series).Name;
	public static void SetSeriesName(Series* series, string name) => Of(series).Name = name;
	public static string GetSeriesDescription(Series* series) => Of(series).Description;
	public static void SetSeriesCreationDate(Series* series, iol.DateTime* date) => Of(series).CreationDate = *date;
	public static string GetSeriesSourceId(Series* series) => Of(series).SourceId;
	public static bool SeriesHasSource(Series* series) => Of(series).SourceId != null;

	public static string GetImageId(Image* image) => Of(image).Id;
	public static string GetImageAuthor(Image* image) => Of(image).Author;
	public static void SetImageAuthor(Image* image, string author) => Of(image).Author = author;
	public static string GetImageSampleId(Image* image) => Of(image).SampleId;
	public static void SetImageSampleId(Image* image, string sampleId) => Of(image).SampleId = sampleId;
	public static void SetImageSeriesId(Image* image, string seriesId) => Of(image).SeriesId = seriesId;
	public static string GetImageMediaId(Image* image) => Of(image).ImageMediaId;
	public static iol.DateTime* GetImageCreationDate(Image* image) => New(Of(image).CreationDate);
	public static void SetImageCreationDate(Image* image, iol.DateTime* date) => Of(image).CreationDate = *date;
	public static iol.DateTime* GetImageLastUpdated(Image* image) => New(Of(image).LastUpdated);
	public static void SetImageLastUpdated(Image* image, iol.DateTime* date) => Of(image).LastUpdated = *date;
	public static int GetImageStatus(Image* image) => Of(image).Status;

	public static string GetImageMediaId(ImageMedia* media) => Of(media).Id;
	public static ulong GetImageMediaSizeX(ImageMedia* media) => Of(media).SizeX;
	public static void SetImageMediaSizeX(ImageMedia* media, ulong size) => Of(media).SizeX = size;
	public static ulong GetImageMediaSizeY(ImageMedia* media) => Of(media).SizeY;
	public static void SetImageMediaSizeY(ImageMedia* media, ulong size) => Of(media).SizeY = size;
	public static int GetImageMediaColorModel(ImageMedia* media) => Of(media).ColorModel;
	public static void SetImageMediaColorModel(ImageMedia* media, int colorModel) => Of(media).ColorModel = colorModel;
	public static k2.@base.PrimType* GetImageMediaPrimType(ImageMedia* media) => New(new k2.@base.PrimType { value = Of(media).PrimType });
	public static void SetImageMediaPrimType(ImageMedia* media, k2.@base.PrimType* type) => Of(media).PrimType = type->value;

	public static k2.@base.Buffer* GetImageMediaBuffer(ImageMedia* media)
	{
		byte[] data = Of(media).Data ?? new byte[0];
		k2.@base.Buffer* buffer = NewByteBuffer((ulong)data.LongLength);
		SetByteBufferData(buffer, data);
		return buffer;
	}

	public static void SetImageMediaBuffer(ImageMedia* media, k2.@base.Buffer* buffer) => Of(media).Data = GetByteBufferData(buffer);

	public static string GetSampleName(Sample* sample) => Of(sample).Name;

	public static string GetLabelName(Label* label) => Of(label).Name;
	public static uint GetLabelColor(Label* label) => Of(label).Color;
	public static int GetLabelIdentifier(Label* label) => Of(label).Identifier;
	public static int GetLabelIndex(Label* label) => Of(label).Index;

	#endregion

	#region project browser

	public static bool ProjectExists(string path) => ProjectRecord.Exists(path);

	private static ProjectInterface* NewProject(ProjectRecord project) => New(new ProjectInterface { record = Hold(project) });

	public static ProjectSynchronizationHandlerImpl* NewSynchronizationHandler() => New(new ProjectSynchronizationHandlerImpl());

	public static void SetSynchronizationHandler(ProjectSynchronizationHandlerImpl* impl, IOLWrapper.ManagedProjectSynchronizationHandler handler) =>
		impl->handler = GCHandle.ToIntPtr(GCHandle.Alloc(handler, GCHandleType.Weak));

	private static bool Synchronize(ProjectRecord project, ProjectSynchronizationHandlerImpl* impl)
	{
		IOLWrapper.ManagedProjectSynchronizationHandler handler = Held<IOLWrapper.ManagedProjectSynchronizationHandler>(impl->handler);
		return project.Synchronize(() => handler.IsSynchronizationCancel, progress => handler.SynchronizationProgress = progress);
	}

	public static Response* CreateProject(string path, ProjectSynchronizationHandlerImpl* handler, std.NativeProjectHandle* result) => Run(() =>
	{
		ProjectRecord project = new ProjectRecord { Path = path, Name = Path.GetFileName(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar)) };
		if (Synchronize(project, handler) && project.Samples.Count > 0) // a folder without images stores no collection, so that the next try creates it
		{
			project.Save();
		}
		result->pointer = NewProject(project);
	});

	public static Response* OpenProject(string path, std.NativeProjectHandle* result) => Run(() => result->pointer = NewProject(ProjectRecord.Load(path)));

	public static Response* SynchronizeProject(string path, ProjectSynchronizationHandlerImpl* handler) => Run(() =>
	{
		ProjectRecord project = ProjectRecord.Load(path);
		Synchronize(project, handler);
		project.Save();
	});

	#endregion

	#region project

	private static T Find<T>(List<T> records, string id, string what) where T : Record =>
		records.FirstOrDefault(r => r.Id == id) ?? throw new KeyNotFoundException("No " + what + " with the id " + id);

	public static string GetProjectPath(ProjectInterface* project) => Of(project).Path;

	public static string GetProjectName(ProjectInterface* project) => Of(project).Name;

	public static Response* SetProjectName(ProjectInterface* project, string name) => Run(() =>
	{
		ProjectRecord record = Of(project);
		record.Name = name;
		if (ProjectRecord.Exists(record.Path))
		{
			record.Save();
		}
	});

	public static Response* GetAllSeries(ProjectInterface* project, out IntPtr[] series)
	{
		series = Of(project).Series.Select(s => (IntPtr)NewSeries(s.Copy<SeriesRecord>())).ToArray();
		return Ok();
	}

	public static Response* GetSeries(ProjectInterface* project, string seriesId, out Series* series)
	{
		Series* found = null;
		Response* response = Run(() => found = NewSeries(Find(Of(project).Series, seriesId, "series").Copy<SeriesRecord>()));
		series = found;
		return response;
	}

	public static Response* CreateSeries(ProjectInterface* project, Series* series, Series* source, out string seriesId)
	{
		SeriesRecord created = Of(series).Copy<SeriesRecord>();
		created.Id = Guid.NewGuid().ToString();
		created.Labels = new List<LabelRecord>();
		seriesId = created.Id;
		return Run(() =>
		{
			ProjectRecord record = Of(project);
			created.SourceId = source == null ? null : Find(record.Series, Of(source).Id, "series").Id;
			record.Series.Add(created);
			record.Save();
		});
	}

	public static Response* SetSeriesDescription(ProjectInterface* project, Series* series, string description) => Run(() =>
	{
		ProjectRecord record = Of(project);
		Find(record.Series, Of(series).Id, "series").Description = description;
		Of(series).Description = description;
		record.Save();
	});

	public static Response* InsertSeriesLabel(ProjectInterface* project, Label* label, string seriesId, int index) => Run(() =>
	{
		LabelRecord inserted = Of(label).Copy<LabelRecord>();
		inserted.Index = index;
		ProjectRecord record = Of(project);
		Find(record.Series, seriesId, "series").Labels.Add(inserted);
		record.Save();
	});

	public static Response* GetSeriesLabels(ProjectInterface* project, string seriesId, out IntPtr[] labels)
	{
		IntPtr[] found = null;
		Response* response = Run(() => found = Find(Of(project).Series, seriesId, "series").Labels.Select(l => (IntPtr)NewLabel(l.Copy<LabelRecord>())).ToArray());
		labels = found;
		return response;
	}

	public static Response* GetAllImages(ProjectInterface* project, string seriesId, out IntPtr[] images)
	{
		IntPtr[] found = null;
		Response* response = Run(() =>
		{
			ProjectRecord record = Of(project);
			string id = Find(record.Series, seriesId, "series").Id;
			found = record.Images.Where(i => i.SeriesId == id).Select(i => (IntPtr)NewImage(i.Copy<ImageRecord>())).ToArray();
		});
		images = found;
		return response;
	}

	public static Response* GetImage(ProjectInterface* project, string imageId, out Image* image)
	{
		Image* found = null;
		Response* response = Run(() => found = NewImage(Find(Of(project).Images, imageId, "image").Copy<ImageRecord>()));
		image = found;
		return response;
	}

	public static Response* GetImageForSampleInSeries(ProjectInterface* project, string sampleId, string seriesId, out Image* image)
	{
		ImageRecord found = Of(project).Images.FirstOrDefault(i => i.SampleId == sampleId && i.SeriesId == seriesId);
		image = found == null ? null : NewImage(found.Copy<ImageRecord>());
		return Ok();
	}

	public static Response* GetSample(ProjectInterface* project, string sampleId, out Sample* sample)
	{
		Sample* found = null;
		Response* response = Run(() => found = New(new Sample { record = Hold(Find(Of(project).Samples, sampleId, "sample").Copy<SampleRecord>()) }));
		sample = found;
		return response;
	}

	public static Response* GetImageMedia(ProjectInterface* project, string imageMediaId, out ImageMedia* media)
	{
		ImageMedia* found = null;
		Response* response = Run(() => found = NewImageMedia(Find(Of(project).Media, imageMediaId, "image media").Copy<ImageMediaRecord>()));
		media = found;
		return response;
	}

	public static Response* RegisterImage(ProjectInterface* project, Image* image, ImageMedia* media, out string imageId)
	{
		ImageMediaRecord registeredMedia = Of(media).Copy<ImageMediaRecord>();
		ImageRecord registered = Of(image).Copy<ImageRecord>();
		registeredMedia.Id = Guid.NewGuid().ToString();
		registered.Id = Guid.NewGuid().ToString();
		registered.ImageMediaId = registeredMedia.Id;
		imageId = registered.Id;
		return Run(() =>
		{
			ProjectRecord record = Of(project);
			Find(record.Series, registered.SeriesId, "series");
			Find(record.Samples, registered.SampleId, "sample");
			record.Media.Add(registeredMedia);
			record.Images.Add(registered);
			record.Save();
		});
	}

	public static Response* UpdateImageMedia(ProjectInterface* project, ImageMedia* media) => Run(() =>
	{
		ProjectRecord record = Of(project);
		List<ImageMediaRecord> stored = record.Media;
		stored[stored.IndexOf(Find(stored, Of(media).Id, "image media"))] = Of(media).Copy<ImageMediaRecord>();
		record.Save();
	});

	#endregion
}
