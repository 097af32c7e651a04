/*
 * A single shared instance, built by the static field initializer, creates 22 static gradient
 * tables in its private constructor and hands them out by index. GetGradientBrush turns one table
 * into a horizontal WPF brush.
 */
namespace TelveLix.LidarViewerLib
{
    public class ColorGradientTableManager
    {
        static readonly ColorGradientTableManager s_tableManager = new ColorGradientTableManager();

        private ColorGradientTable[] m_tables;

        public static ColorGradientTableManager Manager
        {
            get
            {
                return s_tableManager;
            }
        }


        public ColorGradientTable GetTable(int tableNumber)
        {
            // An index outside 0 to NumberOfTables - 1 throws IndexOutOfRangeException.
            return m_tables[tableNumber];
        }

        public int NumberOfTables { get; private set; }

        private ColorGradientTableManager()
        {
            NumberOfTables = 22;

            m_tables = new ColorGradientTable[NumberOfTables];

            for (int i = 0; i < NumberOfTables; ++i)
            {
                m_tables[i] = new StaticColorGradientTable(i);
            }
        }

        public System.Windows.Media.LinearGradientBrush GetGradientBrush(int tableNum)
        {
            var gradientStopCollection = new System.Windows.Media.GradientStopCollection();

            // An angle of 0 gives a gradient that runs left to right.
            var gradientBrush = new System.Windows.Media.LinearGradientBrush(gradientStopCollection, 0.0);

            var table = GetTable(tableNum);

            int numEntries = table.NumberOfEntries;

            var color = new System.Windows.Media.Color();
            color.A = 255;
            // Takes every fourth entry and places it at offset i / numEntries, so offsets start at
            // 0 and stay below 1. For example, 16 entries give stops at 0, 0.25, 0.5 and 0.75.
            for (uint i = 0; i < numEntries; i += 4)
            {
                double t = (double)i / numEntries;

                uint entry = table.GetEntry(i);

                // Each entry is unpacked with blue in the low byte, then green, then red. Bits
                // above red are ignored and alpha stays 255. Color is a struct, so every stop gets
                // its own value.
                color.B = (byte)(entry & 0xFF);
                entry >>= 8;

                color.G = (byte)(entry & 0xFF);
                entry >>= 8;
                
                color.R = (byte)(entry & 0xFF);

                gradientStopCollection.Add(new System.Windows.Media.GradientStop(color, t));
            }

            return gradientBrush;
        }
    }
}
