using System;
using std;

namespace IOLWrapper
{
	public class ManagedProject : ProjectHandle
	{
		public unsafe ManagedProject(NativeProjectHandle* project) : base(project)
		{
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
	}
}
