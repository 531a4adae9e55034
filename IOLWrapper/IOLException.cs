/*
 * Error raised when a native response reports failure or a primitive type is unsupported.
 */
using System;

namespace IOLWrapper
{
	public class IOLException : Exception
	{
		public IOLException(string message) : base(message)
		{
		}
	}
}
