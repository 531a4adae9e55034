using iol;

namespace IOLWrapper
{
	public class ManagedLabel : LabelHandle
	{
		public unsafe ManagedLabel(Label* iolLabel) : base(iolLabel)
		{
		}
	}
}
