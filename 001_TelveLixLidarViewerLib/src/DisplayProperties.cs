/*
 * Holds the viewer's display settings as a bindable object, and each setter raises PropertyChanged
 * through Notify. Settings that change which points are read (MaxNumPointsToRead, AlphaChannel,
 * ThresholdChannel, Threshold and ThresholdOperator) act only when the value really changes, and
 * they then set NeedsReload as well. NeedsReload notifies only when it flips, so a consumer can
 * watch it, reload the points and set it back to false. The other settings notify on every
 * assignment and leave NeedsReload alone.
 */
using System.Collections.Generic;

namespace TelveLix.LidarViewerLib
{
    public class DisplayProperties : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property. The handler list is copied
        /// to a local first, so a handler that unsubscribes between the check and the call cannot
        /// cause a null reference.
        /// </summary>
        void Notify([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            var e = PropertyChanged;

            if (e != null)
            {
                e(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Defaults are assigned through the setters, so Notify runs for each one, although no
        /// handler can be attached yet.
        /// </summary>
        public DisplayProperties()
        {
            ShowBBox = true;
            ShowOuterBBox = true;
            ShowAxes = true;
            ShowPoints = true;
            UseRGBVertices = true;
            HasRGB = false;
            MaxNumPointsToRead = 500000;
            RenderChunkSize = 20480;
            UseGradient = true;
            GradientTableNumber = 0;
            GradientMode = GradientModes.File;
            // These infinite bounds are the range that Custom mode gets until the user sets real
            // limits.
            UserGradientMin = float.NegativeInfinity;
            UserGradientMax = float.PositiveInfinity;
            ZScale = 1.0f;
            PointSize = 1.0f;

            ThresholdOperator = "<";
            
            // This line must come after the MaxNumPointsToRead and ThresholdOperator assignments.
            // Both change their value from the field default and so set NeedsReload to true, and
            // this clears it so a new object does not start out asking for a reload.
            NeedsReload = false;

            // Reading Manager here makes sure the table singleton exists. The value is the table
            // count (22), and the gradient table number is expected to stay below it.
            NumberOfGradientTableEntries = ColorGradientTableManager.Manager.NumberOfTables;
        }

        public int NumberOfGradientTableEntries { get; private set; }

        private bool m_showBBox;
        public bool ShowBBox
        {
            get { return m_showBBox; }
            set { m_showBBox = value; Notify(); }
        }

        private bool m_showOuterBBox;
        public bool ShowOuterBBox
        {
            get { return m_showOuterBBox; }
            set { m_showOuterBBox = value; Notify(); }
        }

        private bool m_showAxes;
        public bool ShowAxes
        {
            get { return m_showAxes; }
            set { m_showAxes = value; Notify(); }
        }

        private bool m_showPoints;
        public bool ShowPoints
        {
            get { return m_showPoints; }
            set { m_showPoints = value; Notify(); }
        }

        private bool m_useRGBVertices;
        public bool UseRGBVertices
        {
            get { return m_useRGBVertices; }
            set { m_useRGBVertices = value; Notify(); }
        }

        private bool m_needsReload;
        public bool NeedsReload
        {
            get { return m_needsReload; }
            set
            {
                // The comparison means that repeated assignments of the same value raise no event.
                // A listener therefore hears only the false-to-true and true-to-false changes.
                if (m_needsReload != value)
                {
                    m_needsReload = value;
                    Notify();
                }
            }
        }

        private bool m_hasRGB;
        public bool HasRGB
        {
            get { return m_hasRGB; }
            set { m_hasRGB = value; Notify(); }
        }

        private uint m_maxNumPointsToRead;
        public uint MaxNumPointsToRead
        {
            get { return m_maxNumPointsToRead; }
            set
            {
                // An equal value is ignored completely, so setting the same limit again neither
                // notifies nor asks for a reload.
                if (value != m_maxNumPointsToRead)
                {
                    m_maxNumPointsToRead = value;
                    Notify();

                    NeedsReload = true;
                }
            }
        }

        private uint m_renderChunkSize;
        public uint RenderChunkSize
        {
            get { return m_renderChunkSize; }
            set { m_renderChunkSize = value; Notify(); }
        }

        private bool m_useGradient;
        public bool UseGradient
        {
            get { return m_useGradient; }
            set { m_useGradient = value; Notify(); }
        }

        private float m_userGradientMin;
        public float UserGradientMin
        {
            get { return m_userGradientMin; }
            set { m_userGradientMin = value; Notify(); }
        }

        private float m_userGradientMax;
        public float UserGradientMax
        {
            get { return m_userGradientMax; }
            set { m_userGradientMax = value; Notify(); }
        }

        private GradientModes m_gradientMode;
        public GradientModes GradientMode
        {
            get { return m_gradientMode; }
            set { m_gradientMode = value; Notify(); }
        }

        private int m_gradientTableNumber;
        public int GradientTableNumber
        {
            get { return m_gradientTableNumber; }
            set { m_gradientTableNumber = value; Notify(); }
        }

        private float m_zScale;
        public float ZScale
        {
            get { return m_zScale; }
            set { m_zScale = value; Notify(); }
        }

        /// <summary>
        /// There is no default for the alpha and threshold channel names, so both start out null.
        /// The string != comparison treats null and "" as different, so going from one to the other
        /// still counts as a change.
        /// </summary>
        private string _alphaChannel;
        public string AlphaChannel
        {
            get { return _alphaChannel; }
            set { if (_alphaChannel != value) { _alphaChannel = value; Notify(); NeedsReload = true; } }
        }

        private string _thresholdChannel;
        public string ThresholdChannel
        {
            get { return _thresholdChannel; }
            set { if (_thresholdChannel != value) { _thresholdChannel = value; Notify(); NeedsReload = true; } }
        }

        private float _threshold;
        public float Threshold
        {
            get { return _threshold; }
            // Because NaN != NaN is true, assigning NaN always notifies and sets NeedsReload, even
            // when the field already holds NaN.
            set { if (_threshold != value) { _threshold = value; Notify(); NeedsReload = true; } }
        }

        /// <summary>
        /// The constructor sets this field to 1.0f a second time, through the property.
        /// </summary>
        private float _pointSize = 1.0f;
        public float PointSize
        {
            get { return _pointSize; }
            set { _pointSize = value; Notify(); }
        }

        /// <summary>
        /// A new list is built on every get, so a caller that changes the returned list does not
        /// change what the next call returns.
        /// </summary>
        public System.Collections.Generic.List<string> ThresholdOperators
        {
            get
            {
                return new System.Collections.Generic.List<string> { "<", ">", "=", "!" };
            }
        }

        private string _operator;
        public string ThresholdOperator
        {
            get { return _operator; }
            set { if (_operator != value) { _operator = value; Notify(); NeedsReload = true; } }
        }
    }

}
