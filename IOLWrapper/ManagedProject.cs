/*
 * Exposes a native project through ProjectHandle. Each call forwards to Module1 with the project
 * pointer and wraps the returned native Response in a ManagedResponse inside a using block.
 * Utils.throwExceptionIfError then raises IOLException on failure. Native objects returned through
 * out parameters are wrapped in owning Managed* classes, so every series, label, image, sample or
 * media handed back is owned by the caller. Lists are filled only after the response succeeds.
 */
using System;
using std;
using System.Collections.Generic;
using iol;

namespace IOLWrapper
{
	public class ManagedProject : ProjectHandle
	{
		public unsafe ManagedProject(NativeProjectHandle* project) : base(project)
		{
			// constructed stays false only if the try body throws. In that case the finally block
			// releases the native project before the exception leaves the constructor.
			bool constructed = false;
			try
			{
				GC.KeepAlive(this);
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}


		public unsafe string getPath()
		{
			string result = Module1.GetProjectPath(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe string getName()
		{
			string result = Module1.GetProjectName(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setName(string name)
		{
			// The using block disposes the native response even when throwExceptionIfError throws.
			using (ManagedResponse response = new ManagedResponse(Module1.SetProjectName(this.GetInstance(), name)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(this);
		}

		public unsafe List<ManagedSeries> getAllSeries()
		{
			List<ManagedSeries> result = new List<ManagedSeries>();
			using (ManagedResponse response = new ManagedResponse(Module1.GetAllSeries(this.GetInstance(), out IntPtr[] series)))
			{
				Utils.throwExceptionIfError(response);
				// On failure the throw above happens before this loop, so series is read only
				// after a successful response.
				foreach (IntPtr iolSeries in series)
				{
					// Each ManagedSeries takes ownership of its native pointer, so the list owns
					// every returned series.
					result.Add(new ManagedSeries((Series*)iolSeries));
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public unsafe ManagedSeries getSeries(string seriesId)
		{
			Series* series;
			using (ManagedResponse response = new ManagedResponse(Module1.GetSeries(this.GetInstance(), seriesId, out series)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(this);
			// Reached only after a successful response; the pointer is wrapped as returned.
			return new ManagedSeries(series);
		}

		public unsafe string createSeries(ManagedSeries series)
		{
			string seriesId;
			// This overload passes null where the other overload sends the native pointer of
			// sourceSeries.
			using (ManagedResponse response = new ManagedResponse(Module1.CreateSeries(this.GetInstance(), series.GetInstance(), null, out seriesId)))
			{
				Utils.throwExceptionIfError(response);
			}
			// Both wrappers stay reachable until the native call has finished with their pointers.
			GC.KeepAlive(series);
			GC.KeepAlive(this);
			return seriesId;
		}

		public unsafe string createSeries(ManagedSeries series, ManagedSeries sourceSeries)
		{
			string seriesId;
			using (ManagedResponse response = new ManagedResponse(Module1.CreateSeries(this.GetInstance(), series.GetInstance(), sourceSeries.GetInstance(), out seriesId)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(series);
			GC.KeepAlive(sourceSeries);
			GC.KeepAlive(this);
			return seriesId;
		}

		public unsafe void setSeriesDescription(ManagedSeries series, string description)
		{
			using (ManagedResponse response = new ManagedResponse(Module1.SetSeriesDescription(this.GetInstance(), series.GetInstance(), description)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(series);
			GC.KeepAlive(this);
		}

		public unsafe void insertSeriesLabel(ManagedLabel label, string seriesId, int index)
		{
			using (ManagedResponse response = new ManagedResponse(Module1.InsertSeriesLabel(this.GetInstance(), label.GetInstance(), seriesId, index)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(label);
			GC.KeepAlive(this);
		}

		public unsafe List<ManagedLabel> getSeriesLabels(string seriesId)
		{
			List<ManagedLabel> result = new List<ManagedLabel>();
			using (ManagedResponse response = new ManagedResponse(Module1.GetSeriesLabels(this.GetInstance(), seriesId, out IntPtr[] labels)))
			{
				Utils.throwExceptionIfError(response);
				foreach (IntPtr iolLabel in labels)
				{
					// Each ManagedLabel owns its native label, and disposing it destroys that
					// label.
					result.Add(new ManagedLabel((Label*)iolLabel));
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public unsafe List<ManagedImage> getAllImages(string seriesId)
		{
			List<ManagedImage> result = new List<ManagedImage>();
			using (ManagedResponse response = new ManagedResponse(Module1.GetAllImages(this.GetInstance(), seriesId, out IntPtr[] images)))
			{
				Utils.throwExceptionIfError(response);
				foreach (IntPtr iolImage in images)
				{
					result.Add(new ManagedImage((Image*)iolImage));
				}
			}
			GC.KeepAlive(this);
			return result;
		}

		public unsafe ManagedImage getImage(string imageId)
		{
			Image* image;
			using (ManagedResponse response = new ManagedResponse(Module1.GetImage(this.GetInstance(), imageId, out image)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(this);
			return new ManagedImage(image);
		}

		public unsafe ManagedImage getImageForSampleInSeries(string sampleId, string seriesId)
		{
			Image* image;
			using (ManagedResponse response = new ManagedResponse(Module1.GetImageForSampleInSeries(this.GetInstance(), sampleId, seriesId, out image)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(this);
			// When the response succeeds but the native pointer is null, the method returns null
			// rather than a wrapper around null.
			return image != null ? new ManagedImage(image) : null;
		}

		public unsafe ManagedSample getSample(string sampleId)
		{
			Sample* sample;
			using (ManagedResponse response = new ManagedResponse(Module1.GetSample(this.GetInstance(), sampleId, out sample)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(this);
			return new ManagedSample(sample);
		}

		public unsafe ManagedImageMedia getImageMedia(string imageMediaId)
		{
			ImageMedia* imageMedia;
			using (ManagedResponse response = new ManagedResponse(Module1.GetImageMedia(this.GetInstance(), imageMediaId, out imageMedia)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(this);
			return new ManagedImageMedia(imageMedia);
		}

		public unsafe string registerImage(ManagedImage image, ManagedImageMedia imageMedia)
		{
			string imageId;
			// The native side returns the new image id through imageId, which is returned only
			// when the response succeeds.
			using (ManagedResponse response = new ManagedResponse(Module1.RegisterImage(this.GetInstance(), image.GetInstance(), imageMedia.GetInstance(), out imageId)))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(image);
			GC.KeepAlive(imageMedia);
			GC.KeepAlive(this);
			return imageId;
		}

		public unsafe void updateImageMedia(ManagedImageMedia imageMedia)
		{
			using (ManagedResponse response = new ManagedResponse(Module1.UpdateImageMedia(this.GetInstance(), imageMedia.GetInstance())))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(imageMedia);
			GC.KeepAlive(this);
		}
	}
}
