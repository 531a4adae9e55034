/*
 * Converts a failed ManagedResponse into an IOLException that carries its error message.
 */
namespace IOLWrapper
{
	public class Utils
	{
		public static void throwExceptionIfError(ManagedResponse managedResponse)
		{
			if (!managedResponse.isSuccessful())
			{
				throw new IOLException(managedResponse.errorMessage());
			}
		}
	}
}
