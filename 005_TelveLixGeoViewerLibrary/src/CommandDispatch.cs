/*
 * Routes UI and script commands to a data model and a viewer: each CMD_ method updates the model's
 * layers, map record or project settings, drives the 2D viewer (and the 3D viewer when present),
 * and most write an entry to the model's command stack. Many commands wrap their body in a
 * CommandDelegate and run it through SetPermissionsAndTry, which asserts a permission set around
 * the body and logs failures. Adding a layer goes through CMD_AddLayerConditional, and a CRS
 * change rebuilds the whole project by re-adding snapshots of every layer. Export and print share
 * one pattern: hide a checked basemap, switch image layers to best-quality reading, run the
 * exporter, then undo both in finally. The interrupt status and progress callback fields link a
 * running export to the caller that cancels it or shows its progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TelveLix.GeoViewer.Base;
using TelveLix.LidarViewerLib;
using TelveLix.GeoViewer.Types;
using TelveLix.TreeControl;

using SD = System.Diagnostics;
using System.Threading;

namespace TelveLix.GeoViewer.Library
{
	/// <summary>
	/// Instantiate this class to performs route command logic
	/// between DataModel and ViewerNexus.
	/// </summary>
	public class CommandDispatch : MarshalByRefObject
	{
		/// <summary>
		/// Model that holds the layer tree, map record, project settings and command stack; almost
		/// every command reads or changes it.
		/// </summary>
		IDataModel								m_dataModel;
		/// <summary>
		/// Viewer front end for the 2D, 3D and overview viewers; commands reach tiles, scenes and
		/// rendering through it.
		/// </summary>
		IViewer									m_viewerNexus;

		/// <summary>
		/// Cancel flag that exporters poll through getInterruptStatus: Success means keep going,
		/// and CMD_CancelExport sets Cancelled. PrintScene and ExportScene reset it to Success
		/// before they start.
		/// </summary>
		uint									m_interruptExport;
		/// <summary>
		/// Optional progress sink, set by setProgressReport; it receives a whole percent and a null
		/// object. While it is null, progress is dropped.
		/// </summary>
		Action<int, object>						m_workerProgressCallback;

		/// <summary>
		/// Creates command dispatch object.
		/// </summary>
		public CommandDispatch(IDataModel model, IViewer viewer)
		{
			// Both arguments are stored without checks, and nearly every command dereferences
			// them.
			m_dataModel = model;
			m_viewerNexus = viewer;

			m_interruptExport = LT_STATUS.Success;
			m_workerProgressCallback = null;
		}

		/// <summary>
		/// Exposes data model object.
		/// </summary>
		public IDataModel Model
		{
			get { return m_dataModel; }
		}

		/// <summary>
		/// Body of a command run under SetPermissionsAndTry; its return value is handed back
		/// unchanged, and the caller casts it.
		/// </summary>
		public delegate object CommandDelegate();

		/// <summary>
		/// Asserts ps so the body can pass code-access demands (native calls, file reads), runs d,
		/// and returns its result. Exceptions are rethrown after logging, so callers still see
		/// them.
		/// </summary>
		private object SetPermissionsAndTry(PermissionSet ps, CommandDelegate d)
		{
			try
			{
				// A null set runs the body with no assertion.
				if (ps != null)
					ps.Assert();
				return d();
			}
			catch(Exception x)
			{
				// Coercion failures are expected outcomes of a layer add, so they are rethrown
				// without being logged as errors.
				if (!(x is CoercionException))
					SD.Trace.TraceError("CommandDelegate {0} threw an exception in SetPermissionsAndTry: {1}", d.Method.Name, x.Message);
				throw x;
			}
			finally
			{
				// RevertAll in finally removes the assertion whether the body returned or threw,
				// so the elevated rights do not outlive the command.
				CodeAccessPermission.RevertAll();
			}
		}

		/// <summary>
		/// Takes effect the next time the exporter calls getInterruptStatus. The tiled export also
		/// checks the flag before each grid cell and skips the cells that remain.
		/// </summary>
		public void CMD_CancelExport()
		{
			m_interruptExport = LT_STATUS.Cancelled;
			Model.CommandStack.Record("CancelExport");
		}

		public void resetInterruptExport()
		{
			m_interruptExport = LT_STATUS.Success;
		}

		public void setProgressReport(Action<int, Object> callback)
		{
			m_workerProgressCallback = callback;
		}

		/// <summary>
		/// Passed as the interrupt callback to ExportToFile and ExportToPrinter, which poll it
		/// while they run.
		/// </summary>
		internal uint getInterruptStatus()
		{
			return m_interruptExport;
		}

		/// <summary>
		/// Converts a 0..1 fraction to a truncated percent; for example, 0.456 is reported as 45.
		/// </summary>
		internal uint setProgress(float progress)
		{
			if (m_workerProgressCallback != null)
				m_workerProgressCallback((int)(progress * 100), null);
			return LT_STATUS.Success;
		}

		/// <summary>
		/// Maps one tile's progress onto the whole grid. For example, tile 2 of 8 at 0.5 gives 2/8
		/// + 0.5/8 = 0.3125, reported as 31. ExportScene curries the tile index and total into this
		/// method.
		/// </summary>
		internal uint setProgressTiled(float progress, int currentTile, int totalTiles)
		{
			if (m_workerProgressCallback != null)
			{
				// Finished tiles count fully, and the current tile adds its share of one tile.
				float p = (float)currentTile / (float)totalTiles;
				p += progress / totalTiles;
				m_workerProgressCallback((int)(p * 100), null);
			}
			return LT_STATUS.Success;
		}

		/// <summary>
		/// Error callback given to JPIP layers. BeginInvoke queues the handling on the 2D control's
		/// dispatcher and returns at once, so removal and any dialog happen later on the UI thread.
		/// The layer is looked up by id only when the queued action runs.
		/// </summary>
		public void layerConnectionFailure(uint layerId, uint status)
		{
			m_viewerNexus.Viewer2D.Control.Dispatcher.BeginInvoke(new Action(() => 
			{
				CMD_LayerConnectionFailure(m_dataModel.LayerManager.FindLayerById(layerId), status);
			}));
		}


		/// <summary>
		/// The layer id is not used: the action works on whatever BaseLayer is current when it runs
		/// on the UI thread.
		/// </summary>
		public void basemapConnectionFailure(uint layerId, uint status)
		{
			m_viewerNexus.Viewer2D.Control.Dispatcher.BeginInvoke(new Action(() =>
			{
				CMD_LayerConnectionFailure(m_dataModel.LayerManager.BaseLayer, status);
			}));
		}

		/// <summary>
		/// Builds a basemap record with a fixed server and projection text, and routes its
		/// connection errors to basemapConnectionFailure. The coercion flags let the add reproject,
		/// reinterpret the CRS to or from none, accept a missing CRS and initialize the map.
		/// Returns true when the add produced a record.
		/// </summary>
		public bool CMD_AddOSMBasemap()
		{
			OSMLayerRecord osmRecord = new OSMLayerRecord("http://tile.openstreetmap.org",
				"Open Street Map", 8, 19, "PROJCS[\"WGS 84 / Pseudo-Mercator\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563,AUTHORITY[\"EPSG\",\"7030\"]],AUTHORITY[\"EPSG\",\"6326\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.0174532925199433,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4326\"]],PROJECTION[\"Mercator_Auxiliary_Sphere\"],PARAMETER[\"central_meridian\",0],PARAMETER[\"standard_parallel_1\",0],PARAMETER[\"false_easting\",0],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]],AXIS[\"X\",EAST],AXIS[\"Y\",NORTH],AUTHORITY[\"EPSG\",\"3857\"]]");
			osmRecord.IsBaseLayer = true;
			osmRecord.Copyright = "© OpenStreetMap contributors";
            osmRecord.ErrorCallback = new ErrorDelegate(basemapConnectionFailure);
            return CMD_AddLayerConditional(osmRecord, CoercionFlags.AutoReproject | CoercionFlags.AutoReinterpretToNone | CoercionFlags.AutoReinterpretFromNone | CoercionFlags.AutoAllowCRSToBeNone | CoercionFlags.AutoInitializeMap) != null;
		}

		/// <summary>
		/// The tile leaves the viewer before BaseLayer is cleared, then the view is redrawn.
		/// Returns the removed record, or null when there was no basemap. It neither records a
		/// command nor marks the project modified.
		/// </summary>
		public LayerRecord CMD_RemoveBasemap()
		{
			LayerRecord rec = null;
			if (m_dataModel.LayerManager.BaseLayer != null)
			{
				rec = m_dataModel.LayerManager.BaseLayer;
				m_viewerNexus.Viewer2D.RemoveTile(m_dataModel.LayerManager.BaseLayer);
				m_dataModel.LayerManager.BaseLayer = null;
				m_viewerNexus.Viewer2D.Redraw();
			}
			return rec;
		}

		/// <summary>
		/// Failed layers that wait for the reconnect decision. Failures that arrive while the
		/// dialog is open are added here and handled by that one decision; the list is cleared once
		/// the decision is applied.
		/// </summary>
		List<LayerRecord> layersToReconnect = new List<LayerRecord>();

		/// <summary>
		/// Removes a layer whose connection failed, then re-adds it, drops it or asks, depending on
		/// ProjectSettings.ReconnectLayers: true reconnects, false discards, and null shows the
		/// dialog. Base layers go through CMD_RemoveBasemap, other layers through CMD_RemoveLayers.
		/// </summary>
		public void CMD_LayerConnectionFailure(LayerRecord rec, uint status)
		{
			if (rec == null)
				return;

			string message = $"The following layer failed and was removed from the map:\n {rec.Name} \nWould you like to add it back?";
			SD.Trace.TraceError(message);

		    // Removing a basemap cannot fail here, so only a failed removal of an ordinary layer
		    // skips the reconnect step.
		    bool isSuccess = true;
			if (rec.IsBaseLayer)
			{
				CMD_RemoveBasemap();
			}
			else
			{
                isSuccess = CMD_RemoveLayers(new List<LayerRecord> { rec });
            }

            if (isSuccess)
			{
                // Only non-base tiles are purged, because CMD_RemoveBasemap has already taken the
                // basemap tile out of the viewer.
                LTILayerTreeImageStageManager imageStage = m_viewerNexus.Viewer2D.ImageStageManager as LTILayerTreeImageStageManager;
				if (imageStage != null 
                 &&
                    !rec.IsBaseLayer)
                    imageStage.purgeTile(rec.LayerId);

                // With no window to own a dialog, the layer stays removed and is not queued for
                // reconnecting.
                Window mainWindow = Window.GetWindow(m_viewerNexus.Viewer2D.Control);
				if (mainWindow != null)
				{
					bool? result = Model.ProjectSettings.ReconnectLayers;
					layersToReconnect.Add(rec);
					if (result == null)
					{
						// ShowDialog runs a nested message loop, so queued failure actions can run
						// while the dialog is open. Those calls see this flag, queue their layer
						// and return, and the open dialog's answer applies to all queued layers.
						if (!reconnectDialogUp)
						{
							reconnectDialogUp = true;
							// prompt to add layer back
							MessageBoxShowAgain box = new MessageBoxShowAgain();
							box.Owner = mainWindow;
							box.Message = message;
							box.OkText = "Reconnect";
							box.CancelText = "Discard";
							result = box.ShowDialog();
							reconnectDialogUp = false;
							// When the user turns off showing the prompt again, the answer is
							// stored in the settings and later failures skip the dialog.
							if (!box.ShowAgain)
								Model.ProjectSettings.ReconnectLayers = result;
						}
						else
							return;
					}
					// Only an explicit Reconnect (true) re-adds layers; Discard, or closing the
					// dialog (false or null), clears the queue.
					if (result != null && result == true)
					{
						var errors = new List<Tuple<LayerRecord, string>>();
						// Each queued layer is re-added and enabled on its own, so one failure
						// does not stop the rest. Only thrown exceptions are collected for the
						// report.
						foreach (LayerRecord l in layersToReconnect)
						{
							try
							{
								CMD_AddLayer(l);
                                l.Enabled = true;
							}
							catch (Exception x)
							{
								errors.Add(new Tuple<LayerRecord, string>(l, x.Message));
							}
						}
						layersToReconnect.Clear();
						if (errors.Count > 0)
						{
							// Each failure becomes a block such as "- layer:\n    Roads.\n
							// Details:\n    <message>\n", shown in a single box with only an OK
							// button.
							string errMessage = "";
							foreach (var tuple in errors)
								errMessage += String.Format("- layer:\n    {0}.\n  Details:\n    {1}\n", tuple.Item1.Name, tuple.Item2);
							MessageBoxShowAgain mbox = new MessageBoxShowAgain() { Title = "Failed To Reconnect", Owner = mainWindow, Message = errMessage, HideCancelButton = true, HideShowAgain = true };
							mbox.ShowDialog();
						}
					}
					else
						layersToReconnect.Clear();
				}
			}
		}

		/// <summary>
		/// Set while the reconnect dialog is open; see the check in CMD_LayerConnectionFailure.
		/// </summary>
		bool reconnectDialogUp = false;

		public bool CMD_GetLayerManagerAddToTop()
		{
			return Model.LayerManager.Layers.AddToTop;
		}

		public void CMD_SetLayerManagerAddToTop(bool addToTop)
		{
			Model.LayerManager.Layers.AddToTop = addToTop;
		}

		/// <summary>
		/// CMD_AddLayerConditional reads this flag after each successful add and zooms to the map
		/// when it is set.
		/// </summary>
		public void CMD_SetAutoHomeOnLayerAdd(bool autoHome)
		{
			Model.DoAutoHome = autoHome;
		}

		/// <summary>
		/// Adds with the force-load flag only, so no automatic reprojection is allowed. Returns the
		/// layer, or null when the tile or the insert failed.
		/// </summary>
		public LayerRecord CMD_AddLayer(LayerRecord layer)
		{
			return CMD_AddLayerConditional(layer, CoercionFlags.AutoForceLoad);
		}

		/// <summary>
		/// Grants the add the rights it needs: native code, principal control, read access to the
		/// GDAL and PROJ locations, all images, and for file layers, discovery and read on the
		/// file's directory. The body inserts groups directly. For data layers it builds a tile
		/// through the image stage manager, then either installs a basemap or inserts the layer.
		/// Returns the layer, or null after a logged failure; exceptions pass through
		/// SetPermissionsAndTry.
		/// </summary>
		public LayerRecord CMD_AddLayerConditional(LayerRecord layer, CoercionFlags autoFlags)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.ControlPrincipal));
			ps.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read, HostEnvironment.GDALFolder));
			ps.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read, HostEnvironment.GDALEnvironment));
			ps.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read, HostEnvironment.PROJSOEnvironment));
			ps.AddPermission(new MediaPermission(MediaPermissionImage.AllImage));
			if (layer is FileLayerRecord)
			{
				var directory = Path.GetDirectoryName((layer as FileLayerRecord).FullName);
				ps.AddPermission(new FileIOPermission(FileIOPermissionAccess.PathDiscovery, directory));
				ps.AddPermission(new FileIOPermission(FileIOPermissionAccess.Read, AccessControlActions.View, directory));
			}
			CommandDelegate f = delegate()
								{
									// Groups have no tile; they are only inserted into the tree
									// and mark the project modified.
									if (layer is VirtualLayerRecord)
									{
										if (!m_dataModel.LayerManager.InsertLayer(layer))
										{
											SD.Trace.TraceError("Failed to insert the layer group '{0}'", layer.Name);
											return null;
										}
										CMD_SetProjectModified(true);
										return layer;
									}
									// Gives the first non-base layer of an empty tree a parent
									// group. The nested CMD_AddLayer call takes the group branch,
									// so it does not recurse further.
									if (Model.LayerManager.Layers.Count == 0 && !layer.IsBaseLayer)
									{
										LayerRecord l = CMD_AddLayer( new VirtualLayerRecord(m_dataModel.NewGroupName) );
										if (l == null)
										{
											SD.Trace.TraceError("Could not create the initial layer group");
											return null;
										}
									}
									Pipeline p = null;
									// The direct cast requires the viewer's image stage manager to
									// be the layer-tree type; any other type throws here.
									var ism = (LTILayerTreeImageStageManager)m_viewerNexus.Viewer2D.ImageStageManager;
									uint status = ism.GetOrMakeTile(layer, autoFlags, out p);
									if (status == LT_STATUS.Success && p != null)
									{
										if (layer.IsBaseLayer)
										{
											// A basemap in a different CRS first reprojects the
											// whole map, which rebuilds the project, and only then
											// becomes BaseLayer and gets its tile in the viewer.
											if (layer.Image.WKT != m_dataModel.MapRecord.WKT)
											{
												CMD_ChangeMapCRS(layer.Image.WKT);
											}
											m_dataModel.LayerManager.BaseLayer = layer;
											m_viewerNexus.Viewer2D.AddTile(layer);
										}
										else
										{
											// The pipeline from GetOrMakeTile is handed back
											// through closeTile before the layer is inserted; a
											// non-success status aborts the add and leaves the
											// layer out of the tree.
											status = m_viewerNexus.Viewer2D.ImageStageManager.closeTile(layer.LayerId, p);
											if (status != LT_STATUS.Success)
											{
												SD.Trace.TraceError("Error closing tile '{0}': {1}", layer.Name, status);
												return null;
											}
											if (!m_dataModel.LayerManager.InsertLayer(layer))
											{
												SD.Trace.TraceError("Error inserting layer '{0}'", layer.Name);
												return null;
											}
										}
									}
									else
									{
										if (status != LT_STATUS.Success)
											SD.Trace.TraceError("Error creating tile '{0}': {1}", layer.Name, status);
										else
											SD.Trace.TraceError("Unknown error creating tile '{0}'", layer.Name);
										return null;
									}

									// A saved dynamic range (for example, one passed by a script)
									// is applied only when the record marks it as initialized.
									if (layer.DynamicRange.initialized)
										m_viewerNexus.SetDynamicRange(layer);
									
									CMD_SetProjectModified(true);
									// With auto-home on, every successful add zooms to the map,
									// including each add during a project load.
									if (m_dataModel.DoAutoHome)
										CMD_ZoomToMap();

									m_dataModel.CommandStack.Record("AddLayer", new object[] { layer });

									return layer;
								};
			return (LayerRecord)SetPermissionsAndTry(ps, f);
		}

		public bool CMD_GetProjectModified()
		{
			return Model.ProjectSettings.ProjectModified;
		}

		public void CMD_SetProjectModified(bool isModified)
		{
			Model.ProjectSettings.ProjectModified = isModified;
		}

		/// <summary>
		/// Takes the head of the selection each time, so the loop ends only as removals shrink
		/// SelectedLayerList. The first failed removal returns false, keeps the earlier removals
		/// and skips the modified flag. Removing the last layer starts a new project, which also
		/// resets the map.
		/// </summary>
		public bool CMD_RemoveSelectedLayer(LayerRecord targetRec)
		{
			
			while (m_dataModel.LayerManager.SelectedLayerList.Count > 0)
			{
				var layer = m_dataModel.LayerManager.SelectedLayerList[0];
				var success = m_dataModel.LayerManager.RemoveLayer(layer);
				if (!success)
					return false;
				m_dataModel.CommandStack.Record("RemoveLayer", layer);
			}
			if (m_dataModel.LayerManager.Layers.Count == 0)
				CMD_NewProject();

			CMD_SetProjectModified(true);
			return true;
		}

        /// <summary>
        /// Stops at the first layer that cannot be removed and returns false, keeping the earlier
        /// removals. Unlike CMD_RemoveSelectedLayer, it records nothing on the command stack.
        /// </summary>
        public bool CMD_RemoveLayers(List<LayerRecord> layers)
        {
            foreach (var layer in layers)
            {
                var success = m_dataModel.LayerManager.RemoveLayer(layer);
                if (!success)
                    return false;
            }
            CMD_SetProjectModified(true);
            return true;
        }

		/// <summary>
		/// Toggles each selected layer by itself, so a mixed selection swaps states rather than
		/// hiding everything.
		/// </summary>
		public void CMD_HideSelectedLayers(LayerRecord targetRec)
		{
			foreach (var layer in m_dataModel.LayerManager.SelectedLayerList)
			{
				layer.Enabled = !layer.Enabled;
				m_dataModel.CommandStack.Record("HideLayer", layer);
			}
			CMD_SetProjectModified(true);
		}
		
		/// <summary>
		/// A null record is ignored; any name, including an empty one, is stored as given.
		/// </summary>
		public void CMD_RenameLayer(LayerRecord rec, string newName)
		{
			if (rec == null) return;
			rec.Name = newName;
			m_dataModel.CommandStack.Record("RenameLayer", rec, newName);
			CMD_SetProjectModified(true);
		}

		public void CMD_RemoveAllLayers()
		{
			m_dataModel.LayerManager.RemoveAllLayers();
			m_dataModel.CommandStack.Record("RemoveAllLayers");
			CMD_SetProjectModified(true);
		}

		/// <summary>
		/// Switching to 3D seeds the 3D scene with the 2D view's geographic box. ActiveViewer
		/// changes even when there is no 3D viewer.
		/// </summary>
		public void CMD_SetActiveViewer(LTIViewerType vtype)
		{
			if (vtype == LTIViewerType.LTI_VIEWER_TYPE_3D && m_viewerNexus.Viewer3D != null)
			{
				LTIGeomDblBBox bbox = m_viewerNexus.Viewer2D.GeoView;
				TelveLix.LidarViewerLib.BoundingBox3 bbox3 = new BoundingBox3(bbox.xMin, bbox.yMin, bbox.xMax, bbox.yMax);
				m_viewerNexus.Viewer3D.Action_SetScene(bbox3);
			}
			m_dataModel.ActiveViewer = vtype;
			m_dataModel.CommandStack.Record("SetActiveViewer", vtype);
		}

		/// <summary>
		/// Casts the integer straight to the enum, so values outside the defined actions are passed
		/// on unchanged.
		/// </summary>
		public void CMD_MySetUIMode(int mode)
		{
            CMD_SetUIMode((LTIViewerAction)mode);
		}

        public void CMD_SetUIMode(LTIViewerAction mode)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

			CommandDelegate f = delegate()
								{
									m_dataModel.CurrentUIMode = mode;
									m_dataModel.CommandStack.Record("SetUIMode", mode);
									return null;
								};
			SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// This getter also writes a command stack entry.
		/// </summary>
		public LTIViewerAction CMD_GetUIMode()
		{
			m_dataModel.CommandStack.Record("GetUIMode");
			return m_dataModel.CurrentUIMode;
		}

		/// <summary>
		/// Without a basemap the viewer goes to its home view. With one, every top-level node is
		/// handed to CMD_ZoomToLayers, which expands groups and falls back to the basemap when the
		/// tree is empty.
		/// </summary>
		public void CMD_ZoomToMap()
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

			CommandDelegate f = delegate()
								{
									if (m_dataModel.LayerManager.BaseLayer == null)
									{
										m_viewerNexus.GoHome();
									}
									else
									{
										List<LayerRecord> layerList = new List<LayerRecord>();
										foreach (LayerRecord layer in m_dataModel.LayerManager.Layers)
											layerList.Add(layer);
										CMD_ZoomToLayers(layerList);
									}
									m_dataModel.CommandStack.Record("ZoomToMap");
									return null;
								};
			SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// The id must name an existing layer, because the private overload dereferences the result
		/// of the lookup.
		/// </summary>
		public void CMD_SetColorRamp(uint layerId, UInt16 gradientIdx)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.ControlPrincipal));

			CommandDelegate f = delegate()
			{
				CMD_SetColorRamp(m_dataModel.LayerManager.FindLayerById(layerId), gradientIdx);
				return null;
			};
			SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// Enables the ramp, stores the gradient index on the record, then lets the viewer
		/// re-render the layer with it.
		/// </summary>
		private void CMD_SetColorRamp(LayerRecord layer, UInt16 gradientIdx)
		{
			layer.ColorRamp.enabled = true;
			layer.ColorRamp.gradientIdx = gradientIdx;            
			m_viewerNexus.setColorRamp(layer);
			m_dataModel.CommandStack.Record("SetColorRamp", layer, gradientIdx);
			CMD_SetProjectModified(true);
		}

		/// <summary>
		/// Passes only the band list to the viewer, with no target layer.
		/// </summary>
		public void CMD_SelectBands(UInt16[] bands)
		{
			m_viewerNexus.SelectBands(bands);
			CMD_SetProjectModified(true);
			m_dataModel.CommandStack.Record("SelectBands");
		}

		/// <param name="layerId">The layer Id</param>
		public void CMD_SelectBands(uint layerId, UInt16[] bands)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.ControlPrincipal));

			CommandDelegate f = delegate()
								{
									m_viewerNexus.SelectBands(bands, m_dataModel.LayerManager.FindLayerById(layerId));
									m_dataModel.CommandStack.Record("SelectBands");
									CMD_SetProjectModified(true);
									return null;
								};
			SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// The band map is captured in a local and also returned through SetPermissionsAndTry,
		/// which is why the result is cast back.
		/// </summary>
		public UInt16[] CMD_GetLayerBandMap(LayerRecord layer)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

			UInt16[] bandMap = null;
			CommandDelegate f = delegate()
								{
									bandMap = m_viewerNexus.GetLayerBandMap(layer);
									m_dataModel.CommandStack.Record("GetLayerBandMap");
									return bandMap;
								};
			return (UInt16[])SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// The first layer's map is the reference, and the loop stops at the first mismatch. An
		/// empty or single-layer list gives true.
		/// </summary>
		public bool CMD_AllLayerBandMapsSame(List<LayerRecord> layers)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

			UInt16[] firstMap = null;
			bool allSame = true;
			CommandDelegate f = delegate()
			{
				for (int cnt = 0; allSame && cnt < layers.Count; cnt++)
				{
				    var tempMap = m_viewerNexus.GetLayerBandMap(layers[cnt]);
				    if (firstMap == null)
				        firstMap = tempMap;
				    else
					    allSame = MapsAreEqual(firstMap, tempMap);
				}
				m_dataModel.CommandStack.Record("AllLayerBandMapsSame");
				return allSame;
			};
			return (bool)SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// The test is not symmetric: first {1,2} against second {1,2,3} is equal, because only the
		/// prefix is checked, while first {1,2,3} against second {1,2} is not.
		/// </summary>
		private static bool MapsAreEqual(UInt16[] firstMap, UInt16[] tempMap)
		{
			bool equal = true;
			// Only the first map's length is compared. A shorter second map counts as different.
			if (tempMap.Length < firstMap.Length)
				return false;
			for (int cnt = 0; cnt < firstMap.Length; cnt++)
			{
				if (tempMap[cnt] != firstMap[cnt])
				{
					equal = false;
					break;
				}
			}
			return equal;
		}

		/// <summary>
		/// Converts the last right-click pixel to geographic coordinates and zooms to the topmost
		/// layer under it; nothing happens when no layer is there. Both the viewer and the model
		/// are cast to their concrete types.
		/// </summary>
		public void CMD_ZoomToLayerUnderLastRightMouse()
		{
			if (m_viewerNexus.Viewer2D.Control != null)
			{
				LTIMultiImageStageViewer lizardViewer = (LTIMultiImageStageViewer)m_viewerNexus.Viewer2D;
				System.Windows.Point p = ((DataModel)m_dataModel).LastRightMousePosition;
				var layerRecord = lizardViewer.FindTopmostLayerUnderPoint(((LTIViewer)lizardViewer).viewerToGeoPos(new LTIGeomIntPoint((int)p.X, (int)p.Y)));
				if (layerRecord != null)
				{
				    List<LayerRecord> layerList = new List<LayerRecord>
				    {
				        layerRecord
				    };
				    CMD_ZoomToLayers(layerList);
				}
			}
		}

		/// <summary>
		/// Groups are expanded to their leaf layers, and an empty result falls back to the basemap.
		/// The extent comes from GetLayersScene at magnification 1, is fitted to the control, and
		/// the centre is passed as a fraction of the image size. For example, 2000x1000 fitted into
		/// 800x600 gives factor 0.4, a scene of 800x400 and a centre x of 400/(4000*0.4) = 0.25 for
		/// a 4000-pixel-wide image.
		/// </summary>
		public void CMD_ZoomToLayers(List<LayerRecord> layers)
		{
			var expanded = new List<LayerRecord>();
			expandVirtualLayers(layers, ref expanded);
			LTIScene layerScene = null;
			if (expanded.Count > 0)
			{
				layerScene = GetLayersScene(expanded);
			}
			else if (Model.LayerManager.BaseLayer != null)
			{
			    expanded.Add(Model.LayerManager.BaseLayer);
			    layerScene = GetLayersScene(expanded);
			}
            if (layerScene != null)
			{
				LTIGeomIntDim controlSize = m_viewerNexus.Viewer2D.getControlSize();
				layerScene = ScaleSceneToWindow(layerScene, controlSize.width, controlSize.height);
				LTIGeomDblPoint pt = new LTIGeomDblPoint((layerScene.ulX + layerScene.width / 2) / (m_viewerNexus.Viewer2D.getImageWidth() * layerScene.magnification),
														(layerScene.ulY + layerScene.height / 2) / (m_viewerNexus.Viewer2D.getImageHeight() * layerScene.magnification));

				m_viewerNexus.Viewer2D.setScene(pt, layerScene.magnification);

				// When 3D is active, the 3D viewer follows the new 2D extent and loads that area.
				if (Model.ActiveViewer == LTIViewerType.LTI_VIEWER_TYPE_3D && m_viewerNexus.Viewer3D != null)
				{
					LTIGeomDblBBox bbox = m_viewerNexus.Viewer2D.GeoView;
					TelveLix.LidarViewerLib.BoundingBox3 bbox3 = new BoundingBox3(bbox.xMin, bbox.yMin, bbox.xMax, bbox.yMax);
					m_viewerNexus.Viewer3D.Action_SetScene(bbox3);
					m_viewerNexus.Viewer3D.Action_Load(NavigationTarget.Extent2D);
				}
			}
			// The list as passed is recorded, not the expanded one.
			m_dataModel.CommandStack.Record("ZoomToLayers", layers);
		}

		/// <summary>
		/// Depth-first flattening: plain layers are appended in order, and a group is replaced by
		/// its descendants, never itself. An empty group contributes nothing.
		/// </summary>
		public static void expandVirtualLayers(List<LayerRecord> layers, ref List<LayerRecord> expanded)
		{
			foreach (var layer in layers)
			{
				if (!(layer is VirtualLayerRecord))
				{
					expanded.Add(layer);
				}
				else
				{
					var children = new List<LayerRecord>();
					foreach (var childNode in layer.Children)
					{
						children.Add(childNode as LayerRecord);
					}
					expandVirtualLayers(children, ref expanded);
				}
			}
		}

		/// <summary>
		/// Lidar layers are always reported as not reprojectable. Folders, and layers without a
		/// positive EPSG code, are accepted without a check. Other layers get a reader built
		/// without reprojection, and a null from IsOKToReproject counts as a refusal.
		/// </summary>
		private bool LayerCanReproject(LTILayerTreeImageStageManager ism, LayerRecord layer, TelveLix.GeoViewer.Base.WKT newWKT)
		{
			if (layer.IsLidar) // temporary hack until ImagePipeline Reproject supports Lidar
				return false;
			if (!layer.IsFolder && layer.Image.WKT.EPSG > 0)
			{
				Pipeline imagePipeline = ism.GetImageReader(layer);		// create tile without reproject...
				if (imagePipeline.IsOKToReproject(newWKT) == null)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Checks the node, then recurses into its children, so nested groups are covered at any
		/// depth.
		/// </summary>
		void AddIncompatibleLayers(TelveLix.GeoViewer.Base.WKT newWKT, List<IncompatibleLayer> incompatible, LTILayerTreeImageStageManager imageStageManager, Node node)
		{
			LayerRecord layer = node as LayerRecord;
			if (!LayerCanReproject(imageStageManager, layer, newWKT))
			{
				incompatible.Add(new IncompatibleLayer(node.Name, layer));
			}

			foreach (Node childNode in node.Children)
				AddIncompatibleLayers(newWKT, incompatible, imageStageManager, childNode);
		}

		/// <summary>
		/// Read-only check of the whole tree against a target CRS; nothing is changed, so a caller
		/// can list problem layers before calling CMD_ChangeMapCRS.
		/// </summary>
		public List<IncompatibleLayer> CMD_FindIncompatibleLayers(WKT newWKT)
		{
			var incompatibilities = new List<IncompatibleLayer>();

			LTILayerTreeImageStageManager imageStageManager = (LTILayerTreeImageStageManager)m_viewerNexus.Viewer2D.ImageStageManager;
			foreach (Node node in m_dataModel.LayerManager.Layers)
				AddIncompatibleLayers(newWKT, incompatibilities, imageStageManager, node);

			return incompatibilities;
		}

		/// <summary>
		/// First pass: every open tile is tested against the new CRS, and any failure shows a
		/// message box and returns with nothing changed. Second pass: the layers and their enabled
		/// flags are snapshotted, the project is reset, the map record is set up for the new CRS,
		/// and each layer is re-added with its nodata and band settings. Zoom, UI mode and the
		/// add-to-top setting are restored at the end.
		/// </summary>
		public void CMD_ChangeMapCRS(TelveLix.GeoViewer.Base.WKT newWKT)
		{
			var cantReproject = new List<LayerRecord>();
			Pipeline imagePipeline = null;
			LTILayerTreeImageStageManager imageStageManager = (LTILayerTreeImageStageManager)m_viewerNexus.Viewer2D.ImageStageManager;

			LTIGeoCoord geoCoord = null;
			bool allOK = true;
			// geoCoord carries over between loop passes, so after the loop it holds the value from
			// the last tile; the map record is later built from it.
			uint[] tileIds = imageStageManager.getTileIds();
			for (int i = 0; i < imageStageManager.getNumImageTiles(); i++)
			{
                imageStageManager.openTile(tileIds[i], ref imagePipeline);
                if (imagePipeline != null)
                {
                    if (string.IsNullOrEmpty(imagePipeline.GeoCoord.m_wkt)) // problems with converting BaseMaps from jpeg to GeoTiff
                    {
                        geoCoord = imagePipeline.GeoCoord;
                    }
                    else if (newWKT == null)
                    {
                        geoCoord = null;
                    }
                    else
                    {
                        geoCoord = imagePipeline.IsOKToReproject(newWKT);
                    }
                }
				// A tile fails when it could not be opened, or when a target CRS was given and the
				// pipeline refused to reproject to it. A null target (no CRS) is not a failure.
				if (geoCoord == null && newWKT != null ||
                     imagePipeline == null)
				{
					var layerRec = m_dataModel.LayerManager.FindLayerById(tileIds[i]);
					cantReproject.Add(layerRec);
					allOK = false;
				}
			}
			if (!allOK)
			{
				string message = string.Format("Unable to reproject current map to {0}.  The following layers failed:\n", newWKT.CRSName);
				foreach (var failedLayer in cantReproject)
				{
					message = message + failedLayer.FullName + " (" + failedLayer.Image.WKT.CRSName + ")\n";
				}
				MessageBox.Show(message);
				return;
			}
			{
				Dictionary<LayerRecord, bool> layerEnabledMap = new Dictionary<LayerRecord, bool>();
				{
					var allLayers = new List<LayerRecord>();
					// The snapshot must come before CMD_NewProject, which reinitializes the model
					// and empties the tree.
					MakeCopyOfLayers(Model.LayerManager.Layers, allLayers, layerEnabledMap);

					CMD_NewProject();
					bool currentAddToTopSetting = CMD_GetLayerManagerAddToTop();
					// Add-to-top is switched off only while the copies are re-added; the user's
					// setting is restored at the end.
					CMD_SetLayerManagerAddToTop(false);
					// The UI mode is parked at NONE during the rebuild and put back afterwards.
					LTIViewerAction savedMode = CMD_GetUIMode();
					CMD_SetUIMode(LTIViewerAction.LTV_UIMODE_NONE);
                    // The map georeference is set before any layer is re-added, so each add is
                    // coerced into the new CRS. With no target CRS, or no tile at all, the fresh
                    // map record is initialized instead.
                    if (geoCoord != null && newWKT != null)
                    {
                        CMD_SetMapGeoCoord(geoCoord.m_xUL, geoCoord.m_yUL, geoCoord.m_xRes, geoCoord.m_yRes, 
                                           geoCoord.m_xRot, geoCoord.m_yRot, newWKT.ToString());
                    }
                    else
                    {
                        // we're coming here because we just did a new project which 
                        // initializes a map record.
                        m_dataModel.MapRecord.Initialize();
                    }
                    // Groups and data layers come back in the snapshot's parent-before-child
                    // order, so each group exists before its children are added.
                    foreach (LayerRecord layer in allLayers)
					{
                        if (layer != null)
                        {
                            if(layer is FileLayerRecord)
                            {
                                (layer as FileLayerRecord).ReadWorldFiles = Model.ProjectSettings.ReadWorldFiles;
                            }
                            // Closing and purging the old tile makes the following add build a
                            // fresh tile under the new map CRS.
                            imageStageManager.closeTile(layer.LayerId, imagePipeline);
                            imageStageManager.purgeTile(layer.LayerId);

                            // Restores the enabled state taken in the snapshot, defaulting to true
                            // for a record that was not captured.
                            layer.Enabled = (layerEnabledMap.ContainsKey(layer)) ? layerEnabledMap[layer] : true;
                            // Removing the CRS re-adds layers with flags that allow a missing CRS
                            // and reinterpretation; otherwise the plain force-load add is used.
                            if (newWKT == null)
                            {
                                CMD_AddLayerConditional(layer, CoercionFlags.AutoReproject | CoercionFlags.AutoReinterpretToNone | CoercionFlags.AutoReinterpretFromNone | CoercionFlags.AutoAllowCRSToBeNone | CoercionFlags.AutoInitializeMap);
                            }
                            else
                            {
                                CMD_AddLayer(layer);
                            }
                            // A new tile lacks the per-layer nodata override and band selection,
                            // so both are applied again after the add.
                            if (layer.NoDataPixelOverride != null)
                            {
								CMD_SetNoDataPixel(layer);
                            }
                            if (layer.BandSelect.Enabled)
                            {
                                CMD_SelectBands(layer.LayerId, layer.BandSelect.BandMap);
                            }
                        }
					}
					CMD_ZoomToMap();
					CMD_SetUIMode(savedMode);
					CMD_SetLayerManagerAddToTop(currentAddToTopSetting);
				}
			}
		}

		/// <summary>
		/// Pre-order walk that copies node references, not objects, into allLayers and records each
		/// layer's Enabled value before the project is cleared.
		/// </summary>
		private void MakeCopyOfLayers(NodeCollection nodes, List<LayerRecord> allLayers, Dictionary<LayerRecord, bool> enabledByLayer)
		{
            foreach (Node childNode in nodes)
            {
                LayerRecord layer = childNode as LayerRecord;
                allLayers.Add(layer);
                enabledByLayer[layer] = layer.Enabled;
                if (childNode.Children.Count > 0)
                    MakeCopyOfLayers(childNode.Children, allLayers, enabledByLayer);
            }
		}

		/// <summary>
		/// Without an MGRS reprojector the point comes back unchanged, with x read as longitude and
		/// y as latitude. The MGRS text output is discarded.
		/// </summary>
		public LTIGeomDblPoint CMD_GeoToLatLon(LTIGeomDblPoint geoPoint)
		{
			double lon = geoPoint.x;
			double lat = geoPoint.y;
			if (m_viewerNexus.Viewer2D.MGRSReprojector != null)
			{
				string mgrsPoint;
				m_viewerNexus.Viewer2D.MGRSReprojector.reproject(geoPoint.x, geoPoint.y, out lat, out lon, out mgrsPoint);
			}
			return new LTIGeomDblPoint(lon, lat);
		}

		/// <summary>
		/// The inverse of CMD_GeoToLatLon: converted in place when a reprojector exists, otherwise
		/// returned unchanged.
		/// </summary>
		public LTIGeomDblPoint CMD_LatLongToGeoPoint(LTIGeomDblPoint llPoint)
		{
			double lon = llPoint.x;
			double lat = llPoint.y;
			if (m_viewerNexus.Viewer2D.MGRSReprojector != null)
			{
				m_viewerNexus.Viewer2D.MGRSReprojector.reprojectBack(ref lon, ref lat);
			}
			return new LTIGeomDblPoint(lon, lat);
		}

		/// <summary>
		/// The scene corners are truncated to whole image pixels and converted to geographic
		/// coordinates at the scene's magnification, then to latitude/longitude. The upper-left
		/// corner fills xMin/yMin and the lower-right fills xMax/yMax, with no reordering by size.
		/// </summary>
		public LTIGeomDblBBox CMD_GetViewLatLonRegion()
		{
			LTIScene scene = m_viewerNexus.Viewer2D.getScene();
			LTIGeomIntPoint imageUL = new LTIGeomIntPoint((int)scene.ulX, (int)scene.ulY);
			LTIGeomIntPoint imageLR = new LTIGeomIntPoint((int)(scene.ulX + scene.width), (int)(scene.ulY + scene.height));
			LTIGeomDblPoint geoUL = m_viewerNexus.Viewer2D.imageToGeoPos(imageUL, scene.magnification);
			LTIGeomDblPoint geoLR = m_viewerNexus.Viewer2D.imageToGeoPos(imageLR, scene.magnification);
			LTIGeomDblPoint llULPoint = CMD_GeoToLatLon(geoUL);
			LTIGeomDblPoint llLRPoint = CMD_GeoToLatLon(geoLR);
			return new LTIGeomDblBBox { xMin = llULPoint.x, xMax = llLRPoint.x, yMin = llULPoint.y, yMax = llLRPoint.y };
		}

		/// <summary>
		/// Same corner mapping as CMD_GetViewLatLonRegion, in reverse, with no min/max reordering.
		/// </summary>
		public LTIGeomDblBBox CMD_LatLonToGeoRegion(LTIGeomDblBBox llRegion)
		{
			LTIGeomDblPoint geoUL = CMD_LatLongToGeoPoint(new LTIGeomDblPoint(llRegion.xMin, llRegion.yMin));
			LTIGeomDblPoint geoLR = CMD_LatLongToGeoPoint(new LTIGeomDblPoint(llRegion.xMax, llRegion.yMax));
			return new LTIGeomDblBBox { xMin = geoUL.x, xMax = geoLR.x, yMin = geoUL.y, yMax = geoLR.y };
		}

		/// <summary>
		/// Model.Save returns null on success or an error text otherwise. Only a successful save
		/// updates the project file, clears the modified flag and records the command.
		/// </summary>
		public string CMD_SaveProject(string filename, bool persistProjectSettings)
		{
			string result = Model.Save(filename, persistProjectSettings, m_viewerNexus);
			if (result == null)
			{
				Model.ProjectSettings.ProjectFile = filename;
				CMD_SetProjectModified(false);
				m_dataModel.CommandStack.Record("SaveProject", filename, persistProjectSettings);
			}
			return result;
		}

		public ScriptCompatibility CMD_ScriptVersionIsCompatible(string filename)
		{
			return ScriptSupport.ScriptVersionIsCompatible(filename);
		}

		/// <summary>
		/// The model is reset and the project file set before the script runs its commands against
		/// this dispatcher. Success clears the modified flag that those commands set. On failure
		/// the partly loaded model is kept and errorString holds the script's message.
		/// </summary>
		public bool CMD_LoadProject(string filename, out string errorString)
		{
			errorString = "";
			Model.Initialize(); // always start out from scratch
			Model.ProjectSettings.ProjectFile = filename;

			bool success = ScriptSupport.ExecuteScript(filename, this, out errorString);
			if (success)
			{
				m_dataModel.CommandStack.Record("LoadProject", filename);
				CMD_SetProjectModified(false);
				return true;
			}
			return false;
		}

		public void CMD_ZoomToCustom(LTIGeomDblBBox geoRect)
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

			CommandDelegate f = delegate()
								{
									m_viewerNexus.GoToGeoExtent(geoRect);
									m_dataModel.CommandStack.Record("ZoomToCustom");
									return null;
								};
			SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// Both viewers pause rendering while the model, the project settings and the 2D viewer are
		/// reinitialized, then resume in reverse order.
		/// </summary>
		public void CMD_NewProject()
		{
			PermissionSet ps = new PermissionSet(PermissionState.None);
			ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

			CommandDelegate f = delegate()
								{
									m_viewerNexus.PauseRendering(true);
									m_viewerNexus.OverViewer.RenderingPaused = true;
									Model.Initialize();
									Model.ProjectSettings.InitializeForNewProject();
                                       
                           			m_viewerNexus.Viewer2D.Initialize();
									m_viewerNexus.OverViewer.RenderingPaused = false;
									m_viewerNexus.PauseRendering(false);
									m_dataModel.CommandStack.Record("NewProject");
									return null;
								};
			SetPermissionsAndTry(ps, f);
		}

		/// <summary>
		/// Blocks the calling thread for the given number of milliseconds before recording the
		/// command.
		/// </summary>
		public void CMD_Sleep(int millisecondsTimeout)
		{
			Thread.Sleep(millisecondsTimeout);
			m_dataModel.CommandStack.Record("Sleep", millisecondsTimeout);
		}

		public WKT CMD_GetMapWkt()
		{
			return Model.MapRecord.WKT;
		}

		/// <summary>
		/// The map georeference can be set only once per map: with no WKT it stores the CRS and the
		/// six affine values and pushes them to the 2D viewer, and with a WKT already present it
		/// throws. CMD_ChangeMapCRS calls it right after CMD_NewProject.
		/// </summary>
		public void CMD_SetMapGeoCoord(double ulx, double uly, double xres, double yres, double xrot, double yrot, string initWkt)
		{
			if (Model.MapRecord.WKT == null)
			{
				PermissionSet ps = new PermissionSet(PermissionState.None);
				ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

				CommandDelegate f = delegate()
									{
										Model.MapRecord.WKT = new WKT(initWkt);
										Model.MapRecord.ulx = ulx;
										Model.MapRecord.uly = uly;
										Model.MapRecord.xres = xres;
										Model.MapRecord.yres = yres;
										Model.MapRecord.xrot = xrot;
										Model.MapRecord.yrot = yrot;

										LTIGeoCoord initGeo = new LTIGeoCoord(ulx, uly, xres, yres, xrot, yrot,
											(Model.MapRecord.WKT == null) ? null : Model.MapRecord.WKT.ToString());
										m_viewerNexus.Viewer2D.setGeoCoord(initGeo);

										return null;
									};
				SetPermissionsAndTry(ps, f);
			}
			else
			{
				throw new GeoViewerException("Resetting the map WKT is not supported.");
			}
		}


		/// <summary>
		/// Does nothing when hasUserBounds is false. Otherwise the gradient takes the new bounds,
		/// and the lidar caches are flushed so the points are recoloured.
		/// </summary>
		public void CMD_SetGradientUserMinMax(bool hasUserBounds, double userMin, double userMax)
		{
			if (hasUserBounds)
			{
				PermissionSet ps = new PermissionSet(PermissionState.None);
				ps.AddPermission(new SecurityPermission(SecurityPermissionFlag.UnmanagedCode));

				CommandDelegate f = delegate()
									{
										m_dataModel.UpdateGradientDynamically(userMin, userMax);
										m_viewerNexus.FlushLidarLayerCaches();
										return null;
									};
				SetPermissionsAndTry(ps, f);
			}
		}

		/// <summary>
		/// The exit is recorded before the application is shut down with the given exit code.
		/// </summary>
		public void CMD_Exit(int status)
		{
			m_dataModel.CommandStack.Record("Exit", status);
			Application.Current.Shutdown(status);
		}

		/// <summary>
		/// Non-vector layers are ignored. Color and style are stored on the record before the
		/// reader lookup, so they stay stored even when no reader exists; in that case there is no
		/// redraw and no record.
		/// </summary>
		public void CMD_SetVectorStyle(LayerRecord rec, Color color, VectorPenStyle style)
		{
			// If the layer is not vector, exit.
			if (!FormatSupport.IsVector(rec.SourceFormat))
				return;

			rec.VectorColor = color;
			rec.VectorStyle = style;
			Pipeline pl = ((LTILayerTreeImageStageManager)m_viewerNexus.Viewer2D.ImageStageManager).GetImageReader(rec);
			if (pl == null) return;
			pl.SetVectorLayerStyle(color, style);
			m_viewerNexus.Viewer2D.ClearCache(rec.LayerId);
			m_viewerNexus.Redraw();
			m_dataModel.CommandStack.Record("SetVectorStyle");
		}

		/// <summary>
		/// Tiles rendered before the change would keep the old nodata handling, so the cache is
		/// cleared and the pipeline rebuilt.
		/// </summary>
		public void CMD_SetNoDataPixel(LayerRecord rec)
		{
			// This call is performed regardless if persistent image pipeline is in use.
			((LTILayerTreeImageStageManager)m_viewerNexus.Viewer2D.ImageStageManager).SetNoDataPixel(rec);

			// If persistent image pipeline is in use, clear the image stage cache
			// and force image stages to rebuild their image pipelines.
			m_viewerNexus.Viewer2D.ClearCache(rec.LayerId);
			m_viewerNexus.Viewer2D.rebuildPipeline(rec.LayerId);

			// This must be performed to force image stages to refresh its
			// respective image pipelines since LTIViewer.Refresh is not in play.
			m_viewerNexus.Redraw();
			m_dataModel.CommandStack.Record("SetNoDataPixel", rec);
		}

		/// <summary>
		/// Returns null when the project uses no custom background. CMD_AddWMSLayerRecord passes
		/// this value to new WMS layers.
		/// </summary>
		public Color? CMD_GetViewerImageBackground()
		{
			if (m_dataModel.ProjectSettings.CustomImageBackground)
				return m_dataModel.ProjectSettings.ImageBackground;
			return null;
		}

		/// <summary>
		/// The call is recorded first, then it always throws with the command name.
		/// </summary>
		public void CMD_NotYetImplemented(string commandName)
		{
			m_dataModel.CommandStack.Record("NotYetImplemented");
			throw new GeoViewerException(String.Format("Command {0} is not yet implemented", commandName));
		}

		public void CMD_PrintMap(PrintOptions options)
		{
			PrintScene(m_viewerNexus.Viewer2D.GetMapScene(), options);
			m_dataModel.CommandStack.Record("PrintMap", options);
		}

		/// <summary>
		/// Selected layers are the SelectedLayerIds entries whose value is true; the lookup result
		/// is added as it stands.
		/// </summary>
		public void CMD_PrintLayers(PrintOptions options)
		{
			List<LayerRecord> layers = new List<LayerRecord>();
			foreach (KeyValuePair<uint, bool> e in options.Common.SelectedLayerIds)
			{
				if (e.Value == true)
					layers.Add(Model.LayerManager.FindLayerById(e.Key));
			}
			PrintScene(GetLayersScene(layers), options);
			m_dataModel.CommandStack.Record("PrintLayers", options);
		}

		public void CMD_PrintView(PrintOptions options)
		{
			PrintScene(m_viewerNexus.Viewer2D.getScene(), options);
			m_dataModel.CommandStack.Record("PrintView", m_viewerNexus.Viewer2D.getScene(), options);
		}

		/// <summary>
		/// Area prints need an explicit scene; without one they throw before any layer state is
		/// changed.
		/// </summary>
		public void CMD_PrintArea(PrintOptions options)
		{
			if (options.Common.Scene == null)
				throw new ArgumentNullException("Scene must be set for area print!");

			PrintScene(options.Common.Scene, options);
			m_dataModel.CommandStack.Record("PrintArea", options.Common.Scene, options);
		}

		/// <summary>
		/// A checked basemap is hidden for the print and re-checked in finally, and each image
		/// layer switches to best-quality, cache-bypassing reads for the print. The scaled flag
		/// fits the scene into InchesX x InchesY without rounding; the other flags print the scene
		/// as given. Unknown flags throw.
		/// </summary>
		private void PrintScene(LTIScene scene, PrintOptions options)
		{
			LayerRecord saveBaseLayer = m_dataModel.LayerManager.BaseLayer;
			// An unchecked basemap is left alone and is not re-checked afterwards.
			if (saveBaseLayer != null && !saveBaseLayer.IsChecked)
				saveBaseLayer = null;
			if (saveBaseLayer != null)
				saveBaseLayer.IsChecked = false;

			IEnumerable<LayerRecord> imageLayers = m_dataModel.LayerManager.ZOrderedImageLayers;
			// Clears any earlier cancel, as ExportScene does, so a cancelled export does not stop this print.
			resetInterruptExport();
			try
			{
				Pipeline imageStage = m_viewerNexus.Viewer2D.GetViewerImageReader();

				foreach (var layerRecord in imageLayers)
					CMD_PrepareLayerForExport(layerRecord, true);

				try
				{
					switch (options.Flags)
					{
						case PrintFlags.UseDynamicRange:
							imageStage.ExportToPrinter(scene, getInterruptStatus, PrintFlags.UseDynamicRange, options.PrinterCommunication);
							break;

						case PrintFlags.UseDynamicRangeScaled:
							LTIScene newScene = ScaleSceneToWindowDbl(scene, options.InchesX, options.InchesY);
							imageStage.ExportToPrinter(newScene, getInterruptStatus, PrintFlags.UseDynamicRangeScaled, options.PrinterCommunication);
							break;

						case PrintFlags.Color:
							imageStage.ExportToPrinter(scene, getInterruptStatus, PrintFlags.Color, options.PrinterCommunication);
							break;

						default:
							throw new TelveLix.GeoViewer.Base.StatusException("Unknown PrintFlag: " + options.Flags);
					}
				}
				catch (StatusException x)
				{
					// A StatusException that carries Success is treated as a normal finish; any
					// other status is rethrown.
					if (x.Status != LT_STATUS.Success)
						throw x;
				}
			}
			finally
			{
				foreach (var layerRecord in imageLayers)
					CMD_PrepareLayerForExport(layerRecord, false);
				if (saveBaseLayer != null)
					saveBaseLayer.IsChecked = true;
			}
		}

        /// <summary>
        /// True makes the layer's reader block until best quality and makes the viewer bypass its
        /// cache for the layer; false undoes both. Calls must be paired, as the finally blocks in
        /// PrintScene and ExportScene do.
        /// </summary>
        public void CMD_PrepareLayerForExport(LayerRecord rec, bool exportFlag)
        {
            ((LTILayerTreeImageStageManager)m_viewerNexus.Viewer2D.ImageStageManager).GetImageReader(rec).BlockForBestQuality(exportFlag);
			m_viewerNexus.Viewer2D.BypassCache(rec.LayerId, exportFlag);
        }

        /// <summary>
        /// Exports the extent of all non-base image layers from this class's GetMapScene, but
        /// records the viewer's map scene.
        /// </summary>
        public void CMD_ExportMap(ExportOptions options)
		{
			LTIScene scene = GetMapScene();
			ExportScene(scene, options);
			m_dataModel.CommandStack.Record("ExportMap", m_viewerNexus.Viewer2D.GetMapScene(), options);
		}

		public void CMD_ExportLayers(ExportOptions options)
		{
			List<LayerRecord> layers = new List<LayerRecord>();
			foreach (KeyValuePair<uint, bool> e in options.Common.SelectedLayerIds)
			{
				if (e.Value == true)
					layers.Add(Model.LayerManager.FindLayerById(e.Key));
			}
			ExportScene(GetLayersScene(layers), options);
			m_dataModel.CommandStack.Record("ExportLayers", options);
		}

		public void CMD_ExportView(ExportOptions options)
		{
			ExportScene(m_viewerNexus.Viewer2D.getScene(), options);
			m_dataModel.CommandStack.Record("ExportView", m_viewerNexus.Viewer2D.getScene(), options);
		}

		public void CMD_ExportArea(ExportOptions options)
		{
			if (options.Common.Scene == null)
				throw new ArgumentNullException("Scene must be set for area export!");

			ExportScene(options.Common.Scene, options);
			m_dataModel.CommandStack.Record("ExportArea", options.Common.Scene, options);
		}

		/// <summary>
		/// Sizes the map at the finest non-base resolution: with a map xRes of 2 and a finest layer
		/// XRes of 0.5, the factor is 0.25 and the map scene is scaled by 4, so 1000x500 becomes
		/// 4000x2000.
		/// </summary>
		public LTIGeomIntDim CMD_GetMapDimensions()
		{
			double minRes = double.MaxValue;
			foreach (LayerRecord rec in m_dataModel.LayerManager.ZOrderedImageLayers)
			{
				if (rec.Image.XRes < minRes && !rec.IsBaseLayer)
					minRes = rec.Image.XRes;
			}
			double factor = minRes / m_viewerNexus.Viewer2D.getGeoCoord().m_xRes;
			LTIScene scene = GetMapScene();
			LTIScene newScene = ScaleScene(scene, 1 / factor);
			return new LTIGeomIntDim((int)Math.Round(newScene.width), (int)Math.Round(newScene.height));
		}

		/// <summary>
		/// GetLayersScene returns magnification 1, so the size is the layers' full-resolution
		/// extent in image pixels.
		/// </summary>
		public LTIGeomIntDim CMD_GetLayersDimensions(List<LayerRecord> layers)
		{
			LTIScene scene = GetLayersScene(layers);
			scene = ScaleScene(scene, 1 / scene.magnification);
			return new LTIGeomIntDim((int)scene.width, (int)scene.height);
		}

		/// <summary>
		/// Undoes the view's zoom: an 800x600 view at magnification 0.5 reports 1600x1200.
		/// </summary>
		public LTIGeomIntDim CMD_GetViewDimensions()
		{
			LTIScene viewScene = m_viewerNexus.Viewer2D.getScene();
			viewScene = ScaleScene(viewScene, 1 / viewScene.magnification);
			return new LTIGeomIntDim((int)viewScene.width, (int)viewScene.height);
		}

		/// <summary>
		/// Uniform factor that fits the scene inside w x h and keeps its aspect ratio: 2000x1000
		/// into 800x600 uses 0.4, giving 800x400.
		/// </summary>
		private LTIScene ScaleSceneToWindow(LTIScene s, double w, double h)
		{
			return ScaleScene(s, Math.Min(w / s.width, h / s.height));
		}

		private LTIScene ScaleSceneToWindowDbl(LTIScene s, double w, double h)
		{
			return ScaleSceneDbl(s, Math.Min(w / s.width, h / s.height));
		}

		/// <summary>
		/// Origin is floored and size ceiled, with 1e-6 taken off first, so 400.0000001 stays 400
		/// instead of becoming 401. Magnification scales by the same factor.
		/// </summary>
		private static LTIScene ScaleScene(LTIScene s, double factor)
		{
			return new LTIScene(Math.Floor(s.ulX * factor),
				Math.Floor(s.ulY * factor),
				Math.Ceiling(s.width * factor - 0.000001),	// otherwise image retrieval sometimes fails
				Math.Ceiling(s.height * factor - 0.000001),
				s.magnification * factor);
		}

		/// <summary>
		/// Unrounded scaling, used for printer output measured in inches.
		/// </summary>
		private static LTIScene ScaleSceneDbl(LTIScene s, double factor)
		{
			return new LTIScene(s.ulX * factor,
				s.ulY * factor,
				s.width * factor,
				s.height * factor,
				s.magnification * factor);
		}

		// Returns ceiling integer for numbers whose decimal values are .5 or larger; 
		// and return floor integer for numbers whose decimal values are less than .5
		private static int LTMathRound(double value)
		{
			// Halves round up, including negatives: 2.5 gives 3, 2.49 gives 2, and -2.5 gives -2.
			return (int)Math.Floor(value + 0.5);
		}

		// Derived from LTI ExportWindow method
		private static int GetNumCols(LTIScene s)
		{
			// Rounds both edges before subtracting: ulX 10.4 and width 5.3 give 16 - 10 = 6
			// columns.
			return LTMathRound(s.ulX + s.width) - LTMathRound(s.ulX);
		}

		// Derived from LTI ExportWindow method
		private static int GetNumRows(LTIScene s)
		{
			return LTMathRound(s.ulY + s.height) - LTMathRound(s.ulY);
		}

		// Derived from LTI ExportWindow method
		private static int GetUpperLeftRow(LTIScene s)
		{
			return LTMathRound(s.ulY);
		}

		// Derived from LTI ExportWindow method
		private static int GetLowerLeftRow(LTIScene s)
		{
			// Inclusive last row: ulY 0 and height 100 give row 99.
			return GetUpperLeftRow(s) + GetNumRows(s) - 1;
		}

		// Derived from LTI ExportWindow method
		private static int GetUpperLeftCol(LTIScene s)
		{
			return LTMathRound(s.ulX);
		}

		// Derived from LTI ExportWindow method
		private static int GetUpperRightCol(LTIScene s)
		{
			// Inclusive last column, computed the same way as GetLowerLeftRow.
			return GetUpperLeftCol(s) + GetNumCols(s) - 1;
		}

		/// <summary>
		/// A null scene is ignored. The scene is fitted to ResolutionX x ResolutionY, but an
		/// enlargement is undone so output never exceeds the source resolution: 500x250 into
		/// 2000x2000 first becomes 2000x1000 at magnification 4, then is scaled back to 500x250 at
		/// 1. The basemap and layer read modes are handled as in PrintScene.
		/// </summary>
		private void ExportScene(LTIScene fullScene, ExportOptions options)
		{
			if (fullScene == null)
				return;

			LayerRecord saveBaseLayer = m_dataModel.LayerManager.BaseLayer;
			if (saveBaseLayer != null && !saveBaseLayer.IsChecked)
				saveBaseLayer = null;
			if (saveBaseLayer != null)
				saveBaseLayer.IsChecked = false;

			fullScene = ScaleSceneToWindow(fullScene, options.ResolutionX, options.ResolutionY);
			if (fullScene.magnification > 1)
				fullScene = ScaleScene(fullScene, 1 / fullScene.magnification);

			IEnumerable<LayerRecord> imageLayers = m_dataModel.LayerManager.ZOrderedImageLayers;
			// True only when every image layer has an alpha band; an empty layer list also gives
			// true.
			bool allHaveAlpha = imageLayers.All(l => l.Image.HasAlphaBand);
			try
			{
				Pipeline imageStage = m_viewerNexus.Viewer2D.GetViewerImageReader();
				
				foreach (var layerRecord in imageLayers)
					CMD_PrepareLayerForExport(layerRecord, true);

				// Carries PNG compression or JPEG quality; other formats pass 0.
				uint flags = 0; // zero is default value for GDAL it appears
				if (options is PngExportOptions)
					flags = (uint)((PngExportOptions)options).Compression;
				else if (options is JpegExportOptions)
					flags = (uint)((JpegExportOptions)options).Quality;

				// Reset right before writing, so a cancel issued earlier is dropped. In grid mode,
				// a later cancel skips the remaining cells, so no more files are written.
				m_interruptExport = LT_STATUS.Success;


				// The grid logic is making several calls to ExportToFile for each grid cell, and each call exports same scene to 
				// distinct file for its respective grid cell (GDAL).
				//
				if (options.GridOptions.isEnabledGrid)
				{

					// Get resulted file name for grid logic
					string filename = options.FileName.Substring(0, options.FileName.LastIndexOf("."));
					// Get resulted file extension for grid logic
					string extension = options.FileName.Substring(options.FileName.LastIndexOf("."));
					// Get Viewer GeoCoord
					var gridDef = Model.toImageCoords(m_viewerNexus.Viewer2D, fullScene.magnification);
					// Get the index just past the rightmost column for grid logic
					double endCol = GetUpperRightCol(fullScene) + 1;
					// Get the index just past the lowest row for grid logic
					double endRow = GetLowerLeftRow(fullScene) + 1;
					// Get the global width of grid 
					double gridWidth = gridDef.xIntervalGrid;
					// Get the global height of grid    
					double gridHeight = gridDef.yIntervalGrid;
					// Cells are walked in image pixels by steps of the grid size, which may be
					// fractional, and each edge is rounded with LTMathRound. The last row and
					// column are clipped to the scene: with endRow 1000 and height 300, the row at
					// 900 is 100 high. Output names insert the row and column, so out.tif becomes
					// out_1_2.tif; FileName must contain a '.'.
					double currentRow, currentCol;
					// The limits are the cell counts per axis, for example ceil(1000/300) = 4
					// rows, and feed the overall tile index and total given to setProgressTiled.
					int rowCount = 0, colCount = 0, rowLimit, colLimit;// throw away variables that are used for tracing

					// Get grid row limit
					rowLimit = (int)Math.Ceiling((endRow - GetUpperLeftRow(fullScene)) / gridHeight);
					// Get grid col limit
					colLimit = (int)Math.Ceiling((endCol - GetUpperLeftCol(fullScene)) / gridWidth);

					// Loop all rows in map scene follow by grid logic
					for (currentRow = GetUpperLeftRow(fullScene); currentRow < endRow; currentRow += gridHeight)
					{
						// Get reference of grid UL row index, I am doubting on & am not yet convinced where is really from: 
						// fullScene.ulY or GetUpperLeftRow(fullScene), both of these variables 
						// are basically taken from start point of a doube precision variable: currentRow
						double orgY = Math.Max(LTMathRound(currentRow), 0);
						// Get reference of grid LR row index, I am doubting on & am not yet convinced where is really from: 
						// (LTMathRound(currentRow+gridHeight), 0) 
						// or GetLowerLeftRow(fullScene), both of these variables 
						// are basically taken from start point of a doube precision variable: currentRow,
						// also is LTMath(def: 0.5) finely convert from double to int basically uses Math.min(Max)
						double endY = Math.Max(LTMathRound(currentRow + gridHeight), 0);
						// Get the grid region height base on  orginY and endY,
						// and compare done with grid defines' height, choose the smaller one from these 2
						double gridHeightFinal = Math.Min(endY - orgY, endRow - orgY);
						// Currently, this variable does not make sense anything yet, besides, debugging trace purpose
						colCount = 0;
						// Rows that round to zero height are skipped but still counted, so file
						// indices stay aligned with the grid.
						if (LTMathRound(gridHeightFinal) < 1)
						{
							rowCount++;
							continue;
						}
						    
						// Loop all cols in map scene follow by grid logic
						for (currentCol = GetUpperLeftCol(fullScene); currentCol < endCol; currentCol += gridWidth)
						{
							// Get reference of grid UL col index, I am doubting on & am not yet convinced where is really from: 
							// fullScene.ulX or GetUpperLeftCol(fullScene), both of these variables 
							// are basically taken from start point of a doube precision variable: currentCol
							double orgX = Math.Max(LTMathRound(currentCol), 0);
							// Get reference of grid LR row index, I am doubting on & am not yet convinced where is really from: 
							// (LTMathRound(currentCol+gridWidth), 0) 
							// or GetUpperRightCol(fullScene), both of these variables 
							// are basically taken from start point of a doube precision variable: currentCol,
							// also is LTMath(def: 0.5) finely convert from double to int basically uses Math.min(Max)
							double endX = Math.Max(LTMathRound(currentCol + gridWidth), 0);
							// Get the grid region width base on orginX and endX,
							// and compare done with grid defines' width, choose the smaller one from these 2
							double gridWidthFinal = Math.Min(endX - orgX, endCol - orgX);
							// Ignore this when grid width for debugging purpose
							if (LTMathRound(gridWidthFinal) < 1)
							{
								// Zero-width columns are skipped but counted for the same reason.
								colCount++;
								continue;
							}
							// Check out whether is asking interrupt by user or not...
							if (m_interruptExport == LT_STATUS.Success)
							{
								// Create the scene that is defined by grid logic region
								//     +++    +++   <--     gridError: we need check out the final grid region for both width & height 
								//     + + -> + +   <-from this region
								//     +++    +++
								// refer to (fullScene.ulx, fullScene.uly)
								//                 + + <--to this region
								//                 +++  create
								LTIScene finalScene = new LTIScene(orgX, orgY, gridWidthFinal, gridHeightFinal, fullScene.magnification);
								// New File name organized by grid logic, easy to sort, like: grid_5_8.tiff
								String layerFinalFileName = filename + String.Format("_{0}_{1}", rowCount, colCount) + extension;
								// Pop off the viewer if user interrupt, by setting status value greater than success
								imageStage.ExportToFile(finalScene, layerFinalFileName, options.WriteWorldFile,
									flags, getInterruptStatus, CurriedActions.Curry(setProgressTiled, rowCount * colLimit + colCount, colLimit * rowLimit).Invoke, allHaveAlpha);

							}
							// Track the col index for debugging purpose
							colCount++;
						}

						// Track the row index for debugging purpose
						rowCount++;
					}
				}
				else
				{
					// Without a grid, the whole scene goes to a single file, with plain
					// fraction-to-percent progress.
					imageStage.ExportToFile(fullScene, options.FileName, options.WriteWorldFile, flags, getInterruptStatus, setProgress, allHaveAlpha);
				}
			}
			finally
			{
				foreach (var layerRecord in imageLayers)
					CMD_PrepareLayerForExport(layerRecord, false);
				if (saveBaseLayer != null)
					saveBaseLayer.IsChecked = true;
			}
		}


		/// <summary>
		/// Returns null for a null or empty list, or when the viewer cannot convert a corner. Both
		/// corners of every layer go into one geographic box, which is mapped to image pixels at
		/// magnification 1. Axis direction comes from the last layer's resolution signs: a layer at
		/// (100,500), 10x20 pixels with XRes 1 and YRes -2, reaches (110,460), and the negative
		/// YRes puts the top at y 500.
		/// </summary>
		public LTIScene GetLayersScene(List<LayerRecord> layers)
		{
			if (layers == null || layers.Count == 0)
				return null;

			LayerRecord layer = layers[0];
			double minX = layer.Image.UpperLeftX;
			double minY = layer.Image.UpperLeftY;
			double maxX = layer.Image.UpperLeftX;
			double maxY = layer.Image.UpperLeftY;
			foreach (var l in layers)
			{
				layer = l;
				double lowerRightX = layer.Image.UpperLeftX + layer.Image.Width * layer.Image.XRes;
				double lowerRightY = layer.Image.UpperLeftY + layer.Image.Height * layer.Image.YRes;
				minX = Math.Min(layer.Image.UpperLeftX, minX);
				minX = Math.Min(lowerRightX, minX);
				minY = Math.Min(layer.Image.UpperLeftY, minY);
				minY = Math.Min(lowerRightY, minY);
				maxX = Math.Max(layer.Image.UpperLeftX, maxX);
				maxX = Math.Max(lowerRightX, maxX);
				maxY = Math.Max(layer.Image.UpperLeftY, maxY);
				maxY = Math.Max(lowerRightY, maxY);
			}
			bool isPositiveXRes = layer.Image.XRes > 0;
			bool isPositiveYRes = layer.Image.YRes > 0;
			try
			{
				LTIGeomDblPoint ul = m_viewerNexus.Viewer2D.geoToImagePos(isPositiveXRes ? minX : maxX,
																	isPositiveYRes ? minY : maxY, 1.0);
				LTIGeomDblPoint lr = m_viewerNexus.Viewer2D.geoToImagePos(isPositiveXRes ? maxX : minX,
																	isPositiveYRes ? maxY : minY, 1.0);
				return new LTIScene(ul.x, ul.y, lr.x - ul.x, lr.y - ul.y, 1);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// The basemap is excluded; the result is null when no other image layers exist.
		/// </summary>
		public LTIScene GetMapScene()
		{
			List<LayerRecord> layers = new List<LayerRecord>();
			foreach (LayerRecord layer in m_dataModel.LayerManager.ZOrderedImageLayers)
			{
				if (!layer.IsBaseLayer)
					layers.Add(layer);
			}
			return GetLayersScene(layers);
		}

		/// <summary>
		/// Full-resolution size of the current view, with the zoom divided out.
		/// </summary>
		public LTIScene GetViewScene()
		{
			LTIScene scene = m_viewerNexus.Viewer2D.getScene();
			return ScaleScene(scene, 1 / scene.magnification);
		}

		public uint CMD_AddVirtualLayerRecord(string name, bool enabled)
		{
			VirtualLayerRecord layer = new VirtualLayerRecord(name);
			layer.Enabled = enabled;
            return this.CMD_AddLayer(layer).LayerId;
		}

		/// <summary>
		/// Script-facing add: the colour text is parsed, the nodata samples are copied, and the
		/// dynamic range is wrapped before the add. A failed add throws through AddedLayerId
		/// instead of returning an id.
		/// </summary>
		public uint CMD_AddFileLayerRecord(string fileName, bool readWorldFiles, string vectorColor, VectorPenStyle penStyle, bool enabled, string layerDisplayName, bool useImagePixelValues, LTISampleParams[] noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			FileLayerRecord layer = new FileLayerRecord(fileName, readWorldFiles, ParseColorTuple(vectorColor), penStyle);
			layer.Enabled = enabled;
			layer.Name = layerDisplayName;
			layer.UseImagePixelValues = useImagePixelValues;
			layer.NoDataPixelOverride = LTISampleParams.Copy(noDataPixelOverride);
            layer.DynamicRange = new LayerRecord.LayerDynamicRange(dynamicRange);
            return AddedLayerId(layer);
		}

		/// <summary>
		/// Converts the script sample list, then uses the array overload.
		/// </summary>
		public uint CMD_AddFileLayerRecord(string fileName, bool readWorldFiles, string vectorColor, VectorPenStyle penStyle, bool enabled, string layerDisplayName, bool useImagePixelValues, List<SampleParams> noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			return CMD_AddFileLayerRecord(fileName, readWorldFiles, vectorColor, penStyle, enabled, layerDisplayName, useImagePixelValues, SampleParams.Convert(noDataPixelOverride), dynamicRange);
		}

		/// <summary>
		/// Same add with no saved dynamic range.
		/// </summary>
		public uint CMD_AddFileLayerRecord(string fileName, bool readWorldFiles, string vectorColor, VectorPenStyle penStyle, bool enabled, string layerDisplayName, bool useImagePixelValues, List<SampleParams> noDataPixelOverride)
		{
			return CMD_AddFileLayerRecord(fileName, readWorldFiles, vectorColor, penStyle, enabled, layerDisplayName, useImagePixelValues, noDataPixelOverride, null);
		}


		/// <summary>
		/// Same setup as the file overload, for a server-backed layer; a failed add throws.
		/// </summary>
		public uint CMD_AddExpressServerLayerRecord(string server, string catalog, string imageName, bool isSpatialIndex, string layerDisplayName, bool enabled, bool useImagePixelValues, LTISampleParams[] noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			ExpressServerLayerRecord layer = new ExpressServerLayerRecord(server, catalog, imageName, isSpatialIndex);
			layer.Enabled = enabled;
			layer.Name = layerDisplayName;
			layer.UseImagePixelValues = useImagePixelValues;
			layer.NoDataPixelOverride = LTISampleParams.Copy(noDataPixelOverride);
			layer.DynamicRange = new LayerRecord.LayerDynamicRange(dynamicRange);
            return AddedLayerId(layer);
		}

		public uint CMD_AddExpressServerLayerRecord(string server, string catalog, string imageName, bool isSpatialIndex, string layerDisplayName, bool enabled, bool useImagePixelValues, List<SampleParams> noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			return CMD_AddExpressServerLayerRecord(server, catalog, imageName, isSpatialIndex, layerDisplayName, enabled, useImagePixelValues, SampleParams.Convert(noDataPixelOverride), dynamicRange);
		}


		public uint CMD_AddExpressServerLayerRecord(string server, string catalog, string imageName, bool isSpatialIndex, string layerDisplayName, bool enabled, bool useImagePixelValues, List<SampleParams> noDataPixelOverride)
		{
			return CMD_AddExpressServerLayerRecord(server, catalog, imageName, isSpatialIndex, layerDisplayName, enabled, useImagePixelValues, noDataPixelOverride, null);
		}


		/// <summary>
		/// The layer gets layerConnectionFailure as its error callback, so a lost connection leads
		/// to the remove-and-reconnect flow on the UI thread.
		/// </summary>
		public uint CMD_AddJPIPLayerRecord(string server, int port, string layerName, string layerDisplayName, bool enabled, bool useImagePixelValues, LTISampleParams[] noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			JPIPLayerRecord layer = new JPIPLayerRecord(server, port, layerName, layerConnectionFailure);
			layer.Enabled = enabled;
			layer.Name = layerDisplayName;
			layer.UseImagePixelValues = useImagePixelValues;
			layer.NoDataPixelOverride = LTISampleParams.Copy(noDataPixelOverride);
			layer.DynamicRange = new LayerRecord.LayerDynamicRange(dynamicRange);
			return AddedLayerId(layer);
		}

		public uint CMD_AddJPIPLayerRecord(string server, int port, string layerName, string layerDisplayName, bool enabled, bool useImagePixelValues, List<SampleParams> noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			return CMD_AddJPIPLayerRecord(server, port, layerName, layerDisplayName, enabled, useImagePixelValues, SampleParams.Convert(noDataPixelOverride), dynamicRange);
		}
		
		public uint CMD_AddJPIPLayerRecord(string server, int port, string layerName, string layerDisplayName, bool enabled, bool useImagePixelValues, List<SampleParams> noDataPixelOverride)
		{
			return CMD_AddJPIPLayerRecord(server, port, layerName, layerDisplayName, enabled, useImagePixelValues, noDataPixelOverride, null);
		}
		
		public uint CMD_AddWMSLayerRecord(string server, string userParams, string layerName, string layerDisplayName, string format, BoundingBox bbox, bool enabled,
											bool useImagePixelValues, LTISampleParams[] noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			// WMS client bbox has rotated values. Create a new image stage bbox and copy into it.
			
			BoundingBox wmsBbox = new BoundingBox(bbox.maxx, bbox.maxy, bbox.minx, bbox.miny, bbox.resx, bbox.resy, bbox.SRS);
			// WMS layer creation logic checks bbox and corrects for geocenteric coordinate systems
			WMSLayerRecord layer = new WMSLayerRecord(server, userParams, layerName, format, wmsBbox, CMD_GetViewerImageBackground());
			// The project's custom background, or null, was handed to the record above; the rest
			// matches the other script adds.
			layer.Enabled = enabled;
			layer.Name = layerDisplayName;
			layer.UseImagePixelValues = useImagePixelValues;
			layer.NoDataPixelOverride = LTISampleParams.Copy(noDataPixelOverride);
			layer.DynamicRange = new LayerRecord.LayerDynamicRange(dynamicRange);
			return AddedLayerId(layer);
		}

		public uint CMD_AddWMSLayerRecord(string server, string userParams, string layerName, string layerDisplayName, string format, BoundingBox bbox, bool enabled,
											bool useImagePixelValues, List<SampleParams> noDataPixelOverride, DynamicRangeParam dynamicRange)
		{
			return CMD_AddWMSLayerRecord(server, userParams, layerName, layerDisplayName, format, bbox, enabled, useImagePixelValues, SampleParams.Convert(noDataPixelOverride), dynamicRange);
		}

		public uint CMD_AddWMSLayerRecord(string server, string userParams, string layerName, string layerDisplayName, string format, BoundingBox bbox, bool enabled,
											bool useImagePixelValues, List<SampleParams> noDataPixelOverride)
		{
			return CMD_AddWMSLayerRecord(server, userParams, layerName, layerDisplayName, format, bbox, enabled, useImagePixelValues, noDataPixelOverride, null);
		}
		
		/// <summary>
		/// Same basemap setup as CMD_AddOSMBasemap, with server, CRS and level settings taken from
		/// the script, but it is added with the plain force-load flags and throws when the add
		/// fails.
		/// </summary>
		public uint CMD_AddOSMLayerRecord(string server, string layerName, int log2tileSize, int maxLevel, string wkt)
		{
			OSMLayerRecord osmRecord = new OSMLayerRecord(server, layerName, log2tileSize, maxLevel, wkt);
			osmRecord.IsBaseLayer = true;
			osmRecord.Copyright = "© OpenStreetMap contributors";
			osmRecord.ErrorCallback = basemapConnectionFailure;
            return AddedLayerId(osmRecord);
		}

		/// <summary>
		/// Adds the layer for the script commands, which return its id; a layer that could not be
		/// added fails the script with its name.
		/// </summary>
		private uint AddedLayerId(LayerRecord layer)
		{
			return (CMD_AddLayer(layer) ?? throw new GeoViewerException("Could not add the layer " + layer.Name)).LayerId;
		}

		/// <summary>
		/// Expects "a,r,g,b" as scRGB floats, parsed with the invariant culture. Any parse or count
		/// error gives black.
		/// </summary>
		private static Color ParseColorTuple(string argb)
		{
			Color color = Colors.Black;
			try
			{
				color = (Color)KVPDictionary.TkvpStringToValue(typeof(Color).ToString(), argb);
			}
			catch (Exception)
			{ }
			return color;
		}
	}
}
