/*
 * Wraps a native series and forwards each getter and setter to Module1 on the pointer that
 * SeriesHandle owns. The date setter keeps the passed ManagedDateTime alive through the native
 * call. hasSource and getSourceId read the series' source fields.
 */
using iol;
using System;
using System.Runtime.InteropServices;

namespace IOLWrapper
{
	public class ManagedSeries : SeriesHandle
	{
		public unsafe ManagedSeries(Series* iolSeries) : base(iolSeries)
		{
		}

		/// <summary>
		/// Allocates a new native series through Module1.NewSeries; SeriesHandle then owns it.
		/// </summary>
		public unsafe ManagedSeries() : base(Module1.NewSeries())
		{
		}

		public unsafe string getId()
		{
			string result = Module1.GetSeriesId(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe string getName()
		{
			string result = Module1.GetSeriesName(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setName(string name)
		{
			Module1.SetSeriesName(this.GetInstance(), name);
			GC.KeepAlive(this);
		}

		public unsafe string getDescription()
		{
			string result = Module1.GetSeriesDescription(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setCreationDate(ManagedDateTime creationDate)
		{
			Module1.SetSeriesCreationDate(this.GetInstance(), creationDate.GetInstance());
			// Keeps creationDate reachable so its native pointer stays valid until the setter
			// returns.
			GC.KeepAlive(creationDate);
			GC.KeepAlive(this);
		}

		public unsafe string getSourceId()
		{
			string result = Module1.GetSeriesSourceId(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool hasSource()
		{
			bool result = Module1.SeriesHasSource(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}
	}
}
