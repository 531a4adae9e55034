using iol;

namespace IOLWrapper
{
	public class ManagedImage : ImageHandle
	{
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
	}
}
