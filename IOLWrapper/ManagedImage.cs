/*
 * Wraps a native image and forwards each getter and setter to a Module1 call on the pointer that
 * ImageHandle holds. Strings pass straight through, dates travel as ManagedDateTime objects, and
 * the status is cast to a local enum. Date getters return a new wrapper that owns the returned
 * native pointer.
 */
using iol;
using System;

namespace IOLWrapper
{
	public class ManagedImage : ImageHandle
	{
		/// <summary>
		/// Values 1, 2, 4 and 8 are cast directly from the native status, so they must match its
		/// numbering. Any other native value yields an unnamed enum value without error.
		/// </summary>
		public enum Status
		{
			NONE = 1,
			IN_PROGRESS,
			LABELED = 4,
			REVIEWED = 8
		}

		public unsafe ManagedImage(Image* iolImage) : base(iolImage)
		{
		}

		/// <summary>
		/// Creates a fresh native image through Module1.NewImage and takes ownership of it.
		/// </summary>
		public unsafe ManagedImage() : base(Module1.NewImage())
		{
		}

		public unsafe string getId()
		{
			string result = Module1.GetImageId(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe string getAuthor()
		{
			string result = Module1.GetImageAuthor(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setAuthor(string author)
		{
			Module1.SetImageAuthor(this.GetInstance(), author);
			GC.KeepAlive(this);
		}

		public unsafe string getSampleId()
		{
			string result = Module1.GetImageSampleId(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setSampleId(string sampleId)
		{
			Module1.SetImageSampleId(this.GetInstance(), sampleId);
			GC.KeepAlive(this);
		}

		public unsafe void setSeriesId(string seriesId)
		{
			Module1.SetImageSeriesId(this.GetInstance(), seriesId);
			GC.KeepAlive(this);
		}

		public unsafe string getImageMediaId()
		{
			string result = Module1.GetImageMediaId(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe ManagedDateTime getCreationDate()
		{
			// The new ManagedDateTime passes this pointer to Module1.delete when it is disposed or
			// finalized, so the caller owns it.
			ManagedDateTime result = new ManagedDateTime(Module1.GetImageCreationDate(this.GetInstance()));
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setCreationDate(ManagedDateTime creationDate)
		{
			// creationDate is also kept alive, so its native pointer stays valid until the native
			// setter returns.
			Module1.SetImageCreationDate(this.GetInstance(), creationDate.GetInstance());
			GC.KeepAlive(creationDate);
			GC.KeepAlive(this);
		}

		public unsafe ManagedDateTime getLastUpdated()
		{
			ManagedDateTime result = new ManagedDateTime(Module1.GetImageLastUpdated(this.GetInstance()));
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setLastUpdated(ManagedDateTime lastUpdated)
		{
			Module1.SetImageLastUpdated(this.GetInstance(), lastUpdated.GetInstance());
			GC.KeepAlive(lastUpdated);
			GC.KeepAlive(this);
		}

		public unsafe Status getImageStatus()
		{
			Status result = (Status)Module1.GetImageStatus(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}
	}
}
