using iol;

namespace IOLWrapper
{
	public class ManagedSeries : SeriesHandle
	{
		public unsafe ManagedSeries(Series* iolSeries) : base(iolSeries)
		{
		}
	}
}
