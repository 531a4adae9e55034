/*
 * Wraps a native sample and reads its name through Module1.
 */
using iol;
using System;

namespace IOLWrapper
{
	public class ManagedSample : SampleHandle
	{
		public unsafe ManagedSample(Sample* iolSample) : base(iolSample)
		{
		}

		public unsafe string getName()
		{
			string result = Module1.GetSampleName(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}
	}
}
