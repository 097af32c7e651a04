/*
 * Keeps histograms and their brushes under matching ids handed out by AddHistogram. Each change
 * calls InvalidateVisual, so OnRender redraws them in ascending id order. Each histogram is scaled
 * against its own tallest bin, so later ones paint over earlier ones at full height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TelveLix.Utils;

namespace TelveLix.WpfUtils
{
    /// <summary>
    /// Draws histograms as bar charts, each in its own brush and scaled to its tallest bin, one
    /// over the other in the order they were added.
    /// </summary>
    public class HistogramControl : FrameworkElement
    {
        private readonly Dictionary<uint, Histogram> m_histograms = new Dictionary<uint, Histogram>();
        private readonly Dictionary<uint, Brush> m_brushes = new Dictionary<uint, Brush>();
        /// <summary>
        /// ClearHistograms does not reset this counter, so ids issued after a clear keep counting
        /// up.
        /// </summary>
        private uint m_nextId;

        public HistogramControl()
        {
            MinHeight = 100;
        }

        /// <returns>The id that UpdateHistogram takes.</returns>
        public uint AddHistogram(Histogram histogram, Brush brush)
        {
            m_histograms[m_nextId] = histogram;
            m_brushes[m_nextId] = brush;
            InvalidateVisual();
            // Returns the id just stored, then advances the counter for the next call.
            return m_nextId++;
        }

        public void UpdateHistogram(uint id, Histogram histogram)
        {
            // Replaces only the bins; the brush given to AddHistogram for this id stays.
            m_histograms[id] = histogram;
            InvalidateVisual();
        }

        public void ClearHistograms()
        {
            m_histograms.Clear();
            m_brushes.Clear();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            foreach (var pair in m_histograms.OrderBy(p => p.Key))
            {
                Histogram h = pair.Value;
                int max = Enumerable.Range(0, h.NumberOfBins).Select(h.GetBin).DefaultIfEmpty().Max();
                if (max <= 0)
                {
                    continue;
                }
                // For example, 200 px across 50 bins gives bars 4 px wide.
                double width = ActualWidth / h.NumberOfBins;
                for (int i = 0; i < h.NumberOfBins; ++i)
                {
                    // Negative bins draw as zero height. For example, a bin of 30 with max 60 in a
                    // 100 px control gives a 50 px bar, drawn from y 50 down to the bottom.
                    double height = ActualHeight * Math.Max(0, h.GetBin(i)) / max;
                    dc.DrawRectangle(m_brushes[pair.Key], null, new Rect(i * width, ActualHeight - height, width, height));
                }
            }
        }
    }
}
