using iol;

namespace IOLWrapper
{
	public class ManagedSample : SampleHandle
	{
		public unsafe ManagedSample(Sample* iolSample) : base(iolSample)
		{
		}
	}
}
