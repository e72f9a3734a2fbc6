/*
 * Implements a Revit dynamic model updater that pushes configured parameter values across all
 * elements connected in a conduit run when conduits or conduit fittings change. The constructor
 * registers the updater with the document under a fixed GUID, replacing any earlier registration.
 * It adds triggers only when the AutoSyncRunData setting is on. RegisterTriggers watches geometry
 * changes on conduits and fittings, plus changes to each non-identifier data parameter found on a
 * sample conduit. Execute then has RunDataManager collect the connected elements, read the
 * configurable values and write them back, handling each conduit run once per call.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using UTL_Helper_v3;
using Calrerel.ConduitStudio.Revit.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
	public class ParameterUpdater : IUpdater
	{
		private AddInId m_appId;

		private UpdaterId m_updaterId;

		public ParameterUpdater(Document doc, AddInId id)
		{
			this.m_appId = id;
			// The GUID is fixed, so every session and document produce the same updater id, which
			// lets RegisterUpdater find and replace an earlier registration.
			this.m_updaterId = new UpdaterId(this.m_appId, new Guid("8F3D462F-1E0E-46F3-BCAD-0A63FC45E9D8"));
            this.RegisterUpdater(doc);
            if (LFTSettings.lftSettings.AutoSyncRunData)
                this.RegisterTriggers(doc);
		}

        public void RegisterUpdater(Document doc)
		{
			// Registering an id that is already registered for this document would fail, so the
			// old registration and its triggers are removed first.
			if (UpdaterRegistry.IsUpdaterRegistered(this.m_updaterId, doc))
			{
				UpdaterRegistry.RemoveAllTriggers(this.m_updaterId);
				UpdaterRegistry.UnregisterUpdater(this.m_updaterId, doc);
			}
			UpdaterRegistry.RegisterUpdater(this, doc);
		}

		public void UnregisterTriggers()
		{
			// Only the triggers are removed; the updater stays registered, so RegisterTriggers can
			// attach triggers again later.
			if (this.m_updaterId != null && UpdaterRegistry.IsUpdaterRegistered(this.m_updaterId))
			{
				try
				{
					UpdaterRegistry.RemoveAllTriggers(this.m_updaterId);
				}
				catch (Exception ex)
				{
					LFTRibbon.Logger.Error(ex, "Failed To Remove Data Updater Triggers || " + ex.Message + "?");
				}
			}
		}

		public void RegisterTriggers(Document doc)
		{
            if (!LFTSettings.lftSettings.AutoSyncRunData)
				return;
            if (this.m_updaterId != null)
            {
                bool added = UpdaterRegistry.IsUpdaterRegistered(this.m_updaterId);
                if (added)
                {
                    try
                    {
                        // Clearing first keeps repeated calls from stacking duplicate triggers on
                        // the same id.
                        UpdaterRegistry.RemoveAllTriggers(this.m_updaterId);
                        ElementFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Conduit);
                        UpdaterRegistry.AddTrigger(this.m_updaterId, categoryFilter, 
                            Autodesk.Revit.DB.Element.GetChangeTypeGeometry());
                        categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_ConduitFitting);
                        UpdaterRegistry.AddTrigger(this.m_updaterId, categoryFilter,
                            Autodesk.Revit.DB.Element.GetChangeTypeGeometry());
                        // Parameters are resolved from a sample conduit instance. The break at the
                        // end of the loop means only the first conduit returned is used, and a
                        // model with no conduits gets no parameter triggers.
                        FilteredElementCollector collector = new FilteredElementCollector(doc);
                        collector.OfCategory(BuiltInCategory.OST_Conduit).WhereElementIsNotElementType();
                        foreach (Element item in collector)
                        {
                            try
                            {
                                ElementFilter multiCategoryFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
                                {
                                    BuiltInCategory.OST_Conduit,
                                    BuiltInCategory.OST_ConduitFitting
                                });
                                List<DataParameter> dataParameters = LFTSettings.lftSettings.dataParameters;
                                // Parameters flagged as identifier get no trigger; only the other
                                // configured data parameters fire the updater.
                                Func<DataParameter, bool> predicate = parameter => !parameter.identifier;
                                foreach (DataParameter dataParameter in System.Linq.Enumerable.Where<DataParameter>(dataParameters, predicate))
                                {
                                    // Looks the configured parameter up on the sample conduit; a
                                    // null result skips that parameter without adding a trigger.
                                    Parameter param = Tools.ConduitTools.GetParameter(item, dataParameter.dataParameter,
                                        BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                                    if (param != null)
                                    {
                                        // The trigger is keyed by the parameter found on the
                                        // conduit, but its filter covers both conduits and conduit
                                        // fittings.
                                        UpdaterRegistry.AddTrigger(this.m_updaterId, multiCategoryFilter, 
                                            Autodesk.Revit.DB.Element.GetChangeTypeParameter(param));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                TaskDialog.Show("Parameter Update Trigger", ex.Message.ToString());
                            }
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LFTRibbon.Logger.Error(ex, " Conduit Data || " + ex.Message + "?");
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        public void Execute(UpdaterData data)
		{
            // Returns early when auto-sync is off or nothing was modified, so no run data is
            // written.
            if (!LFTSettings.lftSettings.AutoSyncRunData || !data.GetModifiedElementIds().Any())
				return;
			Document doc = data.GetDocument();
			try
			{
				// Holds the run ids already handled in this call. If three conduits of one run
				// change together, only the first triggers an update. Fittings and other elements
				// are not deduplicated this way.
				List<ElementId> seenElements = new List<ElementId>();
                foreach (var id in data.GetModifiedElementIds())
                {
                    var changedElement = doc.GetElement(id);
                    if (changedElement != null && changedElement is Conduit)
                    {
                        if (seenElements.Contains((changedElement as Conduit).RunId))
                            continue;
                        seenElements.Add((changedElement as Conduit).RunId);
                    }
                    // Updaters run inside the transaction that fired them, so these reads and
                    // writes across the connected elements need no transaction of their own.
                    List<ElementId> elementIds = RunDataManager.CollectConnectedElements(doc, changedElement);
                    List<ParameterValue> values = RunDataManager.GetConfigurableParameterValues(doc, elementIds, true);
                    RunDataManager.UpdateParameterValues(doc, elementIds, values);
                }
            }
			catch (Exception ex)
			{
				LFTRibbon.Logger.Error(ex, "Parameter Updater || " + ex.Message + "?");
				TaskDialog.Show("Parameter Updater", ex.Message);
			}
        }

		public string GetAdditionalInformation()
		{
			return "Dynamically modifies the current value of specified data based on its Run";
		}

		public ChangePriority GetChangePriority()
		{
			// The change priority sets where this updater runs relative to other updaters during
			// regeneration.
			return ChangePriority.RoutingNetworks;
		}

		public UpdaterId GetUpdaterId()
		{
			return this.m_updaterId;
		}

		public string GetUpdaterName()
		{
			return "Auto-Sync Run Data";
		}
	}
}
