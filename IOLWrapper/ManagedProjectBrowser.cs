using System;
using System.Runtime.InteropServices;
using std;

namespace IOLWrapper
{
	public class ManagedProjectBrowser
	{
		public unsafe static ManagedProject createProject(string path, ManagedProjectSynchronizationHandler handler)
		{
			// project lives on the stack. The ProjectHandle constructor moves its pointer into a
			// heap block and zeroes this slot, so the stack copy owns nothing afterwards.
			NativeProjectHandle project = default;
			using (ManagedResponse response = new ManagedResponse(Module1.CreateProject(path, handler.GetInstance(), &project)))
			{
				Utils.throwExceptionIfError(response);
			}
			// The handler must stay alive for the whole native call, since the call receives its
			// native instance.
			GC.KeepAlive(handler);
			return new ManagedProject(&project);
		}

		public unsafe static ManagedProject openProject(string path)
		{
			NativeProjectHandle project = default;
			using (ManagedResponse response = new ManagedResponse(Module1.OpenProject(path, &project)))
			{
				Utils.throwExceptionIfError(response);
			}
			// An error throws here, before any ManagedProject exists, so nothing needs disposing.
			return new ManagedProject(&project);
		}

		public unsafe static void synchronizeProject(string path, ManagedProjectSynchronizationHandler handler)
		{
			using (ManagedResponse response = new ManagedResponse(Module1.SynchronizeProject(path, handler.GetInstance())))
			{
				Utils.throwExceptionIfError(response);
			}
			GC.KeepAlive(handler);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool exists(string path)
		{
			return Module1.ProjectExists(path);
		}
	}
}
