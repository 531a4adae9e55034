/*
 * Carries two exceptions from a failed module load: the primary one as InnerException and a nested
 * one raised while handling it. Both survive serialization, and ToString prints both.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace ModuleLoading
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Placeholders are filled in this order: type, message, primary exception text and nested
		/// exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private Exception nestedException_;

		public Exception NestedException
		{
			get
			{
				return this.nestedException_;
			}
			set
			{
				this.nestedException_ = value;
			}
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads back the value that GetObjectData stores under the same "NestedException" key,
			// so the two keys must stay identical.
			this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public override string ToString()
		{
			// A missing exception prints as an empty section instead of throwing.
			string primaryException = (this.InnerException != null) ? this.InnerException.ToString() : string.Empty;
			string nestedException = (this.NestedException != null) ? this.NestedException.ToString() : string.Empty;
			return string.Format(formatString, base.GetType(), (this.Message != null) ? this.Message : string.Empty, primaryException, nestedException);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Stored alongside the base Exception data, under the key the serialization
			// constructor reads.
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}
	}
}
