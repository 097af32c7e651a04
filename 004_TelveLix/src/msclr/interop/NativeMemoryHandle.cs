/*
 * Owns a native byte buffer and releases it through Module1.ReleaseBuffer on both the disposing
 * and the non-disposing path.
 */
using System;
using System.Runtime.ExceptionServices;

namespace msclr.interop
{
	internal class NativeMemoryHandle : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		private unsafe void ReleaseOnFinalize()
		{
			Module1.ReleaseBuffer(_ptr);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				Module1.ReleaseBuffer(_ptr);
				return;
			}
			ReleaseOnFinalize();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			// Tells the runtime not to run a finalizer for this object after the explicit release.
			GC.SuppressFinalize(this);
		}
	}
}
