/*
 * Draws a map scale bar on a WPF canvas over the image viewer and keeps it up to date by observing
 * the viewer. ScaleObserverPart wraps one shape or text block together with its unscaled size and
 * its offset from a shared anchor point, so setting Base moves the element and setting Mag
 * rescales it. ScaleObserver builds six parts, adds them to the canvas, and calls drawScale on
 * every scene, content or size notification and whenever the project's ScaleUnits setting changes.
 * drawScale re-anchors all parts and rewrites the label with the ground length the 100-pixel bar
 * covers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Library;
using TelveLix.GeoViewer.Base;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Which constructor runs decides whether m_shape or m_text is set; the other stays null. Every
    /// setter checks both fields, so one class serves both kinds of element.
    /// </summary>
    class ScaleObserverPart
    {
        Shape m_shape = null;
        TextBlock m_text = null;

        /// <summary>
        /// These are the unscaled size and offset in pixels. Mag always multiplies these originals,
        /// so setting it repeatedly does not compound.
        /// </summary>
        double m_width, m_height;
        double m_leftOffset, m_topOffset;
        int m_leftBase = 0, m_topBase = 0;
        double m_mag = 1.0;

        public ScaleObserverPart(Shape shape, double width, double height, double leftOffset, double topOffset)
        {
            m_shape = shape;
            m_text = null;
            m_width = width;
            m_height = height;
            m_leftOffset = leftOffset;
            m_topOffset = topOffset;
            m_topBase = 0;
            m_leftBase = 0;
            m_mag = 1.0;
        }
        public ScaleObserverPart(TextBlock text, double width, double height, double leftOffset, double topOffset)
        {
            m_shape = null;
            m_text = text;
            m_width = width;
            m_height = height;
            m_leftOffset = leftOffset;
            m_topOffset = topOffset;
            m_topBase = 0;
            m_leftBase = 0;
            m_mag = 1.0;
        }

        /// <summary>
        /// Screen position is anchor plus offset times Mag. For example, base (10, 390), offset
        /// (25, -100) and Mag 1 put the element's left at 35 and top at 290. Setting Base moves the
        /// element but never resizes it.
        /// </summary>
        public LTIGeomIntPoint Base
        {
            set {
                m_leftBase = value.x;
                m_topBase = value.y;
                if (m_shape != null)
                {
                    Canvas.SetTop(m_shape, (double)m_topBase + m_topOffset * m_mag);
                    Canvas.SetLeft(m_shape, (double)m_leftBase + m_leftOffset * m_mag);
                }
                if (m_text != null)
                {
                    Canvas.SetTop(m_text, (double)m_topBase + m_topOffset * m_mag);
                    Canvas.SetLeft(m_text, (double)m_leftBase + m_leftOffset * m_mag);
                }
            }
            get { return new LTIGeomIntPoint(m_leftBase, m_topBase);  }
        }

        /// <summary>
        /// Shapes get both a new size and a new position. Text blocks are only repositioned, so
        /// their font size stays fixed as Mag changes.
        /// </summary>
        public double Mag
        {
            set
            {
                m_mag = value;
                if (m_shape != null)
                {
                    m_shape.Width = m_width * m_mag;
                    m_shape.Height = m_height * m_mag;
                    Canvas.SetTop(m_shape, (double)m_topBase + m_topOffset * m_mag);
                    Canvas.SetLeft(m_shape, (double)m_leftBase + m_leftOffset * m_mag);
                }
                if (m_text != null)
                {
                    Canvas.SetTop(m_text, (double)m_topBase + m_topOffset * m_mag);
                    Canvas.SetLeft(m_text, (double)m_leftBase + m_leftOffset * m_mag);
                }
            }
            get { return m_mag;  }
        }

        public Shape Shape
        {
            get { return m_shape; }
        }

        public TextBlock Text
        {
            get { return m_text; }
        }
    }


    /// <summary>
    /// The base mask limits notifications to scene, content and size changes, which are the three
    /// overrides below.
    /// </summary>
    class ScaleObserver : LTIViewer.Observer
    {

        Canvas m_canvas = null;
        LTIMultiImageStageViewer m_viewer = null;
        ProjectSettings m_settings = null;

        List<ScaleObserverPart> parts = null;

        public ScaleObserver(Canvas canvas, LTIMultiImageStageViewer viewer, ProjectSettings settings)
            : base(LTIObserverMask.OMASK_SCENE | LTIObserverMask.OMASK_CONTENT | LTIObserverMask.OMASK_SIZE)
        {
            m_canvas = canvas;
            m_viewer = viewer;
            m_settings = settings;
            // Only a ScaleUnits change triggers a redraw. Other settings changes leave the label
            // as it is until the next viewer event.
            m_settings.PropertyChanged += (s, e) => { if (e.PropertyName == "ScaleUnits") this.drawScale(); };

            parts = new List<ScaleObserverPart>();

            // max scale will be 300 x 200 pixels
            Rectangle canvasRect = new Rectangle();
            // This is the white 300 by 200 backing box. Its offset of -200 puts its bottom edge on
            // the anchor row, so it extends upward from the anchor.
            canvasRect.Width = 300;
            canvasRect.Height = 200;
            canvasRect.Stroke = new SolidColorBrush(Colors.Black);
            canvasRect.Fill = new SolidColorBrush(Colors.White);
            parts.Add(new ScaleObserverPart(canvasRect, 300, 200, 0, -200));

            // add 5 rectangles only
            Rectangle rect1 = new Rectangle();
            rect1.Width = 100;
            rect1.Height = 7;
            rect1.Stroke = new SolidColorBrush(Colors.Black);
            rect1.Fill = new SolidColorBrush(Colors.Black);
            // This is the 100-pixel black bar, 100 pixels above the anchor. drawScale multiplies
            // by 100 because of this width, so changing the width means changing that factor too.
            parts.Add(new ScaleObserverPart(rect1, 100, 7, 25, -75-25));

            Rectangle rect2 = new Rectangle();
            rect2.Width = 100;
            rect2.Height = 2;
            rect2.Stroke = new SolidColorBrush(Colors.White);
            rect2.Fill = new SolidColorBrush(Colors.White);
            // This 2-pixel white stripe is offset 2 pixels higher than the bar's top.
            parts.Add(new ScaleObserverPart(rect2, 100, 2, 25, -77-25));

            Rectangle rect3 = new Rectangle();
            rect3.Width = 5;
            rect3.Height = 10;
            rect3.Stroke = new SolidColorBrush(Colors.Black);
            rect3.Fill = new SolidColorBrush(Colors.Black);
            parts.Add(new ScaleObserverPart(rect3, 10, 5, 25, -75-25));

            Rectangle rect4 = new Rectangle();
            rect4.Width = 5;
            rect4.Height = 10;
            rect4.Stroke = new SolidColorBrush(Colors.Black);
            rect4.Fill = new SolidColorBrush(Colors.Black);
            // The end ticks sit at offsets 25 and 25 + 95 = 120, so both fall inside the bar's
            // 100-pixel span.
            parts.Add(new ScaleObserverPart(rect4, 10, 5, 25 + (100 - 5), -75-25));

            TextBlock text = new TextBlock();
            text.Height = 25;
            text.Width = 300;
            text.FontSize = 24;
            text.TextAlignment = TextAlignment.Center;
            text.Text = "10.00 metre";
            // The label sits 75 pixels below the anchor. With the anchor at canvas height minus
            // 110, its top is at height minus 35 and its 25-pixel height ends 10 pixels above the
            // bottom edge. The placeholder text stays until drawScale runs with content.
            parts.Add(new ScaleObserverPart(text, 300, 25, -50, 75));

            foreach (ScaleObserverPart part in parts)
            {
                // Each part has exactly one non-null element, and the null-coalescing operator
                // picks it. Hit testing is turned off so mouse input on the scale bar reaches
                // whatever lies beneath it.
                UIElement element = (UIElement)part.Shape ?? part.Text;
                element.IsHitTestVisible = false;
                m_canvas.Children.Add(element);
            }
            // Setting this walks the parts list, so it must come after all the parts are added.
            this.IsVisible = true;

            // trigger the initial draw
            this.drawScale();
        }

        /// <summary>
        /// All three notifications simply redraw. Content, scene and size changes can each alter
        /// the resolution, the magnification or the canvas height.
        /// </summary>
        override public void onContentChanged(IntPtr content)
        {
            this.drawScale();
        }
        override public void onSceneChanged(LTIGeomDblPoint center, double mag)
        {
            this.drawScale();
        }
        override public void onSizeChanged(LTIGeomIntPoint pos, LTIGeomIntDim size)
        {
            this.drawScale();
        }

        /// <summary>
        /// When hidden, parts use Hidden rather than Collapsed. drawScale still repositions and
        /// relabels them while they are hidden.
        /// </summary>
        public bool IsVisible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                if (m_visible)
                {
                    foreach (ScaleObserverPart part in parts)
                    {
                        if (part.Shape != null)
                        {
                            part.Shape.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (part.Text != null)
                        {
                            part.Text.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                else
                {
                    foreach (ScaleObserverPart part in parts)
                    {
                        if (part.Shape != null)
                        {
                            part.Shape.Visibility = System.Windows.Visibility.Hidden;
                        }
                        if (part.Text != null)
                        {
                            part.Text.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Anchors the parts at the canvas's lower-left corner and labels the 100-pixel bar with the
        /// ground length it spans at the viewer's magnification, in the project's scale units.
        /// </summary>
        private void drawScale()
        {
            // ActualHeight is 0 before the first layout pass, which gives an anchor row of -110.
            // The size notification corrects this later. For a canvas 500 pixels high, the anchor
            // row is 390, the backing box spans rows 190 to 390 and the bar's top is at row 290.
            LTIGeomIntPoint anchor = new LTIGeomIntPoint(10, (int)m_canvas.ActualHeight - 110);
            foreach (ScaleObserverPart part in parts)
            {
                part.Base = anchor;
            }
            // With no content the label is left unchanged, because there is no resolution to
            // measure.
            if (m_viewer.HasContent)
            {
                // 100 screen pixels times the absolute x resolution, divided by Mag, gives the
                // ground distance in native units; Abs drops any sign on the resolution. For
                // example, a resolution of 0.5 and Mag 2 give 25 native units. If a native unit is
                // one metre, that is 25 metres, which becomes about 82.02 when ScaleUnits is feet
                // at 0.3048 metres each.
                double meters = 100 * Math.Abs(m_viewer.getGeoCoord().m_xRes) / m_viewer.Mag * UnitConversion.getMetersPerUnit(UnitConversion.PrintUnit.Native);
                double length = meters / UnitConversion.getMetersPerUnit(m_settings.ScaleUnits);
                // The text block is the last part added, so it is the final entry in the list. The
                // label shows two decimals followed by the ScaleUnits value's string form.
                parts[parts.Count - 1].Text.Text = length.ToString("0.00") + " " + m_settings.ScaleUnits;
            }
        }

        /// <summary>
        /// This is the backing field for IsVisible, set to true at the end of the constructor.
        /// </summary>
        bool m_visible;
    }
}
