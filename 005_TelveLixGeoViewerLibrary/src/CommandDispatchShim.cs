/*
 * Forwards viewer commands to a wrapped CommandDispatch that is supplied once at construction.
 * Most methods pass their arguments straight through and hand back whatever the inner dispatcher
 * returns. CMD_AddLayer checks the runtime type of a layer record, unpacks that record's fields
 * and calls the matching add command. CommandRecord only stores a name and an argument array given
 * to its constructor.
 */
using System;
using System.Linq;
using TelveLix.GeoViewer.Types;

namespace TelveLix.GeoViewer.Library
{
    /// <summary>
    /// This common command structure allows CommandDispatch calls to be invoked from all XAML datapanels,
    /// while still providing the 'Dispatcher' mechanism for updating the UI datamodel at the same time.
    /// It REALLY should be named 'CommandUpDispatchTheStack'
    /// </summary>
    public class CommandDispatchShim
    {
        /// <summary>
        /// Target of every forwarded call; it is set only in the constructor, so passing null there
        /// makes each later command throw a NullReferenceException.
        /// </summary>
        CommandDispatch m_cd;

        public CommandDispatchShim(CommandDispatch inner)
        {
            m_cd = inner;
        }


        #region Command Items
        /// <summary>
        /// Returns LTISampleParams.Copy of the record's no-data override rather than the override
        /// itself.
        /// </summary>
        private static LTISampleParams[] SaveSetNoDataPixel(LayerRecord rec)
        {
            return LTISampleParams.Copy(rec.NoDataPixelOverride);
        }

        /// <summary>
        /// This and the getters and setters below are plain pass-throughs with no checks of their
        /// own; validation, if any, happens in CommandDispatch.
        /// </summary>
        public bool CMD_GetLayerManagerAddToTop()
        {
            return m_cd.CMD_GetLayerManagerAddToTop();
        }
        public void CMD_SetMapGeoCoord(double ulx, double uly, double xres, double yres, double xrot, double yrot, string initWkt)
        {
            m_cd.CMD_SetMapGeoCoord(ulx, uly, xres, yres, xrot, yrot, initWkt);
        }
        public void CMD_SetGradientUserMinMax(bool hasUserBounds, double userMin, double userMax)
        {
            m_cd.CMD_SetGradientUserMinMax(hasUserBounds, userMin, userMax);
        }
        public void CMD_SetLayerManagerAddToTop(bool addToTop)
        {
            m_cd.CMD_SetLayerManagerAddToTop(addToTop);
        }
        public void CMD_SetAutoHomeOnLayerAdd(bool autoHome)
        {
            m_cd.CMD_SetAutoHomeOnLayerAdd(autoHome);
        }

        public LTIViewerAction CMD_GetUIMode()
        {
            return m_cd.CMD_GetUIMode();
        }

        public void CMD_SetUIMode(LTIViewerAction mode)
        {
            m_cd.CMD_SetUIMode(mode);
        }

        public void CMD_ZoomToMap()
        {
            m_cd.CMD_ZoomToMap();
        }

        public void CMD_NewProject()
        {
            m_cd.CMD_NewProject();
        }


        public System.Windows.Media.Color? CMD_GetViewerImageBackground()
        {
            return m_cd.CMD_GetViewerImageBackground();
        }
        #endregion Commands

        /// <summary>
        /// Adds the given layer record through the command dispatch, according to its type.
        /// </summary>
        public LayerRecord CMD_AddLayer(LayerRecord rec)
        {
            // Type tests run in the order written and the first match decides which add command is
            // sent. A record of none of the five listed kinds falls through to the final else.
            if (rec is VirtualLayerRecord)
            {
                VirtualLayerRecord vrec = (rec as VirtualLayerRecord);
                m_cd.CMD_AddVirtualLayerRecord( vrec.Name, vrec.Enabled);
            }
            else if (rec is FileLayerRecord)
            {
                FileLayerRecord frec = (rec as FileLayerRecord);
                // The vector colour is sent as the settings write a colour: four comma-separated
                // scRGB floats in A,R,G,B order in the invariant culture, e.g. "1,0.5,0,0".
                string vectorColor = KVPDictionary.ValueToTkvpString(frec.VectorColor);
                m_cd.CMD_AddFileLayerRecord(frec.FullName, frec.ReadWorldFiles, vectorColor, frec.VectorStyle, frec.Enabled, frec.Name, frec.UseImagePixelValues, frec.NoDataPixelOverride, null);
            }
            else if (rec is ExpressServerLayerRecord)
            {
                // The express server record sends its server, catalog, image name and
                // spatial-index flag in front of the fields shared by the other layer kinds.
                ExpressServerLayerRecord esrec = (rec as ExpressServerLayerRecord);
                m_cd.CMD_AddExpressServerLayerRecord( esrec.Server, esrec.Catalog, esrec.ImageName, esrec.IsSpatialIndex, esrec.Name, esrec.Enabled, esrec.UseImagePixelValues, esrec.NoDataPixelOverride, null);
            }
            else if (rec is WMSLayerRecord)
            {
                WMSLayerRecord wmsrec = (rec as WMSLayerRecord);
                // The WMS record also carries user parameters, format and bounding box; like the
                // other layer kinds, the last argument is passed as null.
                m_cd.CMD_AddWMSLayerRecord(wmsrec.Server, wmsrec.UserParams, wmsrec.LayerName, wmsrec.Name, wmsrec.Format, wmsrec.BoundingBox, wmsrec.Enabled, wmsrec.UseImagePixelValues, wmsrec.NoDataPixelOverride, null);
            }
            else if (rec is JPIPLayerRecord)
            {
                JPIPLayerRecord jprec = (rec as JPIPLayerRecord);
                m_cd.CMD_AddJPIPLayerRecord(jprec.Server, jprec.Port, jprec.LayerName, jprec.Name, jprec.Enabled, jprec.UseImagePixelValues, jprec.NoDataPixelOverride, null);
            }
            else
            {
                // Returning null tells the caller that nothing was dispatched; on success the same
                // record instance is returned unchanged.
                return null;
            }

            return rec;
        }
   
    }

    /// <summary>
    /// Holds a command name and its arguments; both fields are private and are set only by the
    /// constructor.
    /// </summary>
    public class CommandRecord
    {
        String name;
        Object[] args;

        /// <summary>
        /// Because of params, a call with only a name stores an empty array in args, not null.
        /// </summary>
        public CommandRecord(String n, params Object[] a)
        {
            name = n;
            args = a;
        }

    }
}
