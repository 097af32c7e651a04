using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace TelveLix.GeoViewer.Library
{
  /// <summary>
  /// Helper methods for this library, that are also used in the View.
  /// </summary>
  public class NotifyPropertyChangedHelper : INotifyPropertyChanged
  {
    /// <summary>
    /// A delegate wrapper, that we can pass to the UI thread for updates.
    /// </summary>
    public delegate void UpdateTheUIFunction();

    /// <summary>
    /// Required for the UI to tell this class where it's dispatcher is, so that if an
    /// update is requested
    /// </summary>
    public Dispatcher Dispatcher { get; private set; }

    /// <summary>
    /// The constructor for this base class.  Your sub-class must call this base constructor.
    /// </summary>
    /// <param name="dispatcher"></param>
    public NotifyPropertyChangedHelper(Dispatcher dispatcher)
    {
      // Notify calls CheckAccess on this dispatcher whenever there is a subscriber, so it must not
      // be null by then.
      Dispatcher = dispatcher;
    }

    /// <summary>
    /// This method eliminates the need for backing fields/variables, as long as you only want to
    /// do a straight set of properties that are comparable.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="propRef">This will be the property that is being set.</param>
    /// <param name="value">The incoming value</param>
    /// <param name="propName">The property name (otherwise you'd need to use an expression tree to extract it.</param>
    protected void SetComparable<T>(ref T propRef, T value, string propName)
      where T : System.IComparable
    {
      // The field changes and a notice is raised only when CompareTo reports a difference, or when
      // a null current value is replaced by a non-null one. Equal values raise nothing.
      if ((propRef == null) ? (value != null) : (propRef.CompareTo(value) != 0))
      {
        propRef = value;
        // This is raised after the assignment so handlers that read the property see the new
        // value.
        Notify(propName);
      }
    }

    /// <summary>
    /// This method eliminates the need for backing fields/variables, as long as you only want to
    /// do a straight set of properties that are comparable.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="propRef">This will be the property that is being set.</param>
    /// <param name="value">The incoming value</param>
    /// <param name="propName">The property name (otherwise you'd need to use an expression tree to extract it.</param>
    protected void SetEquatable<T>(ref T propRef, T value, string propName)
      where T : System.IEquatable<T>
    {
      // A null current value always counts as a change, so setting null over null still raises a
      // notice.
      if ((propRef == null)
        || !propRef.Equals(value))
      {
        propRef = value;
        Notify(propName);
      }
    }

    /// <summary>
    /// This method eliminates the need for backing fields/variables, as long as you only want to
    /// do a straight set of properties that are comparable.
    /// </summary>
    /// <param name="propRef">This will be the property that is being set.</param>
    /// <param name="value">The incoming value</param>
    /// <param name="propName">The property name (otherwise you'd need to use an expression tree to extract it.</param>
    protected void SetPoint(ref System.Windows.Point propRef, Point value, string propName)
    {
      // X and Y are compared exactly, with no tolerance, so any tiny shift counts as a change.
      if (!Point.Equals(propRef, value))
      {
        propRef = value;
        Notify(propName);
      }
    }

    /// <summary>
    /// This event must be handled by some UI component that is going to watch for changes within this class.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// This method will be called either by the SetComparable(), or the SetEquatable, or whenever any other
    /// property set method is created that calls this.  This one is called when things are being set in the View/UI
    /// code, so will generally not need a dispatcher.
    /// </summary>
    /// <param name="propName">The name of the property that changed.</param>
    protected void Notify(string propName)
    {
      // create the functon (if necessary) so that we can pass it to the Dispatcher, and ensure that this
      //  changed propName is handled on the UI thread.
      UpdateTheUIFunction func = null;

      // if there is a subscriber (e.g. View/UI is hooking into the model)
      if (null != PropertyChanged)
      {
        // if a dispatcher isn't necessary (e.g. we're on the UI thread??)
        if (true == Dispatcher.CheckAccess())
        {
          // On the dispatcher's own thread, handlers run synchronously before Notify returns.
          PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        else // the update will need to be sent to another threads
        {
          if (func == null)
          {
            // Dispatcher.Invoke blocks the calling thread until the UI thread has run the
            // handlers.
            func = () => PropertyChanged(this, new PropertyChangedEventArgs(propName));
          }
          // invoke the dispatcher (which will cause these updates to happen on the UI/View thread)
          Dispatcher.Invoke(DispatcherPriority.Normal, func);
        }
      }
    }
  }
}
