using System;

namespace TelveLix.GeoViewer.Library {
  /// <summary>
  /// Base exception for GeoViewer
  /// </summary>
  [Serializable]
  public class GeoViewerException : Exception {
    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public GeoViewerException()
      : base() {
    }

    /// <summary>
    /// Constructor for just a message
    /// </summary>
    /// <param name="message">The exception message</param>
    public GeoViewerException(string message)
      : base(message) {
    }

    /// <summary>
    /// Constructor for both a message and inner exception
    /// </summary>
    /// <param name="message">The exception message</param>
    /// <param name="innerException">Inner exception</param>
    public GeoViewerException(string message, Exception innerException)
      : base(message, innerException) {
    }

    /// <summary>
    /// Constructor for serialized data desription
    /// </summary>
    /// <param name="info">The serialized info</param>
    /// <param name="context">The streaming context</param>
    protected GeoViewerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context) {
    }

    #endregion
  }
}
