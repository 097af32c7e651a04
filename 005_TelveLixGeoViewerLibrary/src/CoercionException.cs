/*
 * Exception type that can carry a CoercionFlags value alongside the usual message, inner-exception
 * and serialization constructors of SystemException.
 */
using System;
using System.Runtime.Serialization;

namespace TelveLix.GeoViewer.Library
{
	[System.Serializable]
	public class CoercionException : SystemException
	{
		public CoercionException() { }
		public CoercionException(string message) : base(message) { }
		public CoercionException(string message, Exception innerException) : base(message, innerException) { }
		protected CoercionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		public CoercionException(CoercionFlags f)
		{
			Flags = f;
		}

		/// <summary>
		/// Set only by the CoercionFlags constructor; the other constructors leave it at its
		/// default value.
		/// </summary>
		public CoercionFlags Flags { get; private set; }
	}
}
