/*
 * Keeps a list of objects and, on Dispose, disposes each entry that implements IDisposable, in
 * list order. Entries of other types are skipped.
 */
using System;
using System.Collections.Generic;

namespace msclr.interop
{
	internal class marshal_context : IDisposable
	{
		public class ContextMarker
		{
		}

		public class ContextSentinel
		{
		}

		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		private void CleanUp()
		{
			using LinkedList<object>.Enumerator enumerator = _clean_up_list.GetEnumerator();
			// An empty list returns at once without touching any entry.
			if (!enumerator.MoveNext())
			{
				return;
			}
			while (true)
			{
				IDisposable disposable = enumerator.Current as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				if (!enumerator.MoveNext())
				{
					break;
				}
			}
		}

		/// <summary>
		/// Only explicit disposal cleans up; the non-disposing path leaves the entries alone.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanUp();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
