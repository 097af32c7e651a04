/*
 * Keeps a tree of layer records, a z-order table built from it, and flags the UI binds to, and
 * writes that tree out as C# source. The source rebuilds the same layers through `cd.CMD_...`
 * calls. Each add, remove or delete-key removal goes through the tree and then `ResetZOrder`,
 * which rebuilds the id-to-z-order dictionary and the displayable flags. `FindLayerById`,
 * `GetZOrderOfLayer` and `ZOrderedImageLayers` all read that dictionary, so they reflect the tree
 * only as of the last reset. `Save` walks the tree depth-first and emits one braced block per
 * layer, nested by indentation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using TelveLix.TreeControl;

using TelveLix.GeoViewer.Types;
using TelveLix.GeoViewer.Base;

namespace TelveLix.GeoViewer.Library
{
   /// <summary>
   /// Layer state lives in `m_layers`. `m_zOrderedImageDictionary` is a snapshot derived from it
   /// and must be rebuilt by `ResetZOrder` after every change to the tree or the base layer.
   /// </summary>
   public class LayerTreeManager : NotifyPropertyChangedHelper
   {
      #region Member variables
      /// <summary>
      /// Extra indent used for the argument lines of generated calls that span several lines.
      /// </summary>
      private const string indent3 = "   ";
      private NodeCollection m_layers;
      private bool m_hasDisplayableLayer = false;
      private bool m_hasDisplayable3DLayer = false;
      private LayerRecord m_baseLayer = null;
      private bool _selectionIsRaster = false;
      /// <summary>
      /// Keyed by `LayerId` and holding only non-folder layers plus the base layer. It is replaced
      /// wholesale on each reset rather than edited in place.
      /// </summary>
      private Dictionary<uint, ZOrderedLayerRecord> m_zOrderedImageDictionary;
      #endregion

      public LayerTreeManager(Dispatcher dispatcher)
         : base(dispatcher)
      {
         // At this point `m_layers` is still null, so `RemoveAllLayers` returns at once and no
         // z-order reset runs.
         Initialize();
         SelectedLayerList = new List<LayerRecord>();
         m_zOrderedImageDictionary = new Dictionary<uint, ZOrderedLayerRecord>();
      }

      public bool SelectionIsRaster
      {
         get { return _selectionIsRaster; }
         // Notifies on every set, even when the value is unchanged.
         set { _selectionIsRaster = value; Notify("SelectionIsRaster"); }
      }

      public void Initialize()
      {
         RemoveAllLayers();
      }

      #region Save/Restore

      /// <summary>
      /// Emits a fresh `samples` list for the generated block, then one `SampleParams` per no-data
      /// override. `tempParams` is declared only the first time it is needed, because
      /// `defineTempParams` is passed by ref and cleared. A second declaration in the same block
      /// would not compile. With no overrides, only the empty list is written.
      /// </summary>
      private static void SaveSetNoDataPixel(LayerRecord rec, TextWriter writer, int tabCount,
                                             ref Boolean defineTempParams)
      {
         string tab = "".PadLeft(tabCount);
         writer.WriteLine("{0}samples = new List<SampleParams>();", tab);
         if (rec.NoDataPixelOverride != null &&
             rec.NoDataPixelOverride.Length > 0)
         {
            for (int nSampleIdx = 0; nSampleIdx < rec.NoDataPixelOverride.Length; nSampleIdx++)
            {
               if (defineTempParams)
               {
                  writer.WriteLine("{0}SampleParams tempParams = null;", tab);
                  defineTempParams = false;
               }
               writer.WriteLine("{0}tempParams = new SampleParams(LTIColor.{1}, LTIDataType.{2}, \"{3}\");",
                                   tab, rec.NoDataPixelOverride[nSampleIdx].Color.ToString(),
                                   rec.NoDataPixelOverride[nSampleIdx].DataType.ToString(),
                                   rec.NoDataPixelOverride[nSampleIdx].Value.ToString());
               writer.WriteLine("{0}samples.Add(tempParams);", tab);
            }
         }
      }

      /// <summary>
      /// Writes one braced block that re-adds `rec` and leaves its id in a local `lyr`. The block
      /// scope lets each layer declare `lyr` and `tempParams` again without clashing with its
      /// siblings. Booleans go through `ToString().ToLower()` because `bool.ToString()` gives
      /// "True"/"False", which are not C# literals. Paths and names go into verbatim `@"..."`
      /// strings so backslashes survive.
      /// </summary>
      private void SaveRec(LayerRecord rec, TextWriter writer, int tabCount, ref int layerIndex)
      {
         string tab = "".PadLeft(tabCount);

         FileLayerRecord imageLayer;
         VirtualLayerRecord virtualLayer;
         ExpressServerLayerRecord expressServerLayer;
         JPIPLayerRecord jpipServerLayer;
         WMSLayerRecord wmsServerLayer;
         OSMLayerRecord osmServerLayer;

         Boolean defineTempParams = true;

         OpenScope(writer, tab);

         // Either the literal `null` or a constructor call. Invariant culture keeps '.' as the
         // decimal separator, so min 0, max 255 and current 10..200 give `new
         // DynamicRangeParam(0,255,10,200)`.
         string drangeParams = "null";
         if (rec.DynamicRange.initialized)
         {
            drangeParams = "new DynamicRangeParam(";
            drangeParams += rec.DynamicRange.originalMin.ToString(CultureInfo.InvariantCulture) + ",";
            drangeParams += rec.DynamicRange.originalMax.ToString(CultureInfo.InvariantCulture) + ",";
            drangeParams += rec.DynamicRange.currentMin.ToString(CultureInfo.InvariantCulture) + ",";
            drangeParams += rec.DynamicRange.currentMax.ToString(CultureInfo.InvariantCulture) + ")";
         }

         // The type tests run in this order, and a record matching none of them raises
         // `NotImplementedException` below. Virtual layers pass only the name and the enabled
         // flag, with no samples or dynamic range.
         if ((virtualLayer = rec as VirtualLayerRecord) != null)
         {
            // added virtual layer from catalog
            writer.WriteLine("{0}uint lyr = cd.CMD_AddVirtualLayerRecord(@\"{1}\", {2});",
                             tab, virtualLayer.FullName, rec.Enabled.ToString().ToLower());
         }
         else if ((imageLayer = rec as FileLayerRecord) != null)
         {
            SaveSetNoDataPixel(rec, writer, tabCount, ref defineTempParams);

            // write the file layer
            string vectorColor = string.Format("\"{0}\"", KVPDictionary.ValueToTkvpString(imageLayer.VectorColor));
            // Placeholders: {0} is the block indent, {1} the indent for continuation lines, and
            // {2} a newline, so each argument lands on its own line.
            writer.WriteLine("{0}uint lyr = cd.CMD_AddFileLayerRecord({2}{1}@\"{3}\",{2}{1}{4},{2}{1}{5},{2}{1}VectorPenStyle.{6},{2}{1}{7},{2}{1}@\"{8}\",{2}{1}{9},{2}{1}samples,{2}{1}{10}{2}{1});",
                             tab, tab + indent3, System.Environment.NewLine,
                             imageLayer.FullName,
                             imageLayer.ReadWorldFiles.ToString().ToLower(),
                             vectorColor,
                             Enum.GetName(typeof(VectorPenStyle), imageLayer.VectorStyle),
                             rec.Enabled.ToString().ToLower(),
                             rec.Name,
                             rec.UseImagePixelValues.ToString().ToLower(),
                             drangeParams);
         }
         else if ((expressServerLayer = rec as ExpressServerLayerRecord) != null)
         {
            SaveSetNoDataPixel(rec, writer, tabCount, ref defineTempParams);

            // write the ExpressServer layer
            writer.WriteLine("{0}uint lyr = cd.CMD_AddExpressServerLayerRecord({2}{1}@\"{3}\",{2}{1}@\"{4}\",{2}{1}@\"{5}\",{2}{1}{6},{2}{1}@\"{7}\",{2}{1}{8},{2}{1}{9},{2}{1}samples,{2}{1}{10});",
                             tab, tab + indent3, System.Environment.NewLine, 
                             expressServerLayer.Server,
                             expressServerLayer.Catalog,
                             expressServerLayer.ImageName,
                             (expressServerLayer.IsSpatialIndex ? "true" : "false"),
                             rec.Name,
                             rec.Enabled.ToString().ToLower(),
                             rec.UseImagePixelValues.ToString().ToLower(),
                             drangeParams);
         }
         else if ((jpipServerLayer = rec as JPIPLayerRecord) != null)
         {
            SaveSetNoDataPixel(rec, writer, tabCount, ref defineTempParams);

            // write the JPIP layer
            writer.WriteLine("{0}uint lyr = cd.CMD_AddJPIPLayerRecord({2}{1}@\"{3}\",{2}{1}{4},{2}{1}@\"{5}\",{2}{1}@\"{6}\",{2}{1}{7},{2}{1}{8},{2}{1}samples,{2}{1}{9});",
                             tab, tab + indent3, System.Environment.NewLine, 
                             jpipServerLayer.Server,
                             jpipServerLayer.Port,
                             jpipServerLayer.LayerName,
                             rec.Name,
                             rec.Enabled.ToString().ToLower(),
                             rec.UseImagePixelValues.ToString().ToLower(),
                             drangeParams);
         }
         else if ((wmsServerLayer = rec as WMSLayerRecord) != null)
         {
            // Arguments are written in the order maxx, maxy, minx, miny, resx, resy, SRS. `resx`
            // and `resy` are null-checked and written as the literal `null` when absent.
            writer.WriteLine("{0}BoundingBox bb = new BoundingBox({1}, {2}, {3}, {4}, {5}, {6}, @\"{7}\");",
                             tab, wmsServerLayer.BoundingBox.maxx.ToString(CultureInfo.InvariantCulture),
                             wmsServerLayer.BoundingBox.maxy.ToString(CultureInfo.InvariantCulture),
                             wmsServerLayer.BoundingBox.minx.ToString(CultureInfo.InvariantCulture),
                             wmsServerLayer.BoundingBox.miny.ToString(CultureInfo.InvariantCulture),
                             wmsServerLayer.BoundingBox.resx == null ? "null" : string.Format(CultureInfo.InvariantCulture, "{0}", wmsServerLayer.BoundingBox.resx),
                             wmsServerLayer.BoundingBox.resy == null ? "null" : string.Format(CultureInfo.InvariantCulture, "{0}", wmsServerLayer.BoundingBox.resy),
                             wmsServerLayer.BoundingBox.SRS);

            SaveSetNoDataPixel(rec, writer, tabCount, ref defineTempParams);

            // write the WMS layer
            writer.WriteLine("{0}uint lyr = cd.CMD_AddWMSLayerRecord({2}{1}@\"{3}\",{2}{1}@\"{4}\",{2}{1}@\"{5}\",{2}{1}@\"{6}\",{2}{1}@\"{7}\",{2}{1}bb,{2}{1}{8},{2}{1}{9},{2}{1}samples,{2}{1}{10});",
                             tab, tab + indent3, System.Environment.NewLine,
                             wmsServerLayer.Server,
                             string.IsNullOrEmpty(wmsServerLayer.UserParams) ? "" : wmsServerLayer.UserParams,
                             wmsServerLayer.LayerName,
                             rec.Name,
                             wmsServerLayer.Format,
                             rec.Enabled.ToString().ToLower(),
                             rec.UseImagePixelValues.ToString().ToLower(),
                             drangeParams);
         }
         else if ((osmServerLayer = rec as OSMLayerRecord) != null)
         {
            SaveSetNoDataPixel(rec, writer, tabCount, ref defineTempParams);

            // Quotes inside the WKT text are escaped with a backslash, because it goes into an
            // ordinary, non-verbatim string literal in the generated call.
            TelveLix.GeoViewer.Base.WKT wkt = new WKT(osmServerLayer.WKT);

            // write the OSM layer
            writer.WriteLine("{0}uint lyr = cd.CMD_AddOSMLayerRecord({2}{1}@\"{3}\",{2}{1}@\"{4}\",{2}{1}{5},{2}{1}{6},{2}{1}\"{7}\");",
                             tab, tab + indent3, System.Environment.NewLine,
                             osmServerLayer.Server,
                             osmServerLayer.LayerName,
                             osmServerLayer.Log2TileSize,
                             osmServerLayer.MaxLevel,
                             wkt != null && !wkt.IsNone() ? wkt.ToString().Replace("\"", "\\\"") : "null");
         }
         else
         {
            throw new NotImplementedException();
         }

         // Color ramp and band selection are emitted only for non-virtual layers, and each only
         // when enabled on the record. They reuse the `lyr` id from the add call above.
         if (virtualLayer == null)
         {
            if (rec.ColorRamp.enabled)
            {
               // write the color ramp
               writer.WriteLine("{0}cd.CMD_SetColorRamp({2}{1}lyr,{2}{1}{3}{2}{1});",
                          tab, tab + indent3, System.Environment.NewLine,
                          rec.ColorRamp.gradientIdx);
            }

            if (rec.BandSelect.Enabled)
            {
               // write the band selection
               writer.WriteLine("{0}cd.CMD_SelectBands({2}{1}lyr,{2}{1}{3}{2}{1});",
                           tab, tab + indent3, System.Environment.NewLine,
                           "new UInt16[]{" + string.Join<UInt16>(",", rec.BandSelect.BandMap) + "}");
            }

         }
         CloseScope(writer, tab);
         writer.Write(System.Environment.NewLine);
         // Counts every written record, so after a call `layerIndex - 1` is the index of the
         // record just saved.
         layerIndex++;

      }

      private static void CloseScope(TextWriter writer, string tab)
      {
         writer.WriteLine("{0}{1}", tab, "}");
      }

      private static void OpenScope(TextWriter writer, string tab)
      {
         writer.WriteLine("{0}{1}", tab, "{");
      }

      /// <summary>
      /// Pre-order walk: each layer is written before its children. The children are indented three
      /// more spaces and receive the index of the record just written as their parent index.
      /// `layerIndex` is shared by ref across the whole recursion.
      /// </summary>
      private void SaveRecs(NodeCollection recs, TextWriter writer, int tabCount, ref int layerIndex, int parentIndex)
      {
         foreach (LayerRecord layer in recs)
         {
            SaveRec(layer, writer, tabCount, ref layerIndex);
            var children = layer.Children;
            if (children.Count > 0)
            {
               var thisParent = layerIndex - 1;
               SaveRecs(children, writer, tabCount + 3, ref layerIndex, thisParent);
            }
         }
      }

      /// <summary>
      /// The emitted script first saves the viewer's add-to-top setting and UI mode. It then
      /// switches to adding at the bottom, so layers keep the order in which they are written, and
      /// pauses the viewer. After adding every layer, it zooms to the map and restores both
      /// settings. The literal nine-space indent matches `tabCount`.
      /// </summary>
      public void Save(TextWriter writer)
      {
         writer.WriteLine("         // Add layers to the bottom of the tree");
         writer.WriteLine("         bool oldAddToTop = cd.CMD_GetLayerManagerAddToTop();");
         writer.WriteLine("         cd.CMD_SetLayerManagerAddToTop(false);");
         writer.WriteLine("");
         writer.WriteLine("         // Pause viewer updates while loading the project");
         writer.WriteLine("         LTIViewerAction oldMode = cd.CMD_GetUIMode();");
         writer.WriteLine("         cd.CMD_SetUIMode(LTIViewerAction.LTI_VIEWERACTION_PAUSED);");
         writer.WriteLine("");
         writer.WriteLine("         // layers");
         // Declared once at the outer level; each layer block reassigns it in
         // `SaveSetNoDataPixel`.
         writer.WriteLine("         List<SampleParams> samples = new List<SampleParams>();");
         int tabCount = "         ".Length;
         int layerIndex = 0;
         int parentIndex = -1;
         SaveRecs(m_layers, writer, tabCount, ref layerIndex, parentIndex);

         writer.WriteLine("");
         writer.WriteLine("         cd.CMD_ZoomToMap();");
         writer.WriteLine("");
         writer.WriteLine("         // restore original viewer mode");
         writer.WriteLine("         cd.CMD_SetUIMode(oldMode);");
         writer.WriteLine("");
         writer.WriteLine("         // restore original AddToTop");
         writer.WriteLine("         cd.CMD_SetLayerManagerAddToTop(oldAddToTop);");
         writer.WriteLine("");
      }

      public void WriteBasemap(TextWriter writer)
      {
         // A basemap line is written only when the base layer's name is exactly "Open Street Map".
         // Any other base layer produces no output.
         if (BaseLayer != null &&
             BaseLayer.Name == "Open Street Map")
         {
            writer.WriteLine("         cd.CMD_AddOSMBasemap();");
         }
      }

      #endregion

      #region General Public Methods

      /// <summary>
      /// Counts every node in the tree, folders included. For a folder holding two images, the
      /// result is 3.
      /// </summary>
      private UInt32 CountLayers(NodeCollection recs)
      {
         UInt32 count = (UInt32)recs.Count;
         foreach (LayerRecord rec in recs)
         {
            count += CountLayers(rec.Children);
         }
         return count;
      }

      /// <summary>
      /// Like `CountLayers` but skips folders, while still descending into their children.
      /// </summary>
      private UInt32 CountImageLayers(NodeCollection recs)
      {
         UInt32 count = 0;
         foreach (LayerRecord rec in recs)
         {
            if (!rec.IsFolder) count++;
            count += CountImageLayers(rec.Children);
         }
         return count;
      }

      public UInt32 NumLayers
      {
         get
         {
            return CountLayers(m_layers);
         }
      }
      /// <summary>
      /// Counts entries in the z-order dictionary, so the total includes the base layer when one is
      /// set and is only current as of the last `ResetZOrder`.
      /// </summary>
      public UInt32 NumImageLayers
      {
         get
         {
            return (uint)m_zOrderedImageDictionary.Keys.Count;
         }
      }
      public List<LayerRecord> SelectedLayerList { get; set; }
      public LayerRecord ActiveLayer { get; set; }
      public NodeCollection Layers
      {
         get { return m_layers; }
         // Moves the delete-key handler from the old collection to the new one, so only the
         // current tree triggers removals here. Assigning the same instance again does nothing.
         set
         {
            if (m_layers != value)
            {
               if (m_layers != null)
               {
                  m_layers.DeleteKeyPressed -= HandleDeleteKeyPressed;
               }
               m_layers = value;
               if (m_layers != null)
               {
                  m_layers.DeleteKeyPressed += HandleDeleteKeyPressed;
               }
            }
         }
      }

      private void AddImageLayers(NodeCollection recs, ref List<LayerRecord> layers)
      {
         foreach (LayerRecord rec in recs)
         {
            if(!rec.IsFolder) layers.Add(rec);
            AddImageLayers(rec.Children, ref layers);
         }
      }

      /// <summary>
      /// After removing the selected nodes, the z-order table and the 3D flag are rebuilt, because
      /// neither updates itself when the tree changes.
      /// </summary>
      private void HandleDeleteKeyPressed(object sender, DeleteKeyEventArgs e)
      {
            e.Nodes.RemoveSelectedNodes();
            ResetZOrder();
            HasDisplayable3DLayer = HasLidarLayer(m_layers);
      }

      public bool HasDisplayableLayer { get { return m_hasDisplayableLayer; } private set { SetComparable(ref m_hasDisplayableLayer, value, "HasDisplayableLayer"); } }

      public bool HasDisplayable3DLayer { get { return m_hasDisplayable3DLayer; } private set { SetComparable(ref m_hasDisplayable3DLayer, value, "HasDisplayable3DLayer"); } }

      /// <summary>
      /// Setting the base layer triggers a z-order reset, since the base layer always takes z-order
      /// 0 in that table.
      /// </summary>
      public LayerRecord BaseLayer
      {
         get { return m_baseLayer; }
         set
         {
            m_baseLayer = value;
            Notify("BaseLayer");
            ResetZOrder();
         }
      }

      public void GetLidarLayers(ref List<LayerRecord> layers, bool onlyDisplayed)
      {
         GetDisplayedLidarLayers(Layers, ref layers, onlyDisplayed);
      }

      /// <summary>
      /// Collects non-folder lidar layers at any depth. When `onlyDisplayed` is true, only checked
      /// layers are added. Folders are not added themselves, but their children are searched.
      /// </summary>
      private void GetDisplayedLidarLayers(NodeCollection recs, ref List<LayerRecord> layers, bool onlyDisplayed)
      {
        foreach (LayerRecord rec in recs)
        {
            if (!rec.IsFolder && rec.IsLidar)
            {
                if ((onlyDisplayed && rec.IsChecked) || (!onlyDisplayed))
                {
                    layers.Add(rec);
                }
            }
            GetDisplayedLidarLayers(rec.Children, ref layers, onlyDisplayed);
        }
      }

      /// <summary>
      /// Lowest z-order comes first. With image layers A, B (tree order) and a base layer, this
      /// yields base, B, A.
      /// </summary>
      public IEnumerable<LayerRecord> ZOrderedImageLayers
      {
         get {
           return m_zOrderedImageDictionary.Values
                   .OrderBy((t) => t.zOrder)
                   .Select((t) => t.LayerRecord);
         }
      }

      /// <summary>
      /// Gathers non-folder layers in pre-order, appends the base layer, and assigns z-orders
      /// counting down from count-1. For A, B and a base layer, A=2, B=1 and base=0, so earlier
      /// tree entries sit higher. `Dictionary.Add` throws if two records share a `LayerId`.
      /// `HasDisplayableLayer` ignores the base layer: it is true only when at least one tree image
      /// exists.
      /// </summary>
      public void ResetZOrder()
      {
         List<LayerRecord> imageLayers = new List<LayerRecord>();
         AddImageLayers(m_layers, ref imageLayers);
         if (BaseLayer != null) imageLayers.Add(BaseLayer);

         m_zOrderedImageDictionary = new Dictionary<uint, ZOrderedLayerRecord>(imageLayers.Count);
         int idx = imageLayers.Count - 1;
         foreach (var img in imageLayers)
         {
            m_zOrderedImageDictionary.Add(img.LayerId, new ZOrderedLayerRecord(idx--, img));
         }
         
         if (BaseLayer != null)
            HasDisplayableLayer = imageLayers.Count-1 > 0;
         else
            HasDisplayableLayer = imageLayers.Count > 0;
      }

      /// <summary>
      /// Returns -1 for ids that are not in the table, such as folders or layers added since the
      /// last reset.
      /// </summary>
      public int GetZOrderOfLayer(uint layerId)
      {
         ZOrderedLayerRecord ldr;
         if (!m_zOrderedImageDictionary.TryGetValue(layerId, out ldr))
         {
            return -1;
         }
         else
         {
            return ldr.zOrder;
         }
      }

      public bool IsMultispectral
      {
         get { return HasMultispectralLayer(Layers); }
      }

      /// <summary>
      /// True as soon as any record at any depth has an image with more than three bands. Records
      /// whose `Image` is null are skipped.
      /// </summary>
      private bool HasMultispectralLayer(NodeCollection recs)
      {
         foreach (LayerRecord rec in recs)
         {
            if (rec.Image != null && rec.Image.NumBands > 3)
            {
               return true;
            }
            if (HasMultispectralLayer(rec.Children))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Unlike the multispectral search, this descends only into the children of records marked as
      /// folders.
      /// </summary>
      private static bool HasLidarLayer(NodeCollection recs)
      {
            foreach (LayerRecord rec in recs)
            {
                if (rec.IsLidar)
                {
                    return true;
                }
                if (rec.IsFolder && HasLidarLayer(rec.Children))
                {
                    return true;
                }
            }
            return false;
      }

      /// <summary>
      /// A `CoercionException` removes the new record and rethrows it to the caller. Any other
      /// exception removes it and returns false. When `AddNode` returns false without throwing, the
      /// z-order is not reset but the method still returns true.
      /// </summary>
      public bool InsertLayer(LayerRecord newRec)
      {
          try
          {
              if (m_layers.AddNode(newRec))
              {
                  ResetZOrder();
              }
          }
          catch (CoercionException)
          {
              // need to remove layer in this case, otherwise inconsistency between
              // the CD and the layer manager

              RemoveLayer(newRec);
              throw;
          }
          catch
          {
              RemoveLayer(newRec);
              return false;
          }

          HasDisplayable3DLayer = HasLidarLayer(m_layers);

          return true;
      }

      /// <summary>
      /// Only non-folder layers and the base layer can be found, because folders never enter the
      /// dictionary. A miss forces one rebuild from the current tree and a second lookup, and
      /// returns null if that also fails.
      /// </summary>
      public LayerRecord FindLayerById(uint id)
      {
         ZOrderedLayerRecord ldr;
         if (m_zOrderedImageDictionary.TryGetValue(id, out ldr))
         {
            return ldr.LayerRecord;
         }

         //- sometimes the Z-order is not updated. Only the first time a layer is opened.
         //- the cause is not known
         //- force a reset in this case
         ResetZOrder();

         if (m_zOrderedImageDictionary.TryGetValue(id, out ldr))
         {
            return ldr.LayerRecord;
         }
         else
         {
            return null;
         }
      }

      /// <summary>
      /// Any exception from removing the node or resetting the z-order yields false. In that case
      /// the 3D flag is left as it was.
      /// </summary>
      public bool RemoveLayer(LayerRecord rec)
      {
         try
         {
            m_layers.RemoveNode(rec);
            ResetZOrder();
         }
         catch
         {
            return false;
         }

         HasDisplayable3DLayer = HasLidarLayer(m_layers);

         return true;
      }

      /// <summary>
      /// Does nothing before a collection has been assigned to `Layers`. Otherwise it empties the
      /// tree, so the reset leaves only the base layer, if any, in the z-order table.
      /// </summary>
      public void RemoveAllLayers()
      {
         if (m_layers == null) return;
         m_layers.RemoveAllNodes();
         ResetZOrder();
         HasDisplayable3DLayer = false;
      }
      #endregion  // general public methods
   }


   /// <summary>
   /// Pairs a layer with the z-order assigned to it by `ResetZOrder`. A higher value means the
   /// layer sits higher in the draw order.
   /// </summary>
   public class ZOrderedLayerRecord
   {
      public int zOrder { get; set; }
      public LayerRecord LayerRecord { get; set; }
      public ZOrderedLayerRecord(int z, LayerRecord rec)
      {
         this.zOrder = z;
         this.LayerRecord = rec;
      }
   }
}
