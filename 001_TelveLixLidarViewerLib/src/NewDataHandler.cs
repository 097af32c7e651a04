namespace TelveLix.LidarAppSupport
{
    public delegate void NewDataHandler(object sender, NewDataEventArgs e);

    /// <summary>
    /// Raised by a ViewablePointSource when it has read more points or finished reading.
    /// </summary>
    public class NewDataEventArgs : System.EventArgs
    {
    }
}
