/*
 * Lets the user pick a drawing layer and overlays its features near each panorama photo in the
 * Orbit web viewer, then keeps those overlays current while the drawing is edited. For every
 * viewer, the photo location is brought into drawing space. Entities of the chosen layer within
 * the configured distance are turned into MULTIPOINT, MULTILINESTRING and MULTIPOLYGON Z text, and
 * each kind goes to its own viewer layer named after the drawing layer plus _Point, _Line or
 * _Area. Drawing events collect the affected layer names in a static list and restart a one-second
 * timer, whose tick redraws those layers once no listed drawing command is running. The lists and
 * the timer are static, so every instance of the dialog shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using Orbit.Utils;
using System.Drawing.Imaging;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

namespace Orbit
{
	/// <summary>
	/// DialogBox to add a features layer to a vector layer
	/// </summary>
	public class AddLayer2PanoUI : System.Windows.Forms.Form
	{
		/// <summary>
		/// Designer container, disposed in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button overlayButton;
		private System.Windows.Forms.ComboBox overlayComboBox;
		private System.Windows.Forms.Label layerLabel;

		/// <summary>
		/// Shared converter that gives the drawing's CRS number and transforms points both ways.
		/// Every WKT builder turns its GetCRS result into text and compares it with the client's
		/// CRS.
		/// </summary>
		private static CRS crs = new CRS();
        /// <summary>
        /// ObjectId strings of entities already written into WKT. SelectFeaturesByBuffer skips any
        /// id found here, and both overlay methods clear it only after all viewers are handled, so
        /// an entity near two photos is sent once per call.
        /// </summary>
        private static List<String> idList = new List<string>();
        /// <summary>
        /// Layers whose viewer sublayers UpdateOverlayPanorama removed in its current run; only
        /// these are rebuilt.
        /// </summary>
        private static List<String> foundLayers = new List<string>();
		/// <summary>
		/// DXF names of the entity types the edit handlers react to, the same set the selection
		/// filter in SelectFeaturesByBuffer uses. It is filled by the constructor.
		/// </summary>
		private static List<String> whiteList = new List<string>();
        /// <summary>
        /// Drawing layers touched by edits since the last timer tick. The append, modify and erase
        /// handlers fill it, and tim_Tick empties it after the redraw.
        /// </summary>
        private static List<string> layers = new List<string>();
		/// <summary>
		/// Per-layer value of the closed-as-polygon checkbox, refreshed from Common after each
		/// overlay. A layer missing from it counts as false, because TryGetValue leaves ret false.
		/// </summary>
		private static Dictionary<String, bool> asPolygonChecked = Common.GetasPolygonChecked();
		private System.Windows.Forms.CheckBox cbClosedsAsPolygons;
        /// <summary>
        /// Selection radius from Config, compared with XY distances in drawing units. Each
        /// constructor reads it again.
        /// </summary>
        private static double distance = 0;
        /// <summary>
        /// One-shot refresh timer. The handlers restart it on each relevant edit, so a burst of
        /// edits less than a second apart gives one redraw, one second after the last edit.
        /// </summary>
        private static Timer tim = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Button removeButton;

		/// <summary>
		/// Constructor
		/// </summary>
		public AddLayer2PanoUI()
		{
			// The controls must exist before the shared state is filled and the drawing events are
			// hooked. Because distance is read from Config here, a changed setting is picked up by
			// the next dialog that is built.
			InitializeComponent();

			whiteList.Add("INSERT");
			whiteList.Add("POINT");
			whiteList.Add("LINE");
			whiteList.Add("LWPOLYLINE");
			whiteList.Add("POLYLINE");
			whiteList.Add("HATCH");
			whiteList.Add("CIRCLE");
			whiteList.Add("MPOLYGON");
            distance = Orbit.Utils.Config.GetDistance();

            tim.Interval = 1000;
            // The Tick handler is attached on each construction, and DocumentToBeDeactivated
            // detaches one instance of it again.
            tim.Tick += new EventHandler(tim_Tick);

			// The handlers go onto the drawing that is active when the dialog is built. The
			// deactivation handler later removes them from e.Document.
			Document acDoc = Application.DocumentManager.MdiActiveDocument;
			Database acCurDb = acDoc.Database;

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Drawing name: " + acDoc.Name);
			}
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Events Begin");
			}
			// These command and database handlers, and the timer's, stay after the dialog closes, so
			// edits keep driving the refresh timer. They are detached when the drawing is deactivated.
			acDoc.CommandWillStart += new CommandEventHandler(acDoc_CommandWillStart);
			acDoc.CommandEnded += new CommandEventHandler(acDoc_CommandEnded);
            acCurDb.ObjectAppended += new ObjectEventHandler(acCurDb_ObjectAppended);    
			acCurDb.ObjectModified += new ObjectEventHandler(acCurDb_ObjectModified);

			// This pair brackets a switch between drawings: DocumentToBeDeactivated cleans up the
			// drawing being left, and DocumentActivated then hands over to MyPlugin.newDoc for the
			// new one.
			Application.DocumentManager.DocumentActivated += new DocumentCollectionEventHandler(DocumentManager_DocumentActivated);
			Application.DocumentManager.DocumentToBeDeactivated += new DocumentCollectionEventHandler(DocumentManager_DocumentToBeDeactivated);

		}

		/// <summary>
		/// When deactivating the document this method removes the FOVs layer, position layer and measurements layer
		/// if it exists. It shows the login panel of the panorama client and reloads the menus.
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
		{
			// Runs before another drawing becomes active. The three custom layers are removed
			// first, then the viewer is sent to its login panel and the menus are reloaded, and
			// only after that are the handlers detached.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Doc to be deactivated!!!!");
			}
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Document: " + e.Document.Name);
			}

			Orbit.Utils.CustomLayers.RemoveFOVs();
			Orbit.Utils.CustomLayers.RemovePositionsLayer();
			Orbit.Utils.CustomLayers.RemoveMeasurementsLayer();
			Orbit.Utils.Common.OrbitPanoControl.OrbitWebClient.ShowLoginPanel();
			Application.ReloadAllMenus();

            // Each document handler detaches itself, so it runs once per dialog construction. The
            // drawing's handlers and the timer's go too; the dialog made on activation adds its own.
            Application.DocumentManager.DocumentToBeDeactivated -= DocumentManager_DocumentToBeDeactivated;
            // The handlers are removed from e.Document, the drawing being left, rather than from
            // the current MdiActiveDocument.
            e.Document.CommandWillStart -= acDoc_CommandWillStart;
            e.Document.CommandEnded -= acDoc_CommandEnded;
            e.Document.Database.ObjectAppended -= acCurDb_ObjectAppended;
            e.Document.Database.ObjectModified -= acCurDb_ObjectModified;
            tim.Tick -= tim_Tick;
		}

		/// <summary>
		/// This event happens when the document has been activated
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
		{
			// Logs the drawing that became active, detaches itself and then calls MyPlugin.newDoc.
			// The detach comes first, so any handler that call attaches stays in place.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Doc changed!!!!");
			}
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Document: " + e.Document.Name);
			}
			
			Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            MyPlugin.newDoc();
		}

        /// <summary>
        /// Restarts the update timer when a drawing command has ended while layers are overlayed.
        /// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
        private void acDoc_CommandEnded(object sender, CommandEventArgs e)
        {
			// Only the four commands listed restart the timer, and only while at least one layer
			// is overlayed. Turning Enabled off and on restarts the one-second count, so the
			// redraw waits for the latest such command. tim_Tick then skips the redraw while one
			// of the same four commands is running.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("CommandEnded Begin: " + e.GlobalCommandName);
			}

            if (Orbit.Utils.Common.orbitLayers.Count > 0)
            {
                if (e.GlobalCommandName.Equals("PLINE") || e.GlobalCommandName.Equals("LINE") || e.GlobalCommandName.Equals("GRIP_STRETCH") || e.GlobalCommandName.Equals("CIRCLE"))
                {
					if (tim.Enabled)
					{
						tim.Enabled = false;
					}

					tim.Enabled = true;
				}
            }

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("CommandEnded Ends");
			}
		}

		/// <summary>
		/// Callback method to update the overlayed features when objects are modified.
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		void acCurDb_ObjectModified(object sender, ObjectEventArgs e)
		{
			// Records the layer of a modified entity and restarts the timer. This happens only
			// when the entity is a whitelisted type on an overlayed layer and a command other than
			// OMEAS2LAYER is running; edits with no command in progress are ignored. Any exception
			// is caught and logged at debug level only.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("ObjectModified Begin");
			}

			try
			{
				if (Orbit.Utils.Common.orbitLayers.Count > 0)
				{
					Document acDoc = Application.DocumentManager.MdiActiveDocument;
					TransactionManager tm = acDoc.TransactionManager;
					// while importing the measurements object added event, but only when the project is already open
					// exclude adding the measurements layer
					if ((acDoc.CommandInProgress != "OMEAS2LAYER") &&
						(acDoc.CommandInProgress != ""))
					{
						// The entity is reopened by id for reading only; the commit changes
						// nothing and just ends the transaction.
						using (Transaction tr = tm.StartTransaction())
						{
							// The cast with as gives null for objects that are not entities, and
							// those fail the first test below.
							Entity obj = tm.GetObject(e.DBObject.ObjectId, OpenMode.ForRead) as Entity;
							if ((obj != null) && 
								(whiteList.Contains(obj.GetRXClass().DxfName)) && 
								(Orbit.Utils.Common.orbitLayers.Contains(obj.Layer)))
							{
								if (!layers.Contains(obj.Layer))
								{
									layers.Add(obj.Layer);
								}

								if (tim.Enabled)
								{
									tim.Enabled = false;
								}

								tim.Enabled = true;
							}

							tr.Commit();
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				if (Orbit.Logger.isDebugEnabled)
				{
					Orbit.Logger.log.Debug("Error in ObjectModified: " + ex.Message);
				}
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("ObjectModified Ends");
			}
		}

		/// <summary>
		/// Callback method to add new objects to the overlayed features.
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		void acCurDb_ObjectAppended(object sender, ObjectEventArgs e)
		{
			// Applies the same test as ObjectModified to newly added entities, but without a
			// try/catch, and it restarts the timer through Stop and Start instead of Enabled.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("ObjectAppended Begin");
			}

			if (Orbit.Utils.Common.orbitLayers.Count > 0)
			{
				Document acDoc = Application.DocumentManager.MdiActiveDocument;
				TransactionManager tm = acDoc.TransactionManager;
				// while importing the measurements object added event, but only when the project is already open
				// exclude adding the measurements layer
				if ((acDoc.CommandInProgress != "OMEAS2LAYER") &&
					(acDoc.CommandInProgress != ""))
				{
					using (Transaction tr = tm.StartTransaction())
					{
						// The new object is reopened by id in a fresh transaction rather than used
						// directly through e.DBObject.
						Entity obj = tm.GetObject(e.DBObject.ObjectId, OpenMode.ForRead) as Entity;
						if ((obj != null) &&
							(whiteList.Contains(obj.GetRXClass().DxfName)) &&
							(Orbit.Utils.Common.orbitLayers.Contains(obj.Layer)))
						{
							if (!layers.Contains(obj.Layer))
							{
								layers.Add(obj.Layer);
							}

							if (tim.Enabled )
							{
								tim.Stop();
							}

							tim.Start();
						}

						tr.Commit();
					}
				}
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("ObjectAppended Ends");
			}
		}

        private void tim_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot. While PLINE, LINE, CIRCLE or GRIP_STRETCH
            // is running, the redraw is skipped and layers keeps its names until the next restart,
            // which CommandEnded gives when one of those four commands ends.
            tim.Stop();
            if (!Application.DocumentManager.MdiActiveDocument.CommandInProgress.Equals("PLINE") &&
                !Application.DocumentManager.MdiActiveDocument.CommandInProgress.Equals("LINE") &&
                !Application.DocumentManager.MdiActiveDocument.CommandInProgress.Equals("CIRCLE") &&
                !Application.DocumentManager.MdiActiveDocument.CommandInProgress.Equals("GRIP_STRETCH"))
            {
                // UpdateOverlayPanorama reads the list before it is emptied on the next line.
                UpdateOverlayPanorama(layers);
                layers.Clear();
            }
        }

        /// <summary>
        /// Collects the overlayed layers of the entities about to be erased and restarts the update timer.
        /// </summary>
        /// <param name="sender">Object instance upon send the event</param>
        /// <param name="e">Event arguments. Provided by the system</param>
        private void acDoc_CommandWillStart(object sender, CommandEventArgs e)
		{
			// Runs before any command starts; OPEN is skipped. For ERASE, while layers are
			// overlayed, the layers of the preselected entities are gathered while those entities
			// still exist, and the timer is restarted so the overlays are redrawn after the erase.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("CommandWillStart Begin: " + e.GlobalCommandName);
			}
            
            if (!e.GlobalCommandName.Equals("OPEN")) 
            { 
			    ObjectId[] acSSObjIds = null;
			    if ((Orbit.Utils.Common.orbitLayers.Count > 0) &&
                    (String.Equals(e.GlobalCommandName, "ERASE", StringComparison.InvariantCultureIgnoreCase)))
			    {
				    if (Orbit.Logger.isInfoEnabled)
				    {
					    Orbit.Logger.log.Info("CommandWillStart: ERASE Command");
				    }

				    Document acDoc = Application.DocumentManager.MdiActiveDocument;
				    Editor acCurEd = acDoc.Editor;

				    // SelectImplied returns the pickfirst selection. When ERASE starts with
				    // nothing preselected, the status is not OK and acSSObjIds stays null. The
				    // loop then does not run and only the timer restart happens.
				    PromptSelectionResult objPSR = acCurEd.SelectImplied();

				    // If the prompt status is OK, objects were selected
				    if (objPSR.Status == PromptStatus.OK)
				    {
					    acSSObjIds = objPSR.Value.GetObjectIds();
				    }

				    for (int i = 0; acSSObjIds != null && i < acSSObjIds.GetLength(0); i++)
				    {
					    TransactionManager acTransMgr = Application.DocumentManager.MdiActiveDocument.TransactionManager;
					    string layer;
					    // The transaction is never committed, so leaving the using block ends it,
					    // including on continue. layer is read inside the block and used after it.
					    using (Transaction tr = acTransMgr.StartTransaction())
					    {
						    Entity obj = acSSObjIds[i].GetObject(OpenMode.ForWrite) as Entity;
						    if (obj == null)
						    {
							    continue;
						    }

						    layer = obj.Layer;
					    }

					    // Only overlayed layers are added, and each only once. For example,
					    // erasing two entities on overlayed layer A and one on layer B, which is
					    // not overlayed, adds just A.
					    if (!layers.Contains(layer))
					    {
						    if (Orbit.Utils.Common.orbitLayers.Contains(layer))
						    {
							    layers.Add(layer);
						    }
					    }
				    }

                        if (tim.Enabled)
                        {
                            tim.Enabled = false;
                        }

                        tim.Enabled = true;
			    }
            }

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("CommandWillStart Ends");
			}
		}

		/// <summary>
		/// Populates the combo with the list of layers of the drawing.
		/// </summary>
		/// <returns>True if the combobox was loaded correctly, false otherwise</returns>
		internal bool LoadCombo()
		{
			// Refills the combo from Common.GetLayerList. DataSource is detached before
			// Items.Clear because Items cannot be changed while a DataSource is bound. Any
			// exception shows ERROR 18 and makes the method return false; otherwise it returns
			// true.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Measure2LayerUI FeaturesComboBoxDropDown Begin");
			}

			Boolean ret = true;

			try
			{
				if (this.overlayComboBox.Items.Count != 0)
				{
					this.overlayComboBox.DataSource = null;
					this.overlayComboBox.Items.Clear();
				}

				this.overlayComboBox.DataSource = Common.GetLayerList();
			}
			catch (System.Exception ex)
			{
				if (Orbit.Logger.isErrorEnabled)
				{
					Orbit.Logger.log.Error("FeaturesComboBoxDropDown", ex);
				}
				MessageBox.Show(Common.AcadWindow,
					"ERROR 18: No suitable layers found. Please import to your project",
					"Orbit Mobile Mapping",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				ret = false;
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("Measure2LayerUI FeaturesComboBoxDropDown End");
			}

			return ret;
		}

		/// <summary>
		/// Callback method to add a vector layer to the panoramic viewer.
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		private void OverlayButtonClick(object sender, EventArgs e)
		{
			// SelectedIndex -1 means nothing is chosen, so a warning is shown and the dialog stays
			// open. Otherwise the combo text, which in a DropDownList is the selected item, is
			// overlayed, and DialogResult OK closes the modal dialog.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayButtonClick Begin");
			}

			if (this.overlayComboBox.SelectedIndex > -1)
			{
				OverlayPanorama(this.overlayComboBox.Text);
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(Common.AcadWindow,
					"No layer selected, please select a layer from the list.",
					"Orbit Mobile Mapping",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayButtonClick End");
			}
		}

		/// <summary>
		/// Callback method to remove a vector layer from the panoramic viewer.
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		private void RemoveButtonClick(object sender, EventArgs e)
		{
			// Uses the same selection check as OverlayButtonClick, but removes the chosen layer's
			// overlay instead of adding it.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI RemoveButtonClick Begin");
			}

			if (this.overlayComboBox.SelectedIndex > -1)
			{
				DeleteOverlay(this.overlayComboBox.Text);
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(Common.AcadWindow,
					"No layer selected, please select a layer from the list.",
					"Orbit Mobile Mapping",
					MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI RemoveButtonClick End");
			}
		}

        /// <summary>
        /// Removes an overlayed vector layer from the panoramic viewer.
        /// </summary>
        /// <param name="selectedLayer">The name of the layer</param>
		private void DeleteOverlay(String selectedLayer)
		{
			// Removes the three viewer sublayers named after the layer and drops the layer from
			// Common.orbitLayers, so the edit handlers stop reacting to it. The layer's entry in
			// asPolygonChecked is kept.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI DeleteOverlay Begin");
			}

			if (Orbit.Logger.isDebugEnabled)
			{
				Orbit.Logger.log.Debug("Selected layer was: " + selectedLayer);
			}

			OrbitWebClient client = Common.OrbitPanoControl.OrbitWebClient;
			client.RemoveLayer(selectedLayer + "_Point");
			client.RemoveLayer(selectedLayer + "_Line");
			client.RemoveLayer(selectedLayer + "_Area");
		    Common.orbitLayers.Remove(selectedLayer);

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayPanorama End");
			}
		}

		/// <summary>
		/// Add an overlayed vector layer to the panoramic viewer.
		/// </summary>
		/// <param name="selectedLayer">The name of the layer</param>
		private void OverlayPanorama(String selectedLayer)
		{
		    // Overlays one layer. The checkbox value is stored first, so SelectFeaturesByBuffer
		    // can read it through asPolygonChecked. Once the CRS is settled, the layer's three
		    // sublayers are removed and rebuilt viewer by viewer, the layer joins
		    // Common.orbitLayers once, and idList is cleared. Without a usable CRS, nothing is
		    // sent and DialogResult becomes Abort.
		    String locationCRS = null;

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayPanorama Begin");
			}

            if (Orbit.Logger.isDebugEnabled)
            {
                Orbit.Logger.log.Debug("Selected layer was: " + selectedLayer);
            }

            Common.AddasPolygonChecked(selectedLayer, this.cbClosedsAsPolygons.Checked);
            asPolygonChecked = Common.GetasPolygonChecked();

			int acadCRS = crs.GetCRS();

			if (acadCRS == -1)
			{
				try
				{
					// A drawing without a CRS (-1) borrows the location CRS of the first viewer's
					// photo. When that text is not a plain integer, the part before "+" is used,
					// so "1234+5678" gives 1234. locationCRS then also replaces the client's CRS in
					// the EPSG code sent. Text without "+" keeps acadCRS at -1 and leads to the
					// error message below.
					acadCRS = Convert.ToInt32(Common.OrbitPanoControl.OrbitWebClient.GetPanorama().
						GetViewer(Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds()[0]).GetPhoto().LocationCRS);
				}
				catch
				{
					String myWKTLocCRS = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().
							GetViewer(Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds()[0]).GetPhoto().LocationCRS;
					if (myWKTLocCRS.Contains("+"))
					{
						int pos = myWKTLocCRS.IndexOf("+");
						locationCRS = myWKTLocCRS.Substring(0, pos);
						acadCRS = Convert.ToInt32(locationCRS);
					}
				}
			}

			if (acadCRS != -1)
			{
                OrbitWebClient client = Common.OrbitPanoControl.OrbitWebClient;
                // Removing before adding makes a second overlay of the same layer replace the old
                // features. Without it, the add calls below would append to the existing
                // sublayers.
                client.RemoveLayer(selectedLayer + "_Point");
                client.RemoveLayer(selectedLayer + "_Line");
                client.RemoveLayer(selectedLayer + "_Area");
				String[] viewerIds = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds();

                foreach (String viewerId in viewerIds)
				{
					// Each viewer's photo location is the centre of the search. With two viewers,
					// features near either photo end up in the same three sublayers.
					Coordinate coordinate = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewer(viewerId).GetPhoto().Location;

					double[] photoCoordinate = new double[3];
					photoCoordinate[0] = coordinate.x;
					photoCoordinate[1] = coordinate.y;
					photoCoordinate[2] = coordinate.z;

                    // myCRS is the drawing's number as text, and orbitCRS is the client's, or
                    // locationCRS when that was derived above. A transform happens only when the
                    // two differ and the drawing's number is not negative, so "-1" skips it
                    // whatever orbitCRS is.
                    String myCRS = crs.GetCRS().ToString();
                    String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
					if (locationCRS != null)
					{
						orbitCRS = locationCRS;
					}

					// Convert CRS to AutoCAD coordinate space
					if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
					{
						photoCoordinate = crs.TransformPointOtoA(photoCoordinate);
					}

					String pointWKT, lineWKT, areaWKT;
					// The search point keeps the photo's Z, but SelectFeaturesByBuffer flattens it
					// to Z 0 before measuring.
					SelectFeaturesByBuffer(new Point3d(photoCoordinate[0], photoCoordinate[1], photoCoordinate[2]), selectedLayer, out pointWKT, out lineWKT, out areaWKT);

					// A symbol is built for each viewer and gets a point image only when this
					// viewer found points. It is used only when a sublayer has to be created.
					LegendParameters symbol = GetSymbol(selectedLayer, !String.IsNullOrEmpty(pointWKT));

					// AddWKTToWKTLayer is tried first. When it returns false, AddWKTLayer creates
					// the sublayer with the same text and the symbol, so the first viewer with
					// points creates _Point and later viewers append to it. The spatial reference
					// is sent as "EPSG:" followed by orbitCRS.
					if (!String.IsNullOrEmpty(pointWKT) && !client.AddWKTToWKTLayer(selectedLayer + "_Point", pointWKT, "EPSG:" + orbitCRS, null))
					{
                        client.AddWKTLayer(selectedLayer + "_Point", pointWKT, "EPSG:" + orbitCRS, symbol, null, null);
                    }

					if (!String.IsNullOrEmpty(lineWKT) && !client.AddWKTToWKTLayer(selectedLayer + "_Line", lineWKT, "EPSG:" + orbitCRS, null))
					{
						client.AddWKTLayer(selectedLayer + "_Line", lineWKT, "EPSG:" + orbitCRS, symbol, null, null);
					}

					if (!String.IsNullOrEmpty(areaWKT) && !client.AddWKTToWKTLayer(selectedLayer + "_Area", areaWKT, "EPSG:" + orbitCRS, null))
					{
						client.AddWKTLayer(selectedLayer + "_Area", areaWKT, "EPSG:" + orbitCRS, symbol, null, null);
					}
				}

                // The check keeps one entry per layer in the list, and the layer is added even
                // when no viewer found any feature.
                if (!Common.orbitLayers.Contains(selectedLayer))
                {
                    Common.orbitLayers.Add(selectedLayer);
                }

				// Clearing here lets the next overlay or update send the same entities again.
				idList.Clear();
			}
            else
            {
				if (Orbit.Logger.isErrorEnabled)
				{
					Orbit.Logger.log.Error("No CRS is set for the selected dataset, it is not possible to overlay the datset.");
				}
				MessageBox.Show(Common.AcadWindow,
                    "No CRS is set for the selected dataset, it is not possible to overlay the datset.",
					"Orbit Mobile Mapping",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DialogResult = DialogResult.Abort;
            }

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayPanorama End");
			}
		}
		
		/// <summary>
		/// Updates all added layers when new measurement is done.
		/// </summary>
		public void UpdateOverlays()
		{
			// Passes Common.orbitLayers itself. UpdateOverlayPanorama loops over layerList only in
			// its first loop and adds to Common.orbitLayers only in a later one, so the first loop
			// is not disturbed.
			UpdateOverlayPanorama(Common.orbitLayers);
		}

        /// <summary>
        /// Deletes all added layers.
        /// </summary>
        public void DeleteOverlays()
        {
            // ToList takes a copy because DeleteOverlay removes from Common.orbitLayers, and
            // changing a List inside its own foreach throws InvalidOperationException. Afterwards
            // all shared lists and both polygon maps are emptied, so names still pending in layers
            // are dropped too.
            foreach (var layer in Common.orbitLayers.ToList())
            {
                this.DeleteOverlay(layer);
            }

            Common.orbitLayers.Clear();
            Common.asPolygonChecked.Clear();
            asPolygonChecked.Clear();
            idList.Clear();
            foundLayers.Clear();
            layers.Clear();
        }

		/// <summary>
		/// Overlay a vector layer on the panoramas
		/// </summary>
        /// <param name="layerList">The names of the layers</param>
		public void UpdateOverlayPanorama(List<String> layerList)
		{
			// Redraws the given layers. The CRS is settled as in OverlayPanorama. Each listed
			// layer then loses its three sublayers, and only layers with at least one removal
			// reporting true are rebuilt for each viewer. A layer re-enters Common.orbitLayers
			// only when one of its sublayers has to be created. With no CRS, the error box is
			// shown and DialogResult becomes Abort, also when this runs from the timer.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("UpdateOverlayPanorama Begin");
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayPanorama Begin");
			}

            String locationCRS = null;
            int acadCRS = crs.GetCRS();

			if (acadCRS == -1)
			{
				try
				{
					acadCRS = Convert.ToInt32(Common.OrbitPanoControl.OrbitWebClient.GetPanorama().
						GetViewer(Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds()[0]).GetPhoto().LocationCRS);
				}
				catch
				{
					String myWKTLocCRS = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().
							GetViewer(Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds()[0]).GetPhoto().LocationCRS;
					if (myWKTLocCRS.Contains("+"))
					{
						int pos = myWKTLocCRS.IndexOf("+");
						locationCRS = myWKTLocCRS.Substring(0, pos);
						acadCRS = Convert.ToInt32(locationCRS);
					}
				}
			}

            if (acadCRS != -1)
            {
                OrbitWebClient client = Common.OrbitPanoControl.OrbitWebClient;
                foundLayers.Clear();

                foreach (String sLayer in layerList)
                {
                    // remove the layer's overlay first, so that it is cleaned also when there are no objects left in it
				    bool foundLayer = false;
				    // The three results are combined, so any one removal returning true is enough
				    // to mark the layer as found.
				    if (client.RemoveLayer(sLayer + "_Point"))
				    {
					    foundLayer = true;
				    }
                    
                    if (client.RemoveLayer(sLayer + "_Line"))
				    {
					    foundLayer = true;
				    }
                    
                    if (client.RemoveLayer(sLayer + "_Area"))
				    {
					    foundLayer = true;
				    }

                    // Only layers that had at least one sublayer in the viewer are redrawn.
                    // foundLayers is cleared above, so only the layers whose sublayers this run
                    // removed are processed below.
                    if ((foundLayer) && (!foundLayers.Contains(sLayer)))
                    {
                        foundLayers.Add(sLayer);
                    }
                }

                string[] viewerIds = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewerIds();

                // Viewers form the outer loop and layers the inner one, so 2 viewers and 3 found
                // layers make 6 SelectFeaturesByBuffer calls. Because idList is cleared only after
                // both loops, a feature is still sent only once.
                foreach (string viewerId in viewerIds)
                {
                    Coordinate coordinate = Common.OrbitPanoControl.OrbitWebClient.GetPanorama().GetViewer(viewerId).GetPhoto().Location;

                    double[] photoCoordinate = new double[3];
                    photoCoordinate[0] = coordinate.x;
                    photoCoordinate[1] = coordinate.y;
                    photoCoordinate[2] = coordinate.z;

                    String myCRS = crs.GetCRS().ToString();
                    String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
					if (locationCRS != null)
					{
						orbitCRS = locationCRS;
					}

					// Convert CRS to AutoCAD coordinate space
					if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
					{
						photoCoordinate = crs.TransformPointOtoA(photoCoordinate);
					}

					foreach (string layer in foundLayers)
					{
						if (Orbit.Logger.isDebugEnabled)
						{
							Orbit.Logger.log.Debug("Updating layer: " + layer);
						}

                        String pointWKT, lineWKT, areaWKT;
                        SelectFeaturesByBuffer(new Point3d(photoCoordinate[0], photoCoordinate[1], photoCoordinate[2]), layer, out pointWKT, out lineWKT, out areaWKT);

                        LegendParameters symbol = GetSymbol(layer, !String.IsNullOrEmpty(pointWKT));

                        // Unlike in OverlayPanorama, orbitLayers is touched only when
                        // AddWKTToWKTLayer returned false and the sublayer had to be created.
                        if (!String.IsNullOrEmpty(pointWKT) && !client.AddWKTToWKTLayer(layer + "_Point", pointWKT, "EPSG:" + orbitCRS, null))
                        {
                            client.AddWKTLayer(layer + "_Point", pointWKT, "EPSG:" + orbitCRS, symbol, null, null);
                            if (!Common.orbitLayers.Contains(layer))
                            {
                                Common.orbitLayers.Add(layer);
                            }
                        }

                        if (!String.IsNullOrEmpty(lineWKT) && !client.AddWKTToWKTLayer(layer + "_Line", lineWKT, "EPSG:" + orbitCRS, null))
                        {
                            client.AddWKTLayer(layer + "_Line", lineWKT, "EPSG:" + orbitCRS, symbol, null, null);
                            if (!Common.orbitLayers.Contains(layer))
                            {
                                Common.orbitLayers.Add(layer);
                            }
                        }

                        if (!String.IsNullOrEmpty(areaWKT) && !client.AddWKTToWKTLayer(layer + "_Area", areaWKT, "EPSG:" + orbitCRS, null))
                        {
                            client.AddWKTLayer(layer + "_Area", areaWKT, "EPSG:" + orbitCRS, symbol, null, null);
                            if (!Common.orbitLayers.Contains(layer))
                            {
                                Common.orbitLayers.Add(layer);
                            }
                        }
                    }
                }

                // idList is cleared only when a CRS was found; the error path leaves it as it was.
                idList.Clear();
            }
            else
            {
				if (Orbit.Logger.isErrorEnabled)
				{
					Orbit.Logger.log.Error("No CRS is set for the selected dataset, it is not possible to overlay the datset.");
				}
				MessageBox.Show(Common.AcadWindow,
                    "No CRS is set for the selected dataset, it is not possible to overlay the datset.",
					"Orbit Mobile Mapping",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.DialogResult = DialogResult.Abort;
			}

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI OverlayPanorama End");
			}
		}

        /// <summary>
        /// Creates the Well Known Text for the vector layer surrounding the point where
        /// the viewer is placed. It returns point, lines and areas
        /// </summary>
        /// <param name="origin">The coordinates of the point</param>
        /// <param name="layerName">The name of the layer</param>
        /// <param name="pointWKT">The wkt with the point values</param>
        /// <param name="lineWKT">The wkt with the line values</param>
        /// <param name="areaWKT">The wkt with the area values</param>
		private void SelectFeaturesByBuffer(Point3d origin, String layerName, out String pointWKT, out String lineWKT, out String areaWKT)
		{
			// Finds entities of layerName near origin and writes them as three WKT strings.
			// SelectAll with the layer and type filter fetches every candidate. Each one not yet
			// in idList is tested by type against distance in the XY plane, and each one that
			// passes is appended to pointWKT, lineWKT or areaWKT, with its id added to idList. An
			// empty string means no features of that kind.
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("SelectFeaturesByBuffer Begin");
			}

            // Z is set to 0 so that the later DistanceTo checks, whose points also get Z 0,
            // measure only XY distance.
            Point3d originSelection = new Point3d(origin.X, origin.Y, 0);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
			// DXF group code 8 matches the layer name, and 0 the DXF type names.
			TypedValue[] filterlist = new TypedValue[2] { new TypedValue(8, layerName),
								new TypedValue(0, "INSERT,POINT,LINE,LWPOLYLINE,POLYLINE,HATCH,CIRCLE,MPOLYGON") };
			PromptSelectionResult result = Application.DocumentManager.MdiActiveDocument.Editor.SelectAll(new SelectionFilter(filterlist));
            // The outputs start empty, so the early return on a selection error yields three empty
            // strings.
            pointWKT = "";
            lineWKT = "";
            areaWKT = "";
 
			if (result.Status == PromptStatus.Error)
			{
				if (Orbit.Logger.isWarnEnabled)
				{
					Orbit.Logger.log.Warn("Incorrect selection");
				}
				return;
			}

            // nPoint, nLine and nArea each hold the number of items already written plus one. A
            // value of 1 means the string is still empty, so no ", " separator goes in front.
            // INSERT and POINT share nPoint, so both go into the same MULTIPOINT.
            int nPoint = 1;
            int nLine = 1;
            int nArea = 1;

            if (Orbit.Logger.isDebugEnabled)
            {
                Orbit.Logger.log.Debug("Number of entities in layer \"" + layerName + "\": " + result.Value.GetObjectIds().Length);
            }

            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager tm = db.TransactionManager;

			// A single transaction covers all entities. On any exception, the error is logged and
			// the transaction aborted, but the text built before the failure is still wrapped and
			// returned, and the ids added so far stay in idList.
			using (Transaction tr = tm.StartTransaction()) 
			{
                // Begin a transaction
                try
                {
				    foreach (ObjectId objId in result.Value.GetObjectIds())
				    {
						// Ids are compared as strings.
						if (!idList.Contains(objId.ToString()))
						{
							// Get Entity from ObjectId
							Entity ent = tm.GetObject(objId, OpenMode.ForRead, true) as Entity;

							if (ent.GetRXClass().DxfName == "INSERT")
							{
								BlockReference point = ent as BlockReference;

								Point3d currentPoint = point.Position;
								Point3d currentPointScaled = new Point3d(currentPoint.X, point.Position.Y, 0);

								// With both Z values at 0, DistanceTo is plain XY distance: a
								// block at (3, 4, 9) and origin (0, 0) give 5, which passes only
								// when distance is above 5. The comparison is strict, so an entity
								// exactly at distance is left out.
								if (currentPointScaled.DistanceTo(originSelection) < distance)
								{
									if (nPoint == 1)
									{
										pointWKT = "";
									}
									else
									{
										pointWKT += ", ";
									}
									pointWKT += BuildWellKnownText(point.Position);
									idList.Add(objId.ToString());
									nPoint++;
								}
							}

							if (ent.GetRXClass().DxfName == "POINT")
							{
								DBPoint point = ent as DBPoint;

								Point3d currentPoint = point.Position;
								Point3d currentPointScaled = new Point3d(currentPoint.X, point.Position.Y, 0);

								if (currentPointScaled.DistanceTo(originSelection) < distance)
								{
									if (nPoint == 1)
									{
										pointWKT = "";
									}
									else
									{
										pointWKT += ", ";
									}
									pointWKT += BuildWellKnownText(point.Position);
									idList.Add(objId.ToString());
									nPoint++;
								}
							}
							else if (ent.GetRXClass().DxfName == "LINE")
							{
								Line line = ent as Line;

								// The line is tested by its point closest to the origin, without
								// extending it (false), so a long line passes when any part of it
								// comes within distance.
								Point3d currentPoint = line.GetClosestPointTo(originSelection, false);
								Point3d currentPointScaled = new Point3d(currentPoint.X, line.GetClosestPointTo(originSelection, false).Y, 0);

								if (currentPointScaled.DistanceTo(originSelection) < distance)
								{
									if (nLine == 1)
									{
										lineWKT = "";
									}
									else
									{
										lineWKT += ", ";
									}
									lineWKT += BuildWellKnownText(line);
									idList.Add(objId.ToString());
									nLine++;
								}
							}
							else if (ent.GetRXClass().DxfName == "LWPOLYLINE")
							{
								Polyline pol = ent as Polyline;

								Point3d currentPoint = pol.GetClosestPointTo(originSelection, false);
								Point3d currentPointScaled = new Point3d(currentPoint.X, pol.GetClosestPointTo(originSelection, false).Y, 0);

								if (currentPointScaled.DistanceTo(originSelection) < distance)
								{
									// A closed polyline on a layer whose checkbox was ticked goes
									// into areaWKT with extra parentheses, making a one-ring
									// polygon such as ((0 0 0,1 0 0,1 1 0,0 0 0)). Otherwise it
									// becomes a line.
									bool ret = false;
									asPolygonChecked.TryGetValue(layerName, out ret);

									if ((pol.Closed) && (ret != false))
									{
										if (nArea == 1)
										{
											areaWKT = "";
										}
										else
										{
											areaWKT += ", ";
										}
										areaWKT += "(" + BuildWellKnownText(pol) + ")";
										idList.Add(objId.ToString());
										nArea++;
									}
									else
									{
										if (nLine == 1)
										{
											lineWKT = "";
										}
										else
										{
											lineWKT += ", ";
										}
										lineWKT += BuildWellKnownText(pol);
										idList.Add(objId.ToString());
										nLine++;
									}
								}
							}
							else if (ent.GetRXClass().DxfName == "POLYLINE")
							{
								// A 3D polyline, or an old-style 2D one, which has the same DXF name.
								Curve pol = ent as Curve;

								Point3d currentPoint = pol.GetClosestPointTo(originSelection, false);
								Point3d currentPointScaled = new Point3d(currentPoint.X, pol.GetClosestPointTo(originSelection, false).Y, 0);

								if (currentPointScaled.DistanceTo(originSelection) < distance)
								{
									bool ret = false;
									asPolygonChecked.TryGetValue(layerName, out ret);

									if ((pol.Closed) && (ret != false))
									{
										if (nArea == 1)
										{
											areaWKT = "";
										}
										else
										{
											areaWKT += ", ";
										}
										areaWKT += "(" + BuildWellKnownText(pol, tr) + ")";
										idList.Add(objId.ToString());
										nArea++;
									}
									else
									{
										if (nLine == 1)
										{
											lineWKT = "";
										}
										else
										{
											lineWKT += ", ";
										}
										lineWKT += BuildWellKnownText(pol, tr);
										idList.Add(objId.ToString());
										nLine++;
									}
								}
							}
							else if (ent.GetRXClass().DxfName == "HATCH")
							{
								Point2d currentPoint = new Point2d(originSelection.X, originSelection.Y);
								Hatch poly = ent as Hatch;

								// Only the first loop is tested, by the distance to each of its
								// edges. A polyline loop has no Curves: its edges run between its
								// vertices, bulges dropped as in the text built for it.
								HatchLoop loop = poly.GetLoopAt(0);
								Curve2dCollection edges = loop.Curves;
								if (edges == null)
								{
									edges = new Curve2dCollection();
									for (int i = 0; i < loop.Polyline.Count; i++)
									{
										edges.Add(new LineSegment2d(loop.Polyline[i].Vertex, loop.Polyline[(i + 1) % loop.Polyline.Count].Vertex));
									}
								}
								foreach (Curve2d segment in edges)
								{
									if (segment.GetDistanceTo(currentPoint) < distance)
									{
										if (nArea == 1)
										{
											areaWKT = "";
										}
										else
										{
											areaWKT += ", ";
										}
										// No parentheses are added here because the hatch builder
										// already returns ((outer),(hole)...). The break keeps
										// each hatch to one entry.
										areaWKT += BuildWellKnownText(poly);
										idList.Add(objId.ToString());
										nArea++;
										break;
									}
								}
							}
							else if (ent.GetRXClass().DxfName == "CIRCLE")
							{
								Circle ccl = ent as Circle;

								// The circle is tested by its centre, not its rim, so a large
								// circle whose edge passes the photo is left out unless its centre
								// lies within distance.
								Point3d currentPoint = ccl.Center;
								Point3d currentPointScaled = new Point3d(currentPoint.X, ccl.Center.Y, 0);

								if (currentPointScaled.DistanceTo(originSelection) < distance)
								{
									bool ret = false;
									asPolygonChecked.TryGetValue(layerName, out ret);

									// A Circle reports Closed as true, so here the checkbox alone
									// decides between area and line.
									if ((ret) && ccl.Closed)
									{
										if (nArea == 1)
										{
											areaWKT = "";
										}
										else
										{
											areaWKT += ", ";
										}
										areaWKT += "(" + BuildWellKnownText(ccl) + ")";
										idList.Add(objId.ToString());
										nArea++;
									}
									else
									{
										if (nLine == 1)
										{
											lineWKT = "";
										}
										else
										{
											lineWKT += ", ";
										}
										lineWKT += BuildWellKnownText(ccl);
										idList.Add(objId.ToString());
										nLine++;
									}
								}
							}
							else if (ent.GetRXClass().DxfName == "MPOLYGON")
							{
								MPolygon mpol = ent as MPolygon;

								MPolygonLoop loop = mpol.GetMPolygonLoopAt(0);
								// Only the vertices of the first loop are tested, not points along
								// its edges, so a polygon whose edge passes near the origin
								// between two far vertices is not found.
								for (int i = 0; i < loop.Count; i++)
								{
									var p = loop[i].Vertex;
									var currentPoint = new Point2d(p.X, loop[i].Vertex.Y);

									if (currentPoint.GetDistanceTo(new Point2d(originSelection.X, originSelection.Y)) < distance)
									{
										if (nArea == 1)
										{
											areaWKT = "";
										}
										else
										{
											areaWKT += ", ";
										}
										areaWKT += "(" + BuildWellKnownText(mpol) + ")";
										idList.Add(objId.ToString());
										nArea++;
										// MPolygon builds polygons with the adittion of new closing paths. So, no need
										// to continue.
										break;
									}
								}
							}
						}
				    }

				    tr.Commit();
				}
				catch (System.Exception ex)
                {
                    if (Orbit.Logger.isErrorEnabled)
                    {
                        Orbit.Logger.log.Error("SelectFeaturesByBuffer", ex);
                    }
                    tr.Abort();
                }
			}

            // Each wrapper is added only to non-empty text. For example, two points become
            // MULTIPOINT Z((1 2 3), (4 5 6)).
            if (!String.IsNullOrEmpty(pointWKT))
            {
                pointWKT = "MULTIPOINT Z(" + pointWKT + ")";
            }

            if (!String.IsNullOrEmpty(lineWKT))
            {
                lineWKT = "MULTILINESTRING Z(" + lineWKT + ")";
            }

            if (!String.IsNullOrEmpty(areaWKT))
            {
                areaWKT = "MULTIPOLYGON Z(" + areaWKT + ")";
            }

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("SelectFeaturesByBuffer End");
			}
		}

		/// <summary>
		/// Builds the well-known text for a point.
		/// </summary>
		/// <param name="point">The coordinates of the point</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(Point3d point)
		{
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI BuildWellKnownText(point) Begin");
			}

			// Turns a drawing point into "(x y z)". TransformPointAtoO converts it when the two
			// CRS texts differ and the drawing's number is not negative. The client CRS is read
			// from OrbitWebClient here, not from the locationCRS the callers may use.
			double[] pCoord = new double[3];
			pCoord[0] = point.X;
			pCoord[1] = point.Y;
			pCoord[2] = point.Z;

			String myCRS = crs.GetCRS().ToString();
			String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();

			if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
			{
				pCoord = crs.TransformPointAtoO(pCoord);
			}

			return CoordinatesPoint(String.Format("({0} {1} {2})", pCoord[0], pCoord[1], pCoord[2]));
		}

		/// <summary>
		/// Builds the well-known text for a line.
		/// </summary>
		/// <param name="line">The line descriptor</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(Line line)
		{
			double[] aPoint = new double[3];
			aPoint[0] = line.StartPoint.X;
			aPoint[1] = line.StartPoint.Y;
			aPoint[2] = line.StartPoint.Z;

			double[] bPoint = new double[3];
			bPoint[0] = line.EndPoint.X;
			bPoint[1] = line.EndPoint.Y;
			bPoint[2] = line.EndPoint.Z;

			String myCRS = crs.GetCRS().ToString();
			String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();

			if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
			{
				aPoint = crs.TransformPointAtoO(aPoint);
				bPoint = crs.TransformPointAtoO(bPoint);
			}

			// Each point's text goes through CoordinatesPoint on its own, and the "," between the
			// points is added afterwards, so the comma replacement cannot turn it into a dot. With
			// a comma culture, (1,5 2 0) and (3 4 0) give (1.5 2 0,3 4 0).
			String lineWKT = CoordinatesPoint(String.Format("({0} {1} {2}", aPoint[0], aPoint[1], aPoint[2]));
			lineWKT += ",";
			lineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", bPoint[0], bPoint[1], bPoint[2]));
			lineWKT += ")";

			return lineWKT;
		}

		/// <summary>
		/// Builds the well-known text for a circle.
		/// </summary>
		/// <param name="ccl">The circle descriptor</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(Circle ccl)
		{
			String circleWKT = "";

			// Samples the circle every 12 degrees from 0 through 360, which gives 31 points and 30
			// segments. The point at 360 falls on the point at 0, up to rounding, so the ring
			// closes. Every point except the last is followed by a comma.
			for (int i = 0; i <= 360; i += 12)
			{
				double[] point = new double[3];
				// Points are computed in the XY plane at the centre's Z; the circle's normal is
				// not used.
				point[0] = ccl.Center.X + ccl.Radius * Math.Cos(i * (Math.PI / 180));
				point[1] = ccl.Center.Y + ccl.Radius * Math.Sin(i * (Math.PI / 180));
				point[2] = ccl.Center.Z;

				String myCRS = crs.GetCRS().ToString();
				String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();

				if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
				{
					point = crs.TransformPointAtoO(point);
				}

				circleWKT += CoordinatesPoint(String.Format("{0} {1} {2}", point[0], point[1], point[2]));

				if (i < 360)
				{
					circleWKT += ",";
				}
			}

			circleWKT = "(" + circleWKT + ")";

			return circleWKT;
		}

		/// <summary>
		/// Builds the well-known text for a polyline.
		/// </summary>
		/// <param name="polyline">The line descriptor</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(Polyline polyline)
		{
			double[] aPoint = new double[3];
			// The vertices, 0 to NumberOfVertices minus 1, are read with GetPoint3dAt. Bulges are
			// not followed, so arc segments become straight ones.
			aPoint[0] = polyline.GetPoint3dAt(0).X;
			aPoint[1] = polyline.GetPoint3dAt(0).Y;
			aPoint[2] = polyline.GetPoint3dAt(0).Z;

			String myCRS = crs.GetCRS().ToString();
			String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();

			if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
			{
				aPoint = crs.TransformPointAtoO(aPoint);
			}

			String lineWKT = CoordinatesPoint(String.Format("{0} {1} {2}", aPoint[0], aPoint[1], aPoint[2]));

			String firstVertex = lineWKT;

			for (int i = 1; i < polyline.NumberOfVertices; i++)
			{
				aPoint[0] = polyline.GetPoint3dAt(i).X;
				aPoint[1] = polyline.GetPoint3dAt(i).Y;
				aPoint[2] = polyline.GetPoint3dAt(i).Z;

				if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
				{
					aPoint = crs.TransformPointAtoO(aPoint);
				}
				lineWKT += ",";
				lineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", aPoint[0], aPoint[1], aPoint[2]));
			}

			// The ring is closed by repeating the first vertex text, but only for closed polylines
			// whose text does not already end with it. A closed square with four vertices
			// therefore gets a fifth entry equal to the first.
			if ((!lineWKT.EndsWith(firstVertex)) && (polyline.Closed))
			{
                lineWKT = lineWKT + "," + firstVertex;
			}

            lineWKT = "(" + lineWKT + ")";

			return lineWKT;
		}

		/// <summary>
		/// Builds the well-known text for a 3D polyline or an old-style 2D polyline.
		/// </summary>
		/// <param name="polyline">The line descriptor</param>
		/// <param name="tr">Current transaction</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(Curve polyline, Transaction tr)
		{
			String polylineWKT = "";
			String firstVertex = "";

			String myCRS = crs.GetCRS().ToString();
			String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
			double[] aPoint = new double[3];

			// The vertices of a 3D or 2D polyline are separate objects and are opened through the
			// caller's transaction. A 2D vertex lies in its polyline's plane, which places it.
			foreach (ObjectId id in (System.Collections.IEnumerable)polyline)
			{
				Entity vertexObject = (Entity)tr.GetObject(id, OpenMode.ForRead);
				Point3d vertex = (vertexObject is Vertex2d) ? ((Polyline2d)polyline).VertexPosition((Vertex2d)vertexObject) : ((PolylineVertex3d)vertexObject).Position;

				// An empty polylineWKT marks the first vertex, whose text is kept as firstVertex
				// for closing the ring.
				if (String.IsNullOrEmpty(polylineWKT))
				{
					aPoint[0] = vertex.X;
					aPoint[1] = vertex.Y;
					aPoint[2] = vertex.Z;

					if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
					{
						aPoint = crs.TransformPointAtoO(aPoint);
					}
					polylineWKT = CoordinatesPoint(String.Format("{0} {1} {2}", aPoint[0], aPoint[1], aPoint[2]));
					firstVertex = polylineWKT;
				}
				else
				{
					aPoint[0] = vertex.X;
					aPoint[1] = vertex.Y;
					aPoint[2] = vertex.Z;

					if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
					{
						aPoint = crs.TransformPointAtoO(aPoint);
					}
					polylineWKT += ",";
					polylineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", aPoint[0], aPoint[1], aPoint[2]));
				}
			}

            if ((!polylineWKT.EndsWith(firstVertex)) && (polyline.Closed))
			{
                polylineWKT = polylineWKT + "," + firstVertex;
			}

			return "(" + polylineWKT + ")";
		}

		/// <summary>
		/// Builds the well-known text for a polygon.
		/// </summary>
		/// <param name="polygon">The hatch descriptor</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(Hatch polygon)
		{
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI BuildWellKnownText(polygon) Begin");
			}

			String myCRS = crs.GetCRS().ToString();
			String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
			double[] pCoord = new double[3];
			String polylineWKT = "";
			String firstVertex = "";

            // Loop 0 is the outer ring. For an edge loop, each edge's start point is used, so arcs
            // and splines reduce to their start points; for a polyline loop, the vertex list is
            // used. Z is the hatch elevation in every branch.
            if (polygon.GetLoopAt(0).Curves != null)
            {
                for (int i = 0; i < polygon.GetLoopAt(0).Curves.Count; i++)
                {
                    if (String.IsNullOrEmpty(polylineWKT))
                    {
                        pCoord[0] = polygon.GetLoopAt(0).Curves[i].StartPoint.X;
                        pCoord[1] = polygon.GetLoopAt(0).Curves[i].StartPoint.Y;
                        pCoord[2] = polygon.Elevation;

                        if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
                        {
                            pCoord = crs.TransformPointAtoO(pCoord);
                        }
                        polylineWKT = CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
                        firstVertex = polylineWKT;
                    }
                    else
                    {
                        pCoord[0] = polygon.GetLoopAt(0).Curves[i].StartPoint.X;
                        pCoord[1] = polygon.GetLoopAt(0).Curves[i].StartPoint.Y;
                        pCoord[2] = polygon.Elevation;

                        if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
                        {
                            pCoord = crs.TransformPointAtoO(pCoord);
                        }
                        polylineWKT += ",";
                        polylineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
                    }
                }
            }
            else 
            {
                BulgeVertexCollection points = polygon.GetLoopAt(0).Polyline;

                foreach (BulgeVertex point in points)
                {
                    if (String.IsNullOrEmpty(polylineWKT))
                    {
                        pCoord[0] = point.Vertex.X;
                        pCoord[1] = point.Vertex.Y;
                        pCoord[2] = polygon.Elevation;

                        if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
                        {
                            pCoord = crs.TransformPointAtoO(pCoord);
                        }
                        polylineWKT = CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
                        firstVertex = polylineWKT;
                    }
                    else
                    {
                        pCoord[0] = point.Vertex.X;
                        pCoord[1] = point.Vertex.Y;
                        pCoord[2] = polygon.Elevation;

                        if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
                        {
                            pCoord = crs.TransformPointAtoO(pCoord);
                        }
                        polylineWKT += ",";
                        polylineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
                    }
                }
            }

			// Close the ring unless it already ends with its first vertex
			if (!polylineWKT.EndsWith(firstVertex))
			{
				polylineWKT += "," + firstVertex;
			}

			polylineWKT = "(" + polylineWKT + ")";

            // for each hole
            for (int i = 1; i < polygon.NumberOfLoops; i++)
            {
                polylineWKT += ",(";

                if (polygon.GetLoopAt(i).Curves != null)
                {
                    for (int j = 0; j < polygon.GetLoopAt(i).Curves.Count; j++)
                    {
                        pCoord[0] = polygon.GetLoopAt(i).Curves[j].StartPoint.X;
                        pCoord[1] = polygon.GetLoopAt(i).Curves[j].StartPoint.Y;
                        pCoord[2] = polygon.Elevation;

                        if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
                        {
                            pCoord = crs.TransformPointAtoO(pCoord);
                        }
                        polylineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
                        polylineWKT += ",";
                    }
                }
                else if (polygon.GetLoopAt(i).LoopType.ToString().IndexOf(HatchLoopTypes.Polyline.ToString(), StringComparison.CurrentCulture) >= 0)
                { 
                    var points = polygon.GetLoopAt(i).Polyline;

                    foreach (BulgeVertex point in points)
                    {
                        pCoord[0] = point.Vertex.X;
                        pCoord[1] = point.Vertex.Y;
                        pCoord[2] = polygon.Elevation;

                        if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
                        {
                            pCoord = crs.TransformPointAtoO(pCoord);
                        }
                        polylineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
                        polylineWKT += ",";
                    }
                }
                polylineWKT = polylineWKT.Substring(0, polylineWKT.Length - 1);
                // Close the hole ring with its first vertex, as the outer ring is closed
                String holeFirstVertex = polylineWKT.Substring(polylineWKT.LastIndexOf(",(") + 2).Split(',')[0];
                if (!polylineWKT.EndsWith(holeFirstVertex))
                {
                    polylineWKT += "," + holeFirstVertex;
                }
                polylineWKT += ")";
            }

			// The final form is ((outer),(hole1),...), a single polygon inside the MULTIPOLYGON.
			return "(" + polylineWKT + ")";
		}

		/// <summary>
		/// Builds the well-known text for a multiple polygon, using its first loop.
		/// </summary>
		/// <param name="mpol">The multiple polygon descriptor</param>
		/// <returns>The WKT of the graphic element</returns>
		private String BuildWellKnownText(MPolygon mpol)
		{
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI BuildWellKnownText(polygon) Begin");
			}

			String myCRS = crs.GetCRS().ToString();
			String orbitCRS = Common.OrbitPanoControl.OrbitWebClient.GetCRS();
			double[] pCoord = new double[3];
			String polylineWKT = "";
			String firstVertex = "";

			MPolygonLoop mploop = mpol.GetMPolygonLoopAt(0);

			// An empty first loop yields "()", because EndsWith on an empty firstVertex is true.
			if (mpol.GetMPolygonLoopAt(0).Count > 0)
			{
				for (int i = 0; i < mpol.GetMPolygonLoopAt(0).Count; i++)
				{
					if (String.IsNullOrEmpty(polylineWKT))
					{
						pCoord[0] = mploop[i].Vertex.X;
						pCoord[1] = mploop[i].Vertex.Y;
						// MPolygon vertices are 2D, so each one takes the MPolygon's elevation as
						// its Z.
						pCoord[2] = mpol.Elevation;

						if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
						{
							pCoord = crs.TransformPointAtoO(pCoord);
						}
						polylineWKT = CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
						firstVertex = polylineWKT;
					}
					else
					{
						pCoord[0] = mploop[i].Vertex.X;
						pCoord[1] = mploop[i].Vertex.Y;
						pCoord[2] = mpol.Elevation;

						if ((orbitCRS != myCRS) && (Convert.ToInt32(myCRS) > -1))
						{
							pCoord = crs.TransformPointAtoO(pCoord);
						}
						polylineWKT += ",";
						polylineWKT += CoordinatesPoint(String.Format("{0} {1} {2}", pCoord[0], pCoord[1], pCoord[2]));
					}
				}
			}

			// Close the ring unless it already ends with its first vertex
			if (!polylineWKT.EndsWith(firstVertex))
			{
				polylineWKT += "," + firstVertex;
			}

			return "(" + polylineWKT + ")";
		}

		/// <summary>
		/// Builds a symbol with the entities color
		/// </summary>
		/// <param name="layerName">The name of the layer</param>
		/// <param name="generatePoint">Used only when the layer contains point, and the symbol will be build </param>
		/// <returns>The legend parameters of the layer</returns>
		private LegendParameters GetSymbol(String layerName, Boolean generatePoint)
		{
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI GetSymbol Begin");
			}

			// The fill and line colour come from the layer's colour, not from the entities. ACI
			// colours go through EntityColor.LookUpRgb, true colours are taken as RGB, and any
			// other colour method leaves black. The text form is R.G.B, so pure red gives 255.0.0.
			LegendParameters legendParams = new LegendParameters();

			LayerTableRecord layerProperties = GetLayer(layerName);
			
			System.Drawing.Color acColor = System.Drawing.Color.Black;
			
			if (layerProperties.Color.ColorMethod == ColorMethod.ByAci)
			{
				acColor = System.Drawing.Color.FromArgb(EntityColor.LookUpRgb((byte)layerProperties.Color.ColorIndex));
			}
			else if (layerProperties.Color.ColorMethod == ColorMethod.ByColor)
			{
				acColor = System.Drawing.Color.FromArgb(layerProperties.Color.Red, layerProperties.Color.Green, layerProperties.Color.Blue);
			}

			String colorText = String.Format("{0}.{1}.{2}", acColor.R, acColor.G, acColor.B);
			legendParams.SetFillColor(colorText);
			legendParams.SetLineColor(colorText);

            if (generatePoint)
            {
                // PDSIZE is used as the dot diameter in pixels. Math.Abs makes a negative value
                // positive, and 0 falls back to 10. The dot is centred in a 32 by 32 bitmap: size
                // 10 gives a rectangle at (11, 11), because 10 / 2 is the integer 5.
                Int32 pointSize = Math.Abs(Convert.ToInt32(Application.GetSystemVariable("PDSIZE")));

                if (pointSize == 0)
                {
                    pointSize = 10;
                }

                System.Drawing.Image bmp = new Bitmap(32, 32);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
                System.Drawing.Rectangle acRec = new System.Drawing.Rectangle(16 - pointSize / 2, 16 - pointSize / 2, pointSize, pointSize);
                System.Drawing.Brush myBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(acColor.R, acColor.G, acColor.B));

                g.FillEllipse(myBrush, acRec);
                myBrush.Dispose();

                // The PNG is written to the folder named by the temp environment variable under a
                // new Guid name, so each call writes a new file. Its path becomes the symbol URL.
                String path =  System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("temp"), Guid.NewGuid().ToString() + ".png");
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);

                g.Dispose();
                bmp.Dispose();
                legendParams.SetSymbolURL(path);
                legendParams.SetSymbolVisibility(true);
             }

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI GetSymbol End");
			}

			return legendParams;
		}




        /// <summary>
        /// Get an specific layer.
        /// </summary>
        /// <param name="layerName">The name of the layer</param>
        /// <returns>The LayerTableRecord object</returns>
        public LayerTableRecord GetLayer(string layerName)
        {
            if (Orbit.Logger.isInfoEnabled)
            {
                Orbit.Logger.log.Info("GetLayer Begin");
            }

            // Has is checked first; then the table is walked, names are compared ignoring case,
            // and the first match is cloned. The document lock is held throughout because the
            // table and records are opened for write, which needs the lock when no command holds
            // it, as during a timer tick.
            LayerTableRecord foundLayer = null;
            Document acadDocument = Application.DocumentManager.MdiActiveDocument;
            TransactionManager tm = acadDocument.TransactionManager;
            Database database = acadDocument.Database;

            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction tr = database.TransactionManager.StartTransaction())
                {
                    try
                    {
                        LayerTable layerTable = (LayerTable)tm.GetObject(database.LayerTableId, OpenMode.ForWrite, false);
                        LayerTableRecord layerTableRecord = null;

                        if (!layerTable.Has(layerName))
                        {
                            if (Orbit.Logger.isDebugEnabled)
                            {
                                Orbit.Logger.log.Debug("Layer does not exist");
                            }
                        }
                        else
                        {
                            foreach (ObjectId layerId in layerTable)
                            {
                                // Each record is opened for write, including erased records and
                                // those on locked layers, which is what the last two true
                                // arguments allow.
                                layerTableRecord = (LayerTableRecord)tr.GetObject(
                                    layerId.GetObject(OpenMode.ForWrite, true).ObjectId,
                                    OpenMode.ForWrite,
                                    true,
                                    true);

                                if (layerTableRecord.Name.Equals(layerName, System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    foundLayer = (LayerTableRecord)layerTableRecord.Clone();
                                    break;
                                }
                            }
                        }

                        // Nothing is changed, so the transaction is aborted. It closes the record,
                        // so a copy is returned. The method returns null when the layer is missing
                        // or an error occurs.
                        tr.Abort();
                    }
                    catch (System.Exception ex)
                    {
                        if (Orbit.Logger.isErrorEnabled)
                        {
                            Orbit.Logger.log.Error(ex.Message, ex);
                        }
                    }
                }
            }

			if (Orbit.Logger.isInfoEnabled)
            {
                Orbit.Logger.log.Info("GetLayer End");
            }
            return foundLayer;
        }

		/// <summary>
		/// Replace the comma to dot in all numbers that are in the string.
		/// </summary>
		/// <param name="wkt">The Well-known text containing the coordinates</param>
		/// <returns>The well-known text with the right formatted coordinates</returns>
		static private String CoordinatesPoint(String wkt)
		{
			// Every comma becomes a dot, so callers pass the text of one point only and add their
			// separators afterwards. For example, "12,5 7,25 0" becomes "12.5 7.25 0".
			wkt = wkt.Replace(",", ".");
			return wkt;
		}

		/// <summary>
		/// Cancels this dialog box.
		/// </summary>
		/// <param name="sender">Object instance upon send the event</param>
		/// <param name="e">Event arguments. Provided by the system</param>
		private void CancelButtonClick(object sender, EventArgs e)
		{
			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI CancelButtonClick Begin");
			}

			// Setting DialogResult closes the modal dialog. The button's own DialogResult is
			// already Cancel, so this repeats it.
			DialogResult = DialogResult.Cancel;

			if (Orbit.Logger.isInfoEnabled)
			{
				Orbit.Logger.log.Info("AddLayer2PanoUI CancelButtonClick End");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer components are disposed, and only on an explicit dispose. The
			// static timer and the drawing event handlers are left untouched here.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initialize the controls on this form.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddLayer2PanoUI));
			this.cancelButton = new System.Windows.Forms.Button();
			this.overlayButton = new System.Windows.Forms.Button();
			this.overlayComboBox = new System.Windows.Forms.ComboBox();
			this.layerLabel = new System.Windows.Forms.Label();
			this.cbClosedsAsPolygons = new System.Windows.Forms.CheckBox();
			this.removeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cancelButton.Location = new System.Drawing.Point(428, 46);
			this.cancelButton.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(68, 27);
			this.cancelButton.TabIndex = 9;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
			// 
			// overlayButton
			// 
			this.overlayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.overlayButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.overlayButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.overlayButton.Location = new System.Drawing.Point(344, 46);
			this.overlayButton.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
			this.overlayButton.Name = "overlayButton";
			this.overlayButton.Size = new System.Drawing.Size(78, 27);
			this.overlayButton.TabIndex = 8;
			this.overlayButton.Text = "Overlay";
			this.overlayButton.UseVisualStyleBackColor = true;
			this.overlayButton.Click += new System.EventHandler(this.OverlayButtonClick);
			// 
			// overlayComboBox
			// 
			this.overlayComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.overlayComboBox.FormattingEnabled = true;
			this.overlayComboBox.Location = new System.Drawing.Point(218, 12);
			this.overlayComboBox.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
			this.overlayComboBox.Name = "overlayComboBox";
			this.overlayComboBox.Size = new System.Drawing.Size(272, 21);
			this.overlayComboBox.TabIndex = 7;
			// 
			// layerLabel
			// 
			this.layerLabel.AutoSize = true;
			this.layerLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.layerLabel.Location = new System.Drawing.Point(5, 14);
			this.layerLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.layerLabel.Name = "layerLabel";
			this.layerLabel.Size = new System.Drawing.Size(158, 13);
			this.layerLabel.TabIndex = 6;
			this.layerLabel.Text = "Choose feature layer from TOC";
			// 
			// cbClosedsAsPolygons
			// 
			this.cbClosedsAsPolygons.AutoSize = true;
			this.cbClosedsAsPolygons.Location = new System.Drawing.Point(8, 37);
			this.cbClosedsAsPolygons.Name = "cbClosedsAsPolygons";
			this.cbClosedsAsPolygons.Size = new System.Drawing.Size(189, 17);
			this.cbClosedsAsPolygons.TabIndex = 10;
			this.cbClosedsAsPolygons.Text = "Treat closed polylines as polygons";
			this.cbClosedsAsPolygons.UseVisualStyleBackColor = true;
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.removeButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.removeButton.Location = new System.Drawing.Point(261, 46);
			this.removeButton.Margin = new System.Windows.Forms.Padding(2, 1, 2, 1);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(78, 27);
			this.removeButton.TabIndex = 11;
			this.removeButton.Text = "Remove";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// AddLayer2PanoUI
			// 
			this.AcceptButton = this.overlayButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(501, 84);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.overlayButton);
			this.Controls.Add(this.overlayComboBox);
			this.Controls.Add(this.layerLabel);
			this.Controls.Add(this.cbClosedsAsPolygons);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddLayer2PanoUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add feature layer to Panorama viewer";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
