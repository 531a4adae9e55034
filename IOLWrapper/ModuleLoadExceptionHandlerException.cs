using System;
using System.Runtime.Serialization;
using System.Security;

namespace ModuleLoading
{
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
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
			string s = "NestedException";
			Type type = typeof(Exception);
			this.NestedException = (Exception)info.GetValue(s, type);
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public override string ToString()
		{
			string text = (this.InnerException != null) ? this.InnerException.ToString() : string.Empty;
			string text2 = (this.NestedException != null) ? this.NestedException.ToString() : string.Empty;
			object[] args = new object[]
			{
				base.GetType(),
				(this.Message != null) ? this.Message : string.Empty,
				(text != null) ? text : string.Empty,
				(text2 != null) ? text2 : string.Empty
			};
			return string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", args);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			string name = "NestedException";
			Exception exception = this.NestedException;
			Type type = typeof(Exception);
			info.AddValue(name, exception, type);
		}
	}
}
