/*
 * Builds an in-memory table of conduit runs from the active Revit document and moves that data
 * between the model, bend sheet text files, CSV exports and Excel spreadsheets, including a feeder
 * schedule that syncs both ways. PreprocessRunData or CollectRunData fills the static RunData
 * collection with one ConduitRunData per run, whose ConduitParamNN properties hold the configured
 * data parameters by their position in the settings. Most other methods look runs up in that
 * collection by RunId. Selection, bend sheet and bend offset commands take their runs from
 * SelectedRunIds. UpdateRunParameter takes its target from UpdateRunId, UpdateParameterName and
 * UpdateParameterValue, which callers set first. Model changes run inside transactions, some
 * opened here and some expected from the caller, and a modal progress window may be shown while a
 * transaction is open, which is then rolled back when LFTRequestHandler.IsCanceled is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.ConduitStudio.Revit;
using Calrerel.ConduitStudio.Revit.Controllers;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Tools;
using Calrerel.ConduitStudio.Revit.Views;
using Newtonsoft.Json;
using ConduitSize = Calrerel.ConduitStudio.Revit.Models.ConduitSize;
using ParameterValue = Calrerel.ConduitStudio.Revit.Models.ParameterValue;

namespace UTL_Helper_v3
{
    internal partial class RunDataManager
    {
        /// <summary>
        /// Run id, parameter name and value read by UpdateRunParameter; callers such as
        /// ApplySpreadsheetRow assign all three before each call.
        /// </summary>
        private static int updateRunId;
        private static string updateParameterName;
        private static string updateParameterValue;
        /// <summary>
        /// Run ids the user picked. ZoomToSelectedRuns, IdentifiersPresent, ExportBendSheets and
        /// ConfigureBendOffsets all iterate it, so it must be assigned before any of them is
        /// called.
        /// </summary>
        private static List<int> selectedRunIds;
        /// <summary>
        /// Filled by ConfigureBendOffsets with the first conduit of each selected run, before its
        /// progress window opens.
        /// </summary>
        private static List<ElementId> firstConduitIds;
        /// <summary>
        /// Replaced by ZoomToSelectedRuns with every element of the selected runs.
        /// </summary>
        private static List<ElementId> selectedElementIds;
        /// <summary>
        /// Sorted conduit type names, one per conduit standard, rebuilt by LoadBendOffsets.
        /// </summary>
        private static List<string> conduitTypeNames;
        /// <summary>
        /// Application captured by PreprocessRunData; methods that accept a null UIApplication fall
        /// back to this one.
        /// </summary>
        private static UIApplication uiApplication;
        private static FeederSchedule currentFeederSchedule;
        /// <summary>
        /// Count of elements skipped because another user owns them; reset to zero before each
        /// batch update and checked after it.
        /// </summary>
        private static int missingElementCount;
        /// <summary>
        /// Per-element parameter values read by SetConduitElementData, which looks entries up by
        /// element id.
        /// </summary>
        private static List<ConduitElementData> elementData = new List<ConduitElementData>();
        /// <summary>
        /// One entry per conduit run, keyed by RunId. Being an ObservableCollection, it raises
        /// change notifications on Add and Clear.
        /// </summary>
        internal static ObservableCollection<ConduitRunData> RunData = new ObservableCollection<ConduitRunData>();
        /// <summary>
        /// Representative conduit of each run from the last CollectRunData call.
        /// </summary>
        internal static List<Conduit> RunConduits = new List<Conduit>();
        /// <summary>
        /// Bend sheets built by the current ExportBendSheets call; the list is replaced at the
        /// start of each export.
        /// </summary>
        internal static List<BendSheet> BendSheets = new List<BendSheet>();
        /// <summary>
        /// Feeder schedule columns computed from the model rather than read from a data parameter.
        /// GetFeederUpdates and BuildFeederRules compare against these exact strings.
        /// </summary>
        internal static List<string> CalculatedColumns = new List<string> { "Conduit Length (INT)", "Conduit Length (SWG)" };
        /// <summary>
        /// When true, PreprocessRunData collects only the conduits of the active view.
        /// </summary>
        private static bool limitToActiveView = true;

        /// <summary>
        /// These properties expose the static fields above unchanged, so all state is shared by
        /// every caller of this class.
        /// </summary>
        internal static List<ConduitElementData> ElementData
        {
            get { return elementData; }
            set { elementData = value; }
        }
        internal static int UpdateRunId
        {
            get { return updateRunId; }
            set { updateRunId = value; }
        }
        internal static string UpdateParameterName
        {
            get { return updateParameterName; }
            set { updateParameterName = value; }
        }
        internal static string UpdateParameterValue
        {
            get { return updateParameterValue; }
            set { updateParameterValue = value; }
        }
        internal static bool LimitToActiveView
        {
            get { return limitToActiveView; }
            set { limitToActiveView = value; }
        }
        internal static List<int> SelectedRunIds
        {
            get { return selectedRunIds; }
            set { selectedRunIds = value; }
        }
        internal static List<ElementId> FirstConduitIds
        {
            get { return firstConduitIds; }
            set { firstConduitIds = value; }
        }
        internal static List<ElementId> SelectedElementIds
        {
            get { return selectedElementIds; }
            set { selectedElementIds = value; }
        }
        internal static List<string> ConduitTypeNames
        {
            get { return conduitTypeNames; }
            set { conduitTypeNames = value; }
        }
        internal static UIApplication UiApplication
        {
            get { return uiApplication; }
            set { uiApplication = value; }
        }
        internal static FeederSchedule CurrentFeederSchedule
        {
            get { return currentFeederSchedule; }
            set { currentFeederSchedule = value; }
        }
        internal static int MissingElementCount
        {
            get { return missingElementCount; }
            set { missingElementCount = value; }
        }

        /// <summary>
        /// Refreshes everything the data window shows: flags missing data parameters on the warning
        /// icon, rebuilds RunData, then loads the feeder schedule stored with the document.
        /// </summary>
        internal static void PreprocessRunData(UIApplication uiApp)
        {
            LFTRibbon.Logger.Info("Pre-processing Run Data...");

            UiApplication = uiApp;
            Document document = uiApp.ActiveUIDocument.Document;
            // InvalidElementId is passed on to the collector when collection is not limited to the
            // active view.
            ElementId elementId = ElementId.InvalidElementId;

            if (LimitToActiveView)
                elementId = document.ActiveView.Id;

            // The parameter check needs the dockable window; without it the check is skipped, but
            // the run data is still collected below.
            if (LFTRibbon.m_MyDockableWindow != null)
            {
                // The icon is reset first, so a warning from an earlier refresh does not linger
                // when every parameter is now present.
                LFTRibbon.m_MyDockableWindow.imgDataWarning.Visibility = Visibility.Hidden;
                LFTRibbon.m_MyDockableWindow.imgDataWarning.ToolTip = string.Empty;

                bool flag = false;
                string msg = 
                    "The following data parameters were not found. ";
                msg += "They may have been renamed or could not be found in the Project Parameters.";
                msg += System.Environment.NewLine;

                try
                {
                    foreach (
                        DataParameter t
                        in LFTSettings.lftSettings.dataParameters
                    )
                    {
                        string pName = t.dataParameter;

                        // Each configured parameter name missing from the document is appended on
                        // its own line, so two missing names give the header text followed by two
                        // name lines.
                        if (!ConduitTools.ParameterExists(document, pName))
                        {
                            flag = true;
                            msg += pName + System.Environment.NewLine;
                        }
                    }

                    // The tooltip carries the whole list, so hovering over the icon shows which
                    // parameters cannot be found.
                    if (flag)
                    {
                        LFTRibbon.m_MyDockableWindow.imgDataWarning.Visibility =
                            Visibility.Visible;

                        LFTRibbon.m_MyDockableWindow.imgDataWarning.ToolTip = msg;
                    }
                }
                catch (Exception exception)
                {
                    // A failed check is logged and reported, but collection below still runs.
                    LFTRibbon.Logger.Error(exception, 
                        "Error checking for missing parameters: "
                        + exception.Message
                        + " See trace file for more information."
                    );

                    System.Windows.Forms.MessageBox.Show(
                        "Could not validate data parameters."
                        + Environment.NewLine
                        + Environment.NewLine
                        + exception.Message, 
                        "Error"
                    );
                }
            }

            // Runs after the check, so the run table is rebuilt even when some parameters are
            // missing.
            CollectRunData(document, elementId);

            try
            {
                // If loading throws, the assignment does not happen and CurrentFeederSchedule
                // keeps its previous value; the error is shown in a dialog.
                CurrentFeederSchedule = FeederScheduleStorage.Load(document);
                LFTRibbon.m_MyDockableWindow.CheckForFeederSchedule();
            }
            catch (Exception exception1)
            {
                TaskDialog.Show("Error", exception1.Message);
            }
        }
        /// <summary>
        /// Rebuilds RunData from scratch. A null viewId becomes InvalidElementId before being
        /// handed to the collector.
        /// </summary>
        internal static void CollectRunData(Document document, ElementId viewId = null)
        {
            if (viewId == null)
            {
                viewId = ElementId.InvalidElementId;
            }
            // Conduits are grouped by RunId and only the first of each group is kept, so each run
            // is processed once however many segments it has.
            RunConduits = ElementCollector.Collect(document, typeof(Conduit), BuiltInCategory.OST_Conduit, viewId)
                .GroupBy(e => (e as Conduit).RunId, (conduitRunId, elements) => elements.First() as Conduit)
                .ToList();
            // Conduits outside any run carry InvalidElementId as RunId and are dropped here.
            List<ConduitRun> source = (
                from conduit in RunConduits
                where ((conduit != null) && (conduit.RunId != ElementId.InvalidElementId))
                select document.GetElement(conduit.RunId) as ConduitRun
            ).ToList<ConduitRun>();
            // Cleared before refilling, so every UpdateRunData call below takes its add-new path.
            RunData.Clear();
            using (List<ConduitRun>.Enumerator enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ConduitRun conduitrun = enumerator.Current;
                    // A failure on one run is logged and the loop goes on with the next, so one
                    // bad run leaves only its own row missing.
                    try
                    {
                        List<ElementId> list = ConduitTools.GetRunElements(
                            document, (FilteredElementCollector)null, conduitrun, true
                        );
                        UpdateRunData(document, conduitrun, list, false);
                    }
                    catch (Exception exception)
                    {
                        LFTRibbon.Logger.Error(exception, 
                            "Error getting conduit run data: "
                            + exception.Message 
                            + " See trace file for more information."
                        );
                    }
                }
            }
        }
        /// <summary>
        /// Fills or refreshes the RunData entry for one run from its elements. An existing entry
        /// with the same RunId is updated in place; otherwise a new one is appended at the end. A
        /// null run is ignored, and a null element list is treated as empty, which stores empty
        /// data columns and zero bends while the run length is still computed.
        /// </summary>
        internal static void UpdateRunData(Document document, ConduitRun conduitrun, List<ElementId> conduitrunelements = null, bool forUpdate = false)
        {
            if (conduitrun is null)
                return;

            if (conduitrunelements is null)
                conduitrunelements = new List<ElementId>();

            // Any failure is logged and leaves the entry as far as it was filled; a new entry is
            // then not added to RunData.
            try
            {
                ConduitRunData conduitRunData = (
                    from c in RunData
                    where c.RunId == conduitrun.Id.IntegerValue
                    select c
                ).FirstOrDefault();
                bool flag = conduitRunData != null;

                if (!flag)
                    conduitRunData = new ConduitRunData();

                conduitRunData.RunId = conduitrun.Id.IntegerValue;
                // Deferred query: each loop below enumerates it again and calls GetElement for
                // every id each time.
                IEnumerable<Element> conduitRunElements =
                    from id in conduitrunelements
                    select document.GetElement(id);
                int num = 0;

                // The data parameter at position i maps to the property ConduitParam{i+1:00}, so
                // the third parameter goes to ConduitParam03. A position with no such property is
                // skipped.
                using (List<DataParameter>.Enumerator enumerator2 = LFTSettings.lftSettings.dataParameters.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        DataParameter dataParameter = enumerator2.Current;
                        // Reset per parameter, so a parameter with no value on any element stores
                        // an empty string rather than the previous parameter's value.
                        string empty = string.Empty;

                        using (IEnumerator<Element> enumerator3 = conduitRunElements.GetEnumerator())
                        {
                            while (enumerator3.MoveNext())
                            {
                                Element element = enumerator3.Current;

                                // The run element itself is skipped; values come from its member
                                // elements.
                                if (!(element is ConduitRun))
                                {
                                    bool updateable = false;
                                    empty = ConduitTools.GetParameterValue(element, dataParameter.dataParameter, out updateable);
                                    // The shared DataParameter's updateable flag is overwritten by
                                    // each element read, so after the loop it reflects the last
                                    // element examined.
                                    dataParameter.updateable = updateable;

                                    // The first nonempty value wins: elements holding "", "A" and
                                    // "B" in that order store "A".
                                    if (!string.IsNullOrEmpty(empty))
                                        break;
                                }
                            }
                        }

                        string name = "ConduitParam" + (num + 1).ToString("00");
                        System.Reflection.PropertyInfo property = typeof(ConduitRunData).GetProperty(name);

                        if (property != (PropertyInfo)null)
                        {
                            property.SetValue(conduitRunData, empty);
                        }
                        num++;
                    }
                }

                using (IEnumerator<Element> enumerator4 = conduitRunElements.GetEnumerator())
                {
                    while (enumerator4.MoveNext())
                    {
                        Element element2 = enumerator4.Current;
                        // Takes the calculated size of the first element that has one; if none
                        // has, ConduitSize keeps the value the entry already had.
                        Parameter parameter = ConduitTools.GetParameter(element2, null, BuiltInParameter.RBS_CALCULATED_SIZE);

                        if (parameter != null && parameter.HasValue)
                        {
                            conduitRunData.ConduitSize = parameter.AsString();
                            break;
                        }
                    }
                }

                // The total bend angle is computed by ConduitTools over the raw id list.
                conduitRunData.Angle = ConduitTools.GetTotalBendAngle(document, conduitrunelements);
                int num2 = 0;
                List<ElementId> list = new List<ElementId>();

                using (IEnumerator<Element> enumerator5 = conduitRunElements.GetEnumerator())
                {
                    while (enumerator5.MoveNext())
                    {
                        Element element3 = enumerator5.Current;

                        // An element counts as a bend when its category id is -2008128 and its
                        // part type is 5. The list keeps an id that appears twice in the input
                        // from being counted twice.
                        if (
                            element3.Category.Id.IntegerValue == -2008128
                            && ConduitTools.GetPartType(element3) == 5
                            && !list.Contains(element3.Id)
                        )
                        {
                            list.Add(element3.Id);
                            num2++;
                        }
                    }
                }

                conduitRunData.BendCount = num2;

                // Run length is in feet. Imperial: 10.5 ft becomes 126 inches, passed as text to
                // ConvertToFeetInches with the configured rounding. Metric: 10.5 * 12 * 25.4 =
                // 3200.4, stored as "3200.4mm".
                if (LFTRibbon.unitSystem == "imperial")
                {
                    double num3 = conduitrun.Length * 12d;
                    conduitRunData.RunLength = ConduitTools.ConvertToFeetInches(num3.ToString(), LFTSettings.lftSettings.rounding);
                }
                else
                {
                    double num3 = Math.Round(conduitrun.Length * 12d * 25.4, 2);
                    conduitRunData.RunLength = num3.ToString() + "mm";
                }

                // Appended only when new; an existing entry was already edited in place above.
                if (!flag)
                    RunData.Add(conduitRunData);
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception,
                    "Error getting Conduit Run data: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Reads every configured data parameter from each element, then fills gaps so all elements
        /// share a value. For each parameter, the first element in input order holding a nonempty
        /// value supplies it to every element that lacks the parameter or has it empty. Example:
        /// elements with "A", "" and no parameter all end with "A"; if no element has a value, all
        /// get an empty string. Exceptions are logged and the list built so far is returned.
        /// </summary>
        internal static List<ConduitElementData> GetConduitElementData(Document document, List<ElementId> conduitElements)
        {
            List<ConduitElementData> list = new List<ConduitElementData>();

            try
            {
                foreach (ElementId id in conduitElements)
                {
                    Element element = document.GetElement(id);
                    ConduitElementData item = new ConduitElementData
                    {
                        elementId = id,
                        parameterValues = new List<ParameterValue>()
                    };

                    foreach (DataParameter dataParameter in LFTSettings.lftSettings.dataParameters)
                    {
                        // A parameter is recorded only if the element has it with a value; the
                        // text itself is then read separately, together with its updateable flag.
                        Parameter parameter = ConduitTools.GetParameter(element, dataParameter.dataParameter, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        if (parameter != null && parameter.HasValue)
                        {
                            string value = string.Empty;
                            bool updateable = false;
                            value = ConduitTools.GetParameterValue(element, dataParameter.dataParameter, out updateable);
                            item.parameterValues.Add(new ParameterValue
                            {
                                Parameter = dataParameter.dataParameter,
                                Value = value,
                                updateable = updateable
                            });
                        }
                    }

                    list.Add(item);
                }

                foreach (DataParameter dataParameter2 in LFTSettings.lftSettings.dataParameters)
                {
                    string str = string.Empty;

                    // Only the first element with a nonempty value is taken.
                    foreach (ConduitElementData t in list
                        .Where(c => c.parameterValues.Any(pv => pv.Parameter == dataParameter2.dataParameter && !string.IsNullOrEmpty(pv.Value)))
                    )
                    {
                        str = t.parameterValues.Where(pv => pv.Parameter == dataParameter2.dataParameter)
                            .FirstOrDefault()
                            .Value;
                        break;
                    }

                    // Elements that never had this parameter receive a new entry holding the
                    // shared value.
                    foreach (ConduitElementData conduitElementData in list
                        .Where(c => c.parameterValues.Count(pv => pv.Parameter == dataParameter2.dataParameter) == 0)
                    )
                    {
                        conduitElementData.parameterValues.Add(new ParameterValue
                        {
                            Parameter = dataParameter2.dataParameter,
                            Value = str
                        });
                    }

                    // Elements whose own value was empty are overwritten with the shared value,
                    // keeping their existing entry and its updateable flag.
                    foreach (ConduitElementData conduitElementData2 in list
                        .Where(c => c.parameterValues.Any(pv => pv.Parameter == dataParameter2.dataParameter && string.IsNullOrEmpty(pv.Value))))
                    {
                        conduitElementData2
                            .parameterValues.Where(pv => pv.Parameter == dataParameter2.dataParameter)
                            .FirstOrDefault().Value = str;
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception,
                    "Error getting Conduit element data: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
            return list;
        }
        /// <summary>
        /// Writes stored ElementData values onto each element of a run. The entry is looked up by
        /// the run's own id, and its values go to every element where the parameter exists and is
        /// writable. Parameter.Set changes the model, so the caller must have a transaction open.
        /// </summary>
        internal static void SetConduitElementData(Document document, ConduitRun conduitrun, List<ElementId> conduitrunelements)
        {
            try
            {
                foreach (
                    ElementId id in conduitrunelements
                )
                {
                    Element element = document.GetElement(id);

                    foreach (DataParameter dataParameter2 in LFTSettings.lftSettings.dataParameters)
                    {
                        ConduitElementData conduitElementData = (
                            from c in ElementData
                            where c.elementId == conduitrun.Id
                            select c
                        ).FirstOrDefault<ConduitElementData>();

                        if (conduitElementData != null)
                        {
                            ParameterValue parameterValue =
                                (from pv in conduitElementData.parameterValues
                                 where pv.Parameter == dataParameter2.dataParameter
                                 select pv).FirstOrDefault<ParameterValue>();

                            // Parameters with no stored value are left untouched on the element.
                            if (parameterValue != null)
                            {
                                Parameter parameter =
                                    ConduitTools.GetParameter(element, dataParameter2.dataParameter, 
                                        BuiltInParameter.ALL_MODEL_TYPE_COMMENTS
                                    );

                                if (
                                    parameter != null && !parameter.IsReadOnly
                                )
                                {
                                    parameter.Set(parameterValue.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception,
                    "Error setting conduit data: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Any serializer exception yields an empty string instead of propagating.
        /// </summary>
        private static string SerializeRunData(List<ConduitRunData> conduitRunData)
        {
            string result = string.Empty;

            try
            {
                result = JsonConvert.SerializeObject(conduitRunData);
            }
            catch
            {
                return string.Empty;
            }

            return result;
        }
        /// <summary>
        /// Any deserializer exception yields an empty list instead of propagating.
        /// </summary>
        private static List<ConduitRunData> DeserializeRunData(string conduitRunDataText)
        {
            List<ConduitRunData> result = new List<ConduitRunData>();

            try
            {
                result = 
                    JsonConvert.DeserializeObject<List<ConduitRunData>>(conduitRunDataText);
            }
            catch
            {
                return new List<ConduitRunData>();
            }

            return result;
        }
        /// <summary>
        /// Selects every element of the runs in SelectedRunIds, frames them in the view and zooms
        /// out. SelectedElementIds is replaced with those elements as a side effect.
        /// </summary>
        internal static void ZoomToSelectedRuns(UIApplication uiApp)
        {
            UIDocument uidocument = uiApp.ActiveUIDocument;
            Document document = uidocument.Document;
            List<ElementId> list = new List<ElementId>();

            // Reset on every call, so it holds only the runs selected now.
            SelectedElementIds = new List<ElementId>();

            foreach (int conduitRunId in SelectedRunIds)
            {
                // An id that does not resolve to a ConduitRun gives null here, which is passed on
                // to GetRunElements as it is.
                ConduitRun conduitrun = document.GetElement(new ElementId(conduitRunId)) as ConduitRun;
                SelectedElementIds.AddRange(ConduitTools.GetRunElements(document, (FilteredElementCollector)null, conduitrun, true));
            }

            try
            {
                using (List<ElementId>.Enumerator enumerator2 = SelectedElementIds.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        ElementId id = enumerator2.Current;
                        list.Add(id);
                    }
                }

                // Show and zoom failures inside the transaction are swallowed, so the selection is
                // still committed and no error is shown for them.
                using (Transaction transaction = new Transaction(document))
                {
                    transaction.Start("Zoom To Run Elements");
                    uidocument.Selection.SetElementIds(list);

                    try
                    {
                        // ShowElements frames the elements; the open UIView matching the active
                        // view is then zoomed by 0.5, which zooms out and leaves a margin around
                        // them.
                        uidocument.ShowElements(list);
                        ((from entry in uidocument.GetOpenUIViews().Cast<UIView>()
                          where entry.ViewId == uidocument.ActiveView.Id
                          select entry).FirstOrDefault<UIView>()).Zoom(0.5);
                    }
                    catch
                    {
                    }

                    transaction.Commit();
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error zooming to element: "
                    + exception.Message
                    + " See trace file for more information."
                );
                // The full exception text, including its stack trace, is shown to the user.
                TaskDialog.Show("Error", exception.ToString());
            }
        }
        /// <summary>
        /// Marks in RunData the runs that own the currently selected conduits and clears every
        /// other mark. Selected elements that are not conduits are ignored.
        /// </summary>
        internal static void SelectRunsFromSelection(UIApplication uiApp)
        {
            if (uiApp is null)
                uiApp = UiApplication;

            UIDocument uidocument = uiApp.ActiveUIDocument;
            Document document = uidocument.Document;
            Selection selection = uidocument.Selection;

            foreach (ConduitRunData c in RunData)
            {
                c.Selected = false;
            }

            foreach (ElementId id in selection.GetElementIds())
            {
                Element el = document.GetElement(id);

                if (el is Conduit)
                {
                    Conduit conduit = (el as Conduit);
                    // RunId is read through the CableTrayConduitBase base class.
                    int runId = ((CableTrayConduitBase)conduit).RunId.IntegerValue;
                    ConduitRunData conduitRunData = (
                        from r in RunData
                        where r.RunId == runId
                        select r
                    ).FirstOrDefault<ConduitRunData>();

                    if (conduitRunData != null)
                    {
                        conduitRunData.Selected = true;
                    }
                    else
                    {
                        ConduitRun conduitRun = (
                            document.GetElement(new ElementId(runId))
                            as ConduitRun
                        );

                        // A run that is not yet in RunData is added with its elements, so its
                        // data columns and bend count are filled as in CollectRunData.
                        UpdateRunData(document, conduitRun, ConduitTools.GetRunElements(document, (FilteredElementCollector)null, conduitRun, true), false);

                        conduitRunData = (
                            from r in RunData
                            where r.RunId == runId
                            select r
                        ).FirstOrDefault();

                        if (conduitRunData != null)
                        {
                            conduitRunData.Selected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks runs that have at least one bend. With a selection it keeps only bent runs among
        /// those the selection touches; with nothing selected it marks every bent run in RunData.
        /// Example: selecting conduits of run A with 2 bends and run B with none leaves only A
        /// marked.
        /// </summary>
        internal static void SelectBentRuns(UIApplication uiApp)
        {
            if (uiApp is null)
                uiApp = UiApplication;

            UIDocument uidocument = uiApp.ActiveUIDocument;
            Selection selection = uidocument.Selection;

            // Cleared here as well because the no-selection branch does not call
            // SelectRunsFromSelection.
            foreach (ConduitRunData c in RunData)
            {
                c.Selected = false;
            }

            // Runs added while resolving the selection carry their own bend count, so only those
            // without bends are cleared again here.
            if (selection.GetElementIds().Count > 0)
            {
                SelectRunsFromSelection(uiApp);

                foreach (ConduitRunData conduitRunData in RunData)
                {
                    if (conduitRunData.Selected && conduitRunData.BendCount == 0)
                    {
                        conduitRunData.Selected = false;
                    }
                }
            }
            else
            {
                foreach (ConduitRunData conduitRunData2 in RunData)
                {
                    if (conduitRunData2.BendCount > 0)
                    {
                        conduitRunData2.Selected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Shows the feeder schedule settings dialog, stores its result, copies key flags onto data
        /// parameters, and saves both the settings and the schedule.
        /// </summary>
        internal static void ConfigureFeederSchedule(UIApplication uiApp)
        {
            LFTRibbon.Logger.Info("Bring up Feeder Schedule settings.");

            using (frmFeederScheduleSettings frmFeederScheduleSettings =
                new frmFeederScheduleSettings(CurrentFeederSchedule))
            {
                // Owning the dialog by Revit's main window handle keeps it in front of Revit while
                // it is open.
                WindowInteropHelper windowInteropHelper =
                    new WindowInteropHelper(frmFeederScheduleSettings);
                
                windowInteropHelper.Owner =
                    Process.GetCurrentProcess().MainWindowHandle;
                
                frmFeederScheduleSettings.ShowDialog();

                // A null result leaves the previous schedule in place.
                if (frmFeederScheduleSettings.FeederSchedule != null)
                {
                    CurrentFeederSchedule = frmFeederScheduleSettings.FeederSchedule;
                }
            }

            // Copies each rule's Key flag onto the data parameter with the same column header.
            // That flag decides which columns are used to match spreadsheet rows. A first
            // configuration that was cancelled leaves no schedule and so no rules.
            foreach (FeederRule feedRule in CurrentFeederSchedule?.FeederRules ?? new List<FeederRule>())
            {
                DataParameter dataParam = LFTSettings.lftSettings.dataParameters
                    .Where(dp => dp.columnHeader == feedRule.DataManagerColumn)
                    .FirstOrDefault();

                if (dataParam != null)
                {
                    dataParam.key = feedRule.Key;
                }
            }

            // Settings are saved whether or not the dialog returned a schedule.
            LFTSettings.SaveSettings();

            try
            {
                // The schedule, possibly null, is saved through FeederScheduleStorage with the
                // document, and the window then re-checks for a schedule.
                FeederScheduleStorage.Save(uiApp.ActiveUIDocument.Document, CurrentFeederSchedule);
                LFTRibbon.m_MyDockableWindow.CheckForFeederSchedule();
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, 
                    "Error configuring feeder schedule: "
                    + ex.Message
                    + " See trace file for more information."
                );
            }

            AnalyticsController.SubmitWebAnalytics(
                LFTRibbon.applicationName,
                "page",
                "feeder_schedule_settings"
            );
        }
        /// <summary>
        /// Drops the current schedule and saves that null through FeederScheduleStorage, then lets
        /// the window re-check for a schedule.
        /// </summary>
        internal static void ClearFeederSchedule(UIApplication uiApp)
        {
            LFTRibbon.Logger.Info("Clear Feeder Schedule.");

            try
            {
                CurrentFeederSchedule = null;
                FeederScheduleStorage.Save(uiApp.ActiveUIDocument.Document, CurrentFeederSchedule);
                LFTRibbon.m_MyDockableWindow.CheckForFeederSchedule();
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, 
                    "Error clearing Feeder Schedule: "
                    + ex.Message
                    + " See trace file for more information."
                );
            }

            AnalyticsController.SubmitWebAnalytics(
                LFTRibbon.applicationName,
                "page",
                "feeder_schedule_clear"
            );
        }
        /// <summary>
        /// Two-way sync with the feeder spreadsheet. An incomplete schedule, meaning none, no file
        /// path, header row 0 or no rules, first opens the settings dialog.
        /// </summary>
        internal static void UpdateFeederSchedule(UIApplication uiApp)
        {
            Document document = uiApp.ActiveUIDocument.Document;

            if (
                CurrentFeederSchedule == null
                || string.IsNullOrEmpty(CurrentFeederSchedule.FilePath)
                || CurrentFeederSchedule.HeaderRow == 0
                || CurrentFeederSchedule.FeederRules == null
                || CurrentFeederSchedule.FeederRules.Count == 0
            )
            {
                ConfigureFeederSchedule(uiApp);

                // Cancelled before any schedule was set: there is nothing to sync.
                if (CurrentFeederSchedule == null)
                    return;
            }

            // The group wraps the import's own transaction, so the whole sync is kept as one undo
            // step or discarded together.
            TransactionGroup ts = new TransactionGroup(document, "Update Feeder Schedule");
            ts.Start();

            // Spreadsheet values are pulled into the model first; only if that succeeds are values
            // computed from the model written back to the file.
            bool flag = ImportSpreadsheet(uiApp, CurrentFeederSchedule.FilePath, true, CurrentFeederSchedule.HeaderRow);

            if (flag)
            {
                List<FeederUpdate> list = 
                    GetFeederUpdates(uiApp, CurrentFeederSchedule.FilePath, CurrentFeederSchedule.HeaderRow);

                if (list.Count > 0)
                {
                    // The spreadsheet is rewritten only when GetFeederUpdates produced at least
                    // one cell.
                    ConduitTools.WriteUpdates(CurrentFeederSchedule.FilePath, list);
                }
            }

            if (flag)
            {
                // Assimilate merges the group's transactions into one; a failed or cancelled
                // import rolls back everything in the group instead.
                ts.Assimilate();
                return;
            }

            ts.RollBack();
        }
        /// <summary>
        /// Creates the ParameterUpdater once, on first use, then registers or unregisters its
        /// triggers to match AutoSyncRunData. A null uiApp falls back to the stored UiApplication.
        /// </summary>
        internal static void UpdateAutoSync(UIApplication uiApp)
        {
            try
            {
                if (uiApp is null) 
                    uiApp = UiApplication;

                Document document = uiApp.ActiveUIDocument.Document;

                if (LFTRibbon.ParameterUpdater == null)
                {
                    LFTRibbon.ParameterUpdater = new ParameterUpdater(
                        document, 
                        LFTRibbon.externalApplication.ActiveAddInId
                    );
                }

                if (LFTRibbon.ParameterUpdater is null) 
                    return;

                if (LFTSettings.lftSettings.AutoSyncRunData)
                {
                    LFTRibbon.ParameterUpdater.RegisterTriggers(document);
                }
                else
                {
                    LFTRibbon.ParameterUpdater.UnregisterTriggers();
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, 
                    "Error updating auto-sync setting: "
                    + ex.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Checks each selected run for a value in the first data parameter marked as identifier.
        /// Returns false at the first run whose value is empty, with missingParameter naming that
        /// parameter, and true when SelectedRunIds is empty or every run has a value. If no
        /// parameter is marked as identifier, text stays empty, so any selected run makes it return
        /// false with missingParameter empty.
        /// </summary>
        internal static bool IdentifiersPresent(Document document, out string missingParameter)
        {
            missingParameter = string.Empty;

            foreach (int conduitRunId in SelectedRunIds)
            {
                ConduitRun conduitrun = 
                    (document.GetElement(new ElementId(conduitRunId))
                    as ConduitRun);

                // Precondition: every selected run already has an entry in RunData, as produced by
                // CollectRunData.
                ConduitRunData conduitRunData = RunData
                    .Where(c => c.RunId == conduitrun.Id.IntegerValue)
                    .FirstOrDefault();

                int num = 0;
                string text = string.Empty;

                using (List<DataParameter>.Enumerator enumerator2 = 
                    LFTSettings.lftSettings.dataParameters.GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        DataParameter dataParameter = enumerator2.Current;

                        // Only the first identifier parameter counts; num keeps its position to
                        // build the property name, so an identifier at zero-based position 4 reads
                        // ConduitParam05.
                        if (dataParameter.identifier)
                        {
                            string identifier = 
                                "ConduitParam" + (num + 1).ToString("00");

                            text = conduitRunData.GetType()
                                .GetProperties()
                                .Where(p => p.Name == identifier)
                                .FirstOrDefault()
                                .GetValue(conduitRunData, null).ToString();

                            missingParameter = dataParameter.dataParameter;
                            break;
                        }
                        num++;
                    }
                }

                if (string.IsNullOrEmpty(text))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the identifier value of a run and of the runs attached at its two ends.
        /// elements[0] and elements[1] are the run's end elements; GetAdjacentRunId gives the id of
        /// the run connected at each end, and that run's identifier goes to firstValue and
        /// lastValue respectively. With no end element, or no adjacent run in RunData, the matching
        /// output stays empty. Errors are logged and the outputs keep whatever was set before the
        /// error.
        /// </summary>
        internal static void GetIdentifierValues(
            Document doc,
            List<Element> elements,
            ConduitRunData data,
            out string value,
            out string lastValue,
            out string firstValue
        )
        {
            value = firstValue = lastValue = string.Empty;

            try
            {
                // -1 is used when the first end element is absent.
                int num = -1;

                if (elements.Count > 0) num = ConduitTools.GetAdjacentRunId(doc, elements[0], data.RunId);

                int num2 = -1;
                if (elements.Count > 1) num2 = ConduitTools.GetAdjacentRunId(doc, elements[1], data.RunId);

                ConduitRunData data2 = RunData.FirstOrDefault(d => d.RunId == num);
                ConduitRunData data3 = RunData.FirstOrDefault(d => d.RunId == num2);
                int num3 = 0;

                using (
                    List<DataParameter>.Enumerator enumerator = LFTSettings.lftSettings.dataParameters.GetEnumerator()
                )
                {
                    while (enumerator.MoveNext())
                    {
                        DataParameter current = enumerator.Current;

                        if (current.identifier)
                        {
                            string identifier = "ConduitParam" + (num3 + 1).ToString("00");

                            System.Reflection.PropertyInfo property = data.GetType()
                                .GetProperties()
                                .Where(p => p.Name == identifier)
                                .FirstOrDefault();

                            // The same PropertyInfo reads all three runs, since they share the
                            // ConduitRunData type.
                            value = property.GetValue(data, null).ToString();

                            if (data2 != null)
                            {
                                firstValue = property.GetValue(data2, null).ToString();
                            }

                            if (data3 != null)
                            {
                                lastValue = property.GetValue(data3, null).ToString();
                            }

                            break;
                        }
                        num3++;
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error getting feeder schedule values: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Sets one named parameter to the same text on every listed element inside its own
        /// transaction. Elements lacking the parameter, or where it is read-only, are skipped; any
        /// exception rolls back every change made by this call.
        /// </summary>
        internal static void SetParameterValue(Document document, List<ElementId> elementIds, string transName, string propName, string propValue)
        {
            using (Transaction transaction = new Transaction(document))
            {
                try
                {
                    transaction.Start(transName);

                    foreach (ElementId elementId in elementIds)
                    {
                        Element element = document.GetElement(elementId);
                        Parameter parameter = 
                            ConduitTools.GetParameter(element, propName, 
                                BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        if (parameter != null && !parameter.IsReadOnly)
                        {
                            parameter.Set(propValue);
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception exception)
                {
                    LFTRibbon.Logger.Error(exception, 
                        "Error setting feeder schedule value: "
                        + exception.Message 
                        + " See trace file for more information."
                    );
                    transaction.RollBack();
                }
            }
        }
        /// <summary>
        /// Bend sheet export for SelectedRunIds. The chosen folder becomes the new default and is
        /// saved at once, even if the export stops later. Sheets are built for all runs first, and
        /// files are written only if no sheet has a conduit length error.
        /// </summary>
        internal static void ExportBendSheets(UIApplication uiApp)
        {
            Document document = uiApp.ActiveUIDocument.Document;
            FolderBrowserDialog folderBrowserDialog = 
                new FolderBrowserDialog()
                {
                    SelectedPath = LFTSettings.lftSettings.defaultFolderPath
                };

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    LFTSettings.lftSettings.defaultFolderPath = folderBrowserDialog.SelectedPath;
                    LFTSettings.SaveSettings();
                    string missingParameter = string.Empty;

                    // A selected run with an empty identifier stops the export before any sheet is
                    // built.
                    if (!IdentifiersPresent(document, out missingParameter))
                    {
                        TaskDialog.Show(
                            "Error", 
                            "The data parameter " + missingParameter
                            + " wasn't found in the current document. Bend Sheet exports will be missing data."
                        );
                        return;
                    }

                    BendSheets = new List<BendSheet>();

                    // A run that fails inside CreateBendSheet is logged there and gets no sheet,
                    // without stopping the others.
                    foreach (int conduitRunId in SelectedRunIds)
                    {
                        CreateBendSheet(document, folderBrowserDialog.SelectedPath, conduitRunId);
                    }

                    // With errors, no sheet is written; the dialog lists flagged sheets by
                    // identifier. With maxCount 3, entries at count 0 to 3 are listed, so six
                    // flagged sheets show four lines and "..and 2 more".
                    if (BendSheets.Where(
                        bs => bs.ConduitLengthException
                    ).Any())
                    {
                        string conduitLengthErrors = "The following conduit endings did not have enough connectors: ";
                        int count = 0;
                        int maxCount = 3;

                        foreach (
                            BendSheet hf in BendSheets.Where(
                                bs => bs.ConduitLengthException
                            )
                        )
                        {
                            if (count > maxCount)
                            {
                                conduitLengthErrors = conduitLengthErrors
                                    + Environment.NewLine
                                    + string.Format(
                                        "..and {0} more", 
                                        (
                                            BendSheets.Count(bs => bs.ConduitLengthException)
                                            - count
                                        )
                                    );
                                break;
                            }
                            else
                            {
                                conduitLengthErrors = conduitLengthErrors
                                    + Environment.NewLine
                                    + hf.PipeIdentification
                                    + ": "
                                    + hf.ConduitLengthError;
                            }
                            count++;
                        }

                        TaskDialog.Show("Error", conduitLengthErrors);
                    }
                    else
                    {
                        WriteBendSheets();
                        // Process.Start on a folder path opens it in the shell's file browser.
                        Process.Start(folderBrowserDialog.SelectedPath);
                    }
                }
                catch (Exception ex)
                {
                    LFTRibbon.Logger.Error(ex, 
                        "Error creating bend sheets: "
                        + ex.Message
                        + " See trace file for more information."
                    );
                }
            }
        }
        /// <summary>
        /// Builds one BendSheet for a run and adds it to BendSheets; writing happens later in
        /// WriteBendSheet. Each end of the run yields one bend option: starting from that end
        /// element, the walk follows connected elements inside the run, accumulating length in feet
        /// and recording a BendLine at each bend. Runs missing from RunData are skipped without a
        /// message.
        /// </summary>
        private static void CreateBendSheet(Document document, string exportFolderPath, int conduitRunId)
        {
            try
            {
                ConduitRunData conduitRunData = 
                    RunData.Where(
                        d => d.RunId == conduitRunId
                    ).FirstOrDefault();

                if (conduitRunData == null)
                {
                    return;
                }

                ProjectInfo projectInformation = document.ProjectInformation;
                BendSheet bendSheet = new BendSheet
                {
                    BendOptions = new List<BendOption>()
                };
                // Any unit system other than imperial gives Millimeters.
                string units = "Inches";

                if (LFTRibbon.unitSystem != "imperial")
                {
                    units = "Millimeters";
                }

                ConduitRun conduitrun =
                    (document.GetElement(new ElementId(conduitRunId))
                    as ConduitRun);

                List<ElementId> conduitRunElementIds =
                    ConduitTools.GetRunElements(document, (FilteredElementCollector)null, conduitrun, true);

                // GetRunEnds yields the end elements; each becomes the start of one bend option in
                // the loop below.
                List<Element> conduitRunElements =
                    ConduitTools.GetRunEnds(document, conduitRunElementIds);

                // The assembly name comes from the run's elements and is printed in the [ROOM]
                // line.
                string assemblyName = GetAssemblyName(document, conduitRunElementIds);

                string elementId = string.Empty;
                string text = string.Empty;
                string text2 = string.Empty;

                // The out arguments are in the order value, lastValue, firstValue: text2 receives
                // the last end's neighbour and text the first end's.
                GetIdentifierValues(
                    document, 
                    conduitRunElements, 
                    conduitRunData, 
                    out elementId, 
                    out text2, 
                    out text
                );

                // The file is named after the run's identifier value, so identifier C-12 gives
                // "C-12.txt" in the export folder.
                string permanentFilePath = 
                    exportFolderPath + @"\" + elementId + ".txt";

                // When a sheet map parameter is configured, the export folder path is written into
                // it on every run element, in its own transaction.
                if (!string.IsNullOrEmpty(
                    LFTSettings.lftSettings.sheetMapPath)
                )
                {
                    SetParameterValue(document, conduitRunElementIds, "Write sheet Map", 
                        LFTSettings.lftSettings.sheetMapPath, exportFolderPath
                    );
                }

                // With overwrite off, an existing name gets a # before the extension, repeated
                // until free: "C-12.txt", then "C-12#.txt", then "C-12##.txt". Only the first
                // name, or an overwritable one, is created here; a free renamed path ends the loop
                // and the file appears when WriteBendSheet opens it.
                do
                {
                    bool fileExists = File.Exists(permanentFilePath);

                    if (!fileExists 
                        || LFTSettings.lftSettings.OverwriteBendSheets
                    )
                    {
                        FileStream fileStream = File.Create(permanentFilePath);
                        fileStream.Close();
                        break;
                    }

                    permanentFilePath = permanentFilePath.Replace(
                        ".txt", "#"
                    ) + ".txt";

                } while (File.Exists(permanentFilePath));


                bendSheet.FilePath = permanentFilePath;
                bendSheet.Units = units;
                bendSheet.ProjectNumber = projectInformation.Number;


                bendSheet.ProjectName = projectInformation.Name;
                bendSheet.AssemblyName = assemblyName;
                bendSheet.PipeIdentification = elementId;
                bendSheet.SegmentBefore = text;
                bendSheet.SegmentAfter = text2;
                // ConduitType is the run element's Name; size and cut length reuse the text
                // already formatted in RunData.
                bendSheet.ConduitType = conduitrun.Name;
                bendSheet.ConduitSize = conduitRunData.ConduitSize;
                bendSheet.CutLength = conduitRunData.RunLength;
                string csvBendOptions = string.Empty;

                for (int i = 0; i < conduitRunElements.Count(); i++)
                {
                    csvBendOptions = string.Empty;
                    bool isFirstElement = false;

                    // For every option after the first, the two neighbour values swap, and the
                    // swap carries over: option 2 is swapped, option 3 is back in the original
                    // order.
                    if (i > 0)
                        isFirstElement = true;
                    
                    if (isFirstElement)
                    {
                        string temp = text2;
                        text2 = text;
                        text = temp;
                    }
                    // OptionNumber is 1-based, matching [OPTION #n] in the written file.
                    BendOption bendOption = new BendOption
                    {
                        OptionNumber = (i + 1).ToString(),
                        BendLines = new List<BendLine>()
                    };

                    Element element2 = conduitRunElements[i];
                    List<ElementId> passedThroughIDs = new List<ElementId>();
                    passedThroughIDs.Add(element2.Id);
                    // num is the running distance in feet along the pipe, starting with the length
                    // of the end element's curve, so the end element must have a LocationCurve.
                    double num = ((element2.Location as LocationCurve).Curve.Length);
                    int num2 = 1;
                    XYZ xYZ = null;

                    // Each pass follows the first connector whose owner is connected, belongs to
                    // this run and has not been visited, processes that owner and continues from
                    // it. Rejected connectors set element2 to null, so the walk ends when the last
                    // connector checked leads nowhere new.
                    do
                    {
                        foreach (ConnectorInfo connectorInfo in ConduitTools.GetConnectors(document, element2, false))
                        {
                            element2 = connectorInfo.conOwner;

                            if (!connectorInfo.con.IsConnected)
                            {
                                element2 = null;
                            }
                            else if (!conduitRunElementIds.Contains(element2.Id))
                            {
                                element2 = null;
                            }
                            else if (passedThroughIDs.Contains(element2.Id))
                            {
                                element2 = null;
                            }
                            else
                            {
                                passedThroughIDs.Add(element2.Id);

                                if (ConduitTools.GetPartType(element2) == 5)
                                {
                                    // Distance is measured to the bend's start plus its bend
                                    // length parameter and adjacent offset. Example: 10 ft behind,
                                    // bend length 0.5 and offset 0.25 give Distance 10.75 ft,
                                    // shown as 129 inches in feet-inches. The two lines after the
                                    // text is built add the arc length and remove the bend length
                                    // again, so num grows by the arc only.
                                    num += ConduitTools.GetBendLengthParameter(element2);
                                    double num3 = ConduitTools.GetAdjacentBendOffset(document, element2);
                                    string text3 = string.Empty;
                                    double num4 = num + num3;

                                    if (LFTRibbon.unitSystem == "imperial")
                                    {
                                        double num5 = (num + num3) * 12d;
                                        text3 = ConduitTools.ConvertToFeetInches(num5.ToString(), 
                                            LFTSettings.lftSettings.rounding);
                                    }
                                    else
                                    {
                                        double num6 = Math.Round((num + num3) * 12d * 25.4, 2);
                                        text3 = num6.ToString() + "mm";
                                    }
                                    num += ConduitTools.GetFittingArcLength(element2);
                                    num += ConduitTools.GetBendLengthParameter(element2) * -1.0;
                                    double num7 = 0.0;
                                    // Bend Angle is read in radians and converted to whole
                                    // degrees, so 1.5708 gives 90. A missing or zero angle stays
                                    // 0.
                                    Parameter parameter = ConduitTools.GetParameter(element2, "Bend Angle", BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                                    if (parameter != null)
                                    {
                                        num7 = parameter.AsDouble();
                                    }

                                    if (num7 > 0.0)
                                    {
                                        num7 = Math.Round(num7 * 57.29577951308232);
                                    }
                                    double num8 = 0.0;
                                    XYZ xyz3 = null;

                                    // Finds the bend's connector at the point where the walk
                                    // entered it, within 0.0001 ft; that point anchors the bend
                                    // plane.
                                    foreach (ConnectorInfo connectorInfo2 in 
                                        ConduitTools.GetConnectors(document, element2, false))
                                    {
                                        if (connectorInfo2.conXyz.IsAlmostEqualTo(connectorInfo.conXyz, 0.0001))
                                        {
                                            xyz3 = connectorInfo2.conXyz;
                                        }
                                    }

                                    // A bend without a connector at the entry point shows a
                                    // message box, and processing of the bend continues.
                                    if (xyz3 == null)
                                    {
                                        System.Windows.Forms.MessageBox.Show("The profile provided for any one pipe can only have one bend.");
                                    }

                                    // The first bend of an option gets rotation 0 and sets the
                                    // reference plane normal; later bends measure their rotation
                                    // against it.
                                    if (num2 == 1)
                                    {

                                        num8 = 0.0;
                                        csvBendOptions = csvBendOptions + num8.ToString() + ",";
                                        xYZ = ConduitTools.GetPlane(document, element2, xyz3, isFirstElement).Normal;
                                    }
                                    else
                                    {
                                        num8 = ConduitTools.GetBendAngle(document, element2, xYZ, 
                                            xyz3, isFirstElement);

                                        // Rotation is brought into the range -180 to 180 with 180
                                        // kept positive: -180 becomes 180, 270 becomes -90, and
                                        // -270 becomes 90.
                                        if (num8 == -180.0)
                                        {
                                            num8 = 180.0;
                                        }

                                        if (num8 > 180.0)
                                        {
                                            num8 = 0.0 - (360.0 - num8);
                                        }

                                        if (num8 < -180.0)
                                        {
                                            num8 = Math.Abs(-360.0 - num8);
                                        }

                                        // csvBendOptions collects rotations with a trailing comma,
                                        // such as "0,90,-90,", for matching a bend profile after
                                        // the loop.
                                        csvBendOptions = csvBendOptions + num8.ToString() + ",";

                                        // With relative rotations the reference moves to each
                                        // bend's plane, so each rotation is relative to the
                                        // previous bend; otherwise all are relative to the first
                                        // bend.
                                        if (LFTSettings.lftSettings.relativeRotations)
                                        {
                                            xYZ = ConduitTools.GetPlane(document, element2, xyz3, isFirstElement).Normal;
                                        }
                                    }

                                    // Distance stays in feet for the later comparison with the run
                                    // length; Measurement is the display text.
                                    BendLine bendLine = new BendLine
                                    {
                                        BendNumber = num2,
                                        Distance = num4,
                                        Measurement = text3,
                                        Rotation = num8,
                                        Angle = num7
                                    };

                                    bendOption.BendLines.Add(bendLine);
                                    num2++;
                                }
                                else if (element2 is Conduit)
                                {
                                    // num11 is this conduit's own length plus the bend length of
                                    // each bend connected to it. If any connector leads to
                                    // something other than a part type 5 element, the length check
                                    // is skipped and the walk carries on from this conduit.
                                    LocationCurve locationCurve = element2.Location as LocationCurve;
                                    num += locationCurve.Curve.Length;
                                    double num11 = locationCurve.Curve.Length;
                                    bool flag2 = true;

                                    foreach (ConnectorInfo connectorInfo3 in ConduitTools.GetConnectors(document, element2, false))
                                    {
                                        if (connectorInfo3.conOwner != null && ConduitTools.GetPartType(connectorInfo3.conOwner) == 5)
                                        {
                                            num11 += ConduitTools.GetBendLengthParameter(connectorInfo3.conOwner);
                                        }
                                        else
                                        {
                                            flag2 = false;
                                            break;
                                        }
                                    }

                                    if (!flag2)
                                    {
                                        break;
                                    }

                                    double conduitLength = ConduitTools.GetBendMinLength(document, element2);

                                    // A nonzero minimum longer than the available length, compared
                                    // at three decimals, flags the whole sheet and records the
                                    // required length, so 1.25 ft appears as 15 inches in
                                    // feet-inches or as 381mm.
                                    if (conduitLength != 0.0 && 
                                        Math.Round(conduitLength, 3) > Math.Round(num11, 3)
                                    )
                                    {
                                        bendSheet.ConduitLengthException = true;
                                        string message = string.Empty;
                                        double num9;

                                        if (LFTRibbon.unitSystem == "imperial")
                                        {
                                            num9 = conduitLength * 12d;
                                            message = ConduitTools.ConvertToFeetInches(num9.ToString(), LFTSettings.lftSettings.rounding);
                                        }
                                        else
                                        {
                                            num9 = Math.Round(conduitLength * 12d * 25.4, 2);
                                            message = num9.ToString() + "mm";
                                        }
                                        bendSheet.ConduitLengthError = "Conduit length ending: " + message;
                                    }
                                }

                                // Only one connector is followed per pass; the next pass starts
                                // from the element just reached.
                                break;
                            }
                        }
                    }
                    while (element2 != null);

                    bendSheet.BendOptions.Add(bendOption);
                }
                // Picks the option holding the bend line closest to the far end, the one with the
                // smallest run length minus Distance. Starting from the full run length, only
                // lines with a positive Distance can replace it.
                double num12 = (conduitrun as CableTrayConduitRunBase).Length;
                int index = 0;

                for (int j = 0; j < bendSheet.BendOptions.Count; j++)
                {
                    for (int k = 0; k < bendSheet.BendOptions[j].BendLines.Count; k++)
                    {
                        if ((conduitrun as CableTrayConduitRunBase).Length - bendSheet.BendOptions[j].BendLines[k].Distance < num12)
                        {
                            num12 = (conduitrun as CableTrayConduitRunBase).Length - bendSheet.BendOptions[j].BendLines[k].Distance;
                            index = j;
                        }
                    }
                }

                // When that option is the first of exactly two, the options and the segment labels
                // are swapped so the other becomes option 1. With no bend lines at all, index
                // stays 0 and two options are swapped as well.
                if (index == 0 && bendSheet.BendOptions.Count<BendOption>() == 2)
                {
                    BendOption bendOption = bendSheet.BendOptions[0];
                    bendSheet.BendOptions[0] = bendSheet.BendOptions[1];
                    bendSheet.BendOptions[1] = bendOption;
                    string segmentBefore = bendSheet.SegmentBefore;
                    bendSheet.SegmentBefore = bendSheet.SegmentAfter;
                    bendSheet.SegmentAfter = segmentBefore;
                }
                // The profile is "4 inch" unless a configured profile's bends text equals
                // csvBendOptions exactly. Because csvBendOptions is reset per option, only the
                // last option's rotations are compared.
                string bendProfile = "4 inch";

                if (LFTRibbon.bendProfiles
                    .Where(bp => bp.bends == csvBendOptions)
                    .Any()
                )
                {
                    bendProfile = LFTRibbon.bendProfiles
                        .Where(bp => bp.bends == csvBendOptions)
                        .FirstOrDefault()
                        .profileName;
                }

                bendSheet.BendProfile = bendProfile;
                BendSheets.Add(bendSheet);
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error getting bend sheet data: "
                    + exception.Message 
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Writes every sheet in BendSheets; a failure on one is logged by WriteBendSheet and the
        /// rest are still written.
        /// </summary>
        private static void WriteBendSheets()
        {
            foreach (BendSheet bendSheet in BendSheets)
            {
                WriteBendSheet(bendSheet);
            }
        }
        /// <summary>
        /// Writes one sheet as fixed tagged lines: project header, pipe data, then either the
        /// length error marked INVALID or each bend option followed by profile, clocking legend,
        /// export date and VALID. The StreamWriter creates or overwrites the file at FilePath.
        /// </summary>
        private static void WriteBendSheet(BendSheet bendSheet)
        {
            try
            {
                using (StreamWriter streamWriter = 
                    new StreamWriter(bendSheet.FilePath))
                {
                    string csvBendOptions = string.Empty;

                    // The [PROJECT NAME] tag receives the project number, [BUILDING NAME] the
                    // project name and [ROOM] the assembly name.
                    streamWriter.WriteLine("[PROJECT NAME] " + bendSheet.ProjectNumber);
                    streamWriter.WriteLine("[BUILDING NAME] " + bendSheet.ProjectName);
                    streamWriter.WriteLine("[ROOM] " + bendSheet.AssemblyName);
                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("[NAME] " + bendSheet.PipeIdentification);
                    streamWriter.WriteLine("[LINE TYPE] " + bendSheet.ConduitType);
                    streamWriter.WriteLine(
                        "[UNITS] " + bendSheet.Units + " [SIZE] " + bendSheet.ConduitSize
                    );
                    streamWriter.WriteLine("[CUT LENGTH] " + bendSheet.CutLength);
                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("---------------------------");

                    // A flagged sheet stops here; the return inside the using block still closes
                    // the file.
                    if (bendSheet.ConduitLengthException)
                    {
                        streamWriter.WriteLine(bendSheet.ConduitLengthError);
                        streamWriter.WriteLine("---------------------------");
                        streamWriter.WriteLine("---------------------------");
                        streamWriter.WriteLine("THIS BEND SHEET IS INVALID");
                        return;
                    }

                    csvBendOptions = string.Empty;

                    for (int i = 0; i < bendSheet.BendOptions.Count<BendOption>(); i++)
                    {
                        csvBendOptions = string.Empty;
                        string segmentAfter = bendSheet.SegmentAfter;
                        string segmentBefore = bendSheet.SegmentBefore;
                        int num = 1;
                        bool flag = false;

                        if (i > 0)
                        {
                            flag = true;
                        }

                        // Segment labels alternate per option in the same way as in
                        // CreateBendSheet, starting from the values stored on the sheet.
                        if (flag)
                        {
                            string temp = segmentAfter;
                            segmentAfter = segmentBefore;
                            segmentBefore = temp;
                        }

                        streamWriter.WriteLine(string.Format("[OPTION #{0}]", i + 1));
                        streamWriter.WriteLine("---------------------------");
                        streamWriter.WriteLine("[FROM] " + segmentBefore);
                        streamWriter.WriteLine("---------------------------");
                        streamWriter.WriteLine("BEND NUM,DISTANCE,ROTATION,ANGLE");
                        streamWriter.WriteLine("---------------------------");

                        foreach (BendLine bendLine in bendSheet.BendOptions[i].BendLines)
                        {
                            string line = string.Format("[BEND #{0}]", num);
                            // A measurement of 8 or more characters is followed by a bare comma, a
                            // shorter one by a comma and a space.
                            line = line + bendLine.Measurement + ((bendLine.Measurement.Length > 7) 
                                ? "," : ", ");

                            line = line + bendLine.Rotation.ToString() + ",";
                            line += bendLine.Angle.ToString();
                            streamWriter.WriteLine(line);
                            num++;
                        }

                        streamWriter.WriteLine("---------------------------");
                        streamWriter.WriteLine("[TO] " + segmentAfter);
                        streamWriter.WriteLine("---------------------------");
                        streamWriter.WriteLine("---------------------------");
                    }

                    // The profile CreateBendSheet matched to the run's rotations ("4 inch" when none).
                    string assemblyNameToUse = bendSheet.BendProfile;

                    if (LFTRibbon.bendProfiles
                        .Where(bp => bp.bends == csvBendOptions)
                        .Any()
                    )
                        assemblyNameToUse =
                            LFTRibbon.bendProfiles
                                .Where(bp => bp.bends == csvBendOptions)
                                .FirstOrDefault()
                                .profileName;
                    

                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("[ASSEMBLY NAME] " + assemblyNameToUse);
                    streamWriter.WriteLine("---------------------------");

                    // The legend matches how CreateBendSheet measured rotations: relative to the
                    // previous bend, or to the first bend.
                    if (LFTSettings.lftSettings.relativeRotations)
                    {
                        streamWriter.WriteLine("[CLOCKING TYPE] RELATIVE");
                        streamWriter.WriteLine("0 = NO OFFSET (WILL MATCH LAST ROTATION)");
                        streamWriter.WriteLine("-90, 90 = 90 DEGREE OFFSET");
                    }
                    else
                    {
                        streamWriter.WriteLine("[CLOCKING TYPE] ACTUAL");
                        streamWriter.WriteLine("0 = SAME UP POSITION AS PREVIOUS PIPE");
                        streamWriter.WriteLine("-90 = TO LEFT SIDE OF PIPE");
                        streamWriter.WriteLine("90 = TO RIGHT SIDE OF PIPE");
                        streamWriter.WriteLine("180 = UPSIDED DOWN");
                    }

                    streamWriter.WriteLine("---------------------------");
                    // The custom format's slash takes the current culture's date separator.
                    streamWriter.WriteLine("[EXPORT DATE] " +
                        DateTime.Today.ToString("MM/dd/yyyy"));

                    streamWriter.WriteLine("---------------------------");
                    streamWriter.WriteLine("THIS BEND SHEET IS VALID");
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, 
                    "Error exporting bend sheet:"
                    + ex.Message 
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Runs UpdateRunParameter in its own transaction and reports when elements were skipped
        /// because other users own them. The transaction is committed even when some were skipped.
        /// </summary>
        internal static void CommitRunParameterUpdate(UIApplication uiApp)
        {
            Transaction transaction = new Transaction(
                uiApp.ActiveUIDocument.Document, 
                "Check-Out Checker"
            );
            transaction.Start();

            // Reset before the update, so the dialog reflects only this call.
            MissingElementCount = 0;
            UpdateRunParameter(uiApp);

            if (MissingElementCount > 0)
            {
                TaskDialog.Show("Feedback", 
                    "Some Parameter Values couldn't be found. " +
                    "Task to find the true issue. .. .. .. . (1/infinity)."
                );
            }
            
            transaction.Commit();
        }
        /// <summary>
        /// Writes UpdateParameterValue into the parameter named UpdateParameterName on every
        /// element of run UpdateRunId and on the run element itself. The caller must have a
        /// transaction open. Elements owned by another user are skipped, counted in
        /// MissingElementCount and logged.
        /// </summary>
        internal static void UpdateRunParameter(UIApplication uiApp)
        {
            Document document = uiApp.ActiveUIDocument.Document;
            ConduitRun conduitRun = 
                (document.GetElement(new ElementId(UpdateRunId))
                as ConduitRun);

            if (conduitRun is null)
                return;

            List<ElementId> list = 
                ConduitTools.GetRunElements(
                    document, (FilteredElementCollector)null, conduitRun, true
                );
            list.Add(new ElementId(UpdateRunId));

            foreach (ElementId element in list)
            {
                CheckoutStatus status = 
                    WorksharingUtils.GetCheckoutStatus(document, element);

                // The checkout status is compared by its enum name.
                if (status.ToString() == "OwnedByOtherUser")
                {
                    MissingElementCount = MissingElementCount + 1;
                    LFTRibbon.Logger.Warn(
                        "ID: " + element.ToString() + 
                        " could not be updated because of checkout status: " + status.ToString());
                }
                else
                {
                    Parameter parameter = 
                        ConduitTools.GetParameter(document.GetElement(element), UpdateParameterName, 
                            BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                    if (parameter != null && !parameter.IsReadOnly)
                    {
                        parameter.Set(UpdateParameterValue);
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the feeder rule list from current settings: one rule per data parameter in
        /// settings order, then one per calculated column. Mapping and Import and Export flags
        /// carry over from the first existing rule with the same DataManagerColumn; new columns
        /// start unmapped with both flags false. Rules for columns no longer configured are
        /// dropped. Key and Updateable come from the data parameter, and calculated columns are
        /// never key or updateable.
        /// </summary>
        internal static List<FeederRule> BuildFeederRules(List<FeederRule> feedRules)
        {
            List<FeederRule> list = new List<FeederRule>();

            using (List<DataParameter>.Enumerator enumerator = 
                LFTSettings.lftSettings.dataParameters.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DataParameter dataParameter = enumerator.Current;

                    list.Add(new FeederRule
                    {
                        DataManagerColumn = dataParameter.columnHeader,
                        FeederScheduleColumn = 
                            feedRules.Where(fr => fr.DataManagerColumn == dataParameter.columnHeader).Any() ? 
                            feedRules.Where(fr => fr.DataManagerColumn == dataParameter.columnHeader)
                                .FirstOrDefault().FeederScheduleColumn : string.Empty,

                        Import = feedRules.Where(fr => fr.DataManagerColumn == dataParameter.columnHeader).Any() ? 
                            feedRules.Where(fr => fr.DataManagerColumn == dataParameter.columnHeader)
                                .FirstOrDefault().Import : false,

                        Export = feedRules.Where(fr => fr.DataManagerColumn == dataParameter.columnHeader).Any() ? 
                            feedRules.Where(fr => fr.DataManagerColumn == dataParameter.columnHeader)
                                .FirstOrDefault().Export : false,

                        Key = dataParameter.key,
                        Updateable = dataParameter.updateable
                    });
                }
            }

            using (List<string>.Enumerator enumerator2 = CalculatedColumns.GetEnumerator())
            {
                while (enumerator2.MoveNext())
                {
                    string custom_column_header = enumerator2.Current;

                    list.Add(new FeederRule
                    {
                        DataManagerColumn = custom_column_header,
                        FeederScheduleColumn = 
                            feedRules.Where(fr => fr.DataManagerColumn == custom_column_header).Any() ? 
                            feedRules.Where(fr => fr.DataManagerColumn == custom_column_header)
                                .FirstOrDefault().FeederScheduleColumn : string.Empty,

                        Import = feedRules.Where(fr => fr.DataManagerColumn == custom_column_header).Any() ? 
                            feedRules.Where(fr => fr.DataManagerColumn == custom_column_header)
                                .FirstOrDefault().Import : false,

                        Export = feedRules.Where(fr => fr.DataManagerColumn == custom_column_header).Any() ? 
                            feedRules.Where(fr => fr.DataManagerColumn == custom_column_header)
                                .FirstOrDefault().Export : false,

                        Key = false,
                        Updateable = false
                    });
                }
            }

            return list;
        }
        /// <summary>
        /// Exports RunData to a CSV file chosen by the user and opens it. Columns are conduit size,
        /// one per data parameter in settings order, formatted length, raw length, angle and bend
        /// count.
        /// </summary>
        internal static void ExportRunDataCsv(UIApplication uiApp)
        {
            UIDocument uidocument = uiApp.ActiveUIDocument;
            Document document = uidocument.Document;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = 
                Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            saveFileDialog.Filter = @"CSV (.csv)|*.csv";
            saveFileDialog.FilterIndex = 1;

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                StringBuilder stringBuilder = new StringBuilder();
                IEnumerable<string> source =
                    from c in LFTSettings.lftSettings.dataParameters
                    select c.columnHeader;

                // The header is built from the same settings order as the value loop below, so
                // each value lines up under its column.
                stringBuilder.AppendLine(
                    "Conduit Size," + 
                    string.Join(",", source) + ",Conduit Length (INT),Conduit Length (SWG),Angles,Bend Count"
                );

                foreach (ConduitRunData runData in RunData)
                {
                    int num = 0;
                    List<string> list = new List<string>();

                    using (List<DataParameter>.Enumerator enumerator2 = 
                        LFTSettings.lftSettings.dataParameters.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            DataParameter dataParameter = enumerator2.Current;
                            string identifier = "ConduitParam" + (num + 1).ToString("00");

                            string value = 
                                runData.GetType().GetProperties()
                                .Where(p => p.Name == identifier).FirstOrDefault().GetValue(runData, null).ToString();

                            // Commas inside parameter values become underscores so they do not
                            // split the field.
                            list.Add(value.Replace(",", "_"));
                            num++;
                        }
                    }

                    // Raw length: imperial keeps feet to 4 decimals, metric converts to whole
                    // millimetres, so 10.5 ft gives 10.5 or 3200. The run is re-read from the
                    // document, so its id must still resolve to a ConduitRun.
                    double num2 = (document.GetElement(new ElementId(runData.RunId)) as ConduitRun).Length;

                    if (LFTRibbon.unitSystem == "imperial")
                    {
                        num2 = Math.Round(num2, 4);
                    }
                    else
                    {
                        num2 = Math.Round(num2 * 12d * 25.4, 0);
                    }

                    stringBuilder.AppendLine(string.Format("{0},{1},{2},{3},{4},{5}",
                        new object[]
                        {
                            runData.ConduitSize, string.Join(",", list), runData.RunLength, num2, runData.Angle, runData.BendCount
                        }
                    ));
                }

                // Overwrites any existing file; Process.Start then opens it with the program
                // associated with .csv.
                File.WriteAllText(saveFileDialog.FileName, stringBuilder.ToString());
                Process.Start(saveFileDialog.FileName);
            }
        }
        /// <summary>
        /// Imports values from a user-chosen .xlsx file into runs, letting ImportSpreadsheet find
        /// the header row.
        /// </summary>
        internal static void ImportRunData(UIApplication uiApp)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = 
                Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            openFileDialog.Filter = @"XLSX (.xlsx)|*.xlsx";
            openFileDialog.FilterIndex = 1;

            if (openFileDialog.ShowDialog() == DialogResult.OK &&
                !string.IsNullOrEmpty(openFileDialog.FileName)
            )
            {
                ImportSpreadsheet(uiApp, openFileDialog.FileName, false, 0);
            }
        }
        /// <summary>
        /// Matches spreadsheet rows to runs by key columns and commits the values to the model.
        /// Returns false when the table is null, no key column is found, the user declines, or the
        /// progress window was cancelled, and true after a committed transaction.
        /// </summary>
        internal static bool ImportSpreadsheet(UIApplication uiApp, string filePath, bool forFeederSchedule = false, int headerRow = 0)
        {
            UIDocument uidocument = uiApp.ActiveUIDocument;
            Document document = uidocument.Document;
            // A null table ends the import with false before any setting changes.
            DataTable dataTable = ConduitTools.ReadTable(filePath);

            if (dataTable is null)
                return false;

            bool flag = false;

            // Auto-sync is switched off during the import and restored on every return path below.
            if (LFTSettings.lftSettings.AutoSyncRunData)
            {
                flag = true;
                LFTSettings.lftSettings.AutoSyncRunData = false;
            }

            List<string> list = new List<string>();
            List<DataColumn> list2 = new List<DataColumn>();

            // Only parameters flagged as key are used to match rows. A key column is found first
            // by the DataTable column name, then by header text inside the rows.
            foreach (
                DataParameter current 
                    in LFTSettings.lftSettings.dataParameters
                    .Where(dp => dp.key)
                )
            {
                string dataColumn = current.columnHeader;
                DataColumn dataColumn2 = null;

                foreach (DataColumn dataColumn3 in dataTable.Columns)
                {
                    if (dataColumn == dataColumn3.ColumnName)
                    {
                        dataColumn2 = dataColumn3;
                    }
                }

                if (dataColumn2 == null)
                {
                    if (headerRow == 0)
                    {
                        // With no header row given, every row is scanned. The inner break only
                        // leaves the column loop, so a matching cell in a later row replaces an
                        // earlier match and sets headerRow to that row's 1-based number.
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            DataRow dataRow = dataTable.Rows[i];

                            for (int j = 0; j < dataTable.Columns.Count; j++)
                            {
                                if (dataColumn == dataRow[j].ToString())
                                {
                                    dataColumn2 = dataTable.Columns[j];
                                    headerRow = i + 1;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int k = 0; k < dataTable.Columns.Count; k++)
                        {
                            // headerRow is 1-based, so table row headerRow - 1 holds the header
                            // texts.
                            if (dataColumn == 
                                dataTable.Rows[headerRow - 1][k].ToString()
                            )
                            {
                                dataColumn2 = dataTable.Columns[k];
                                break;
                            }
                        }
                    }
                }

                // list and list2 stay parallel: the header text and the table column of each key
                // found, at the same index.
                if (dataColumn2 != null)
                {
                    list.Add(dataColumn);
                    list2.Add(dataColumn2);
                }
            }

            // With no key column found, the import stops and auto-sync is restored.
            if (!list2.Any())
            {
                TaskDialog.Show("Error", 
                    "Current spreadsheet doesn't have the data parameter. Please add the following parameters to the file's header: "
                    + string.Join(",", list));

                if (flag)
                {
                    LFTSettings.lftSettings.AutoSyncRunData = true;
                }
                return false;
            }

            bool flag2 = false;

            // Feeder sync skips the confirmation; a manual import asks first and returns false
            // unless Proceed is chosen.
            if (forFeederSchedule)
            {
                flag2 = true;
            }
            else
            {
                TaskDialog taskDialog = new TaskDialog("Commit Data?")
                {
                    MainContent = 
                        "You should proceed with caution and save a backup copy of your current project first."
                        + Environment.NewLine + "Would you like to continue?"
                };

                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, 
                    "Proceed", "Commit Conduit Datas to Project");

                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, 
                    "Cancel", "Dismiss this dialog");

                switch (taskDialog.Show())
                {
                    case TaskDialogResult.CommandLink1:
                        flag2 = true;
                        break;

                    case TaskDialogResult.CommandLink2:
                        break;
                }

                if (!flag2)
                {
                    if (flag)
                    {
                        LFTSettings.lftSettings.AutoSyncRunData = true;
                    }
                    return false;
                }
            }

            MissingElementCount = 0;

            Transaction transaction = 
                new Transaction(document, "Update Parameter Values");

            transaction.Start();

            // The progress window is modal and shown while the transaction is open; a cancel is
            // seen afterwards through LFTRequestHandler.IsCanceled and rolls everything back.
            frmProgressBar frmProgressBar = 
                new frmProgressBar(
                    forFeederSchedule ? "Sync Feeder" : "Import Excel", 
                    uidocument, filePath, headerRow
                );
            
            frmProgressBar.ShowDialog();

            if (flag)
            {
                LFTSettings.lftSettings.AutoSyncRunData = true;
            }

            if (MissingElementCount > 0)
            {
                TaskDialog.Show("Feedback",
                    "Some Parameter Values couldn't be found. " +
                    "Task to find the true issue. .. .. .. . (1/infinity)"
                );
            }

            if (LFTRequestHandler.IsCanceled)
            {
                transaction.RollBack();
                return false;
            }

            transaction.Commit();
            return true;
        }
        /// <summary>
        /// Applies one spreadsheet row to every run whose key values match it, writing both RunData
        /// and the model. Key columns themselves are never written. A non-key column is written
        /// only when a data parameter has that header and is updateable, and during feeder sync
        /// only when its rule allows import.
        /// </summary>
        internal static void ApplySpreadsheetRow(UIApplication uiApp, DataTable dataTable, DataRow dataRow, List<DataColumn> matchedExcelFeedColumns, 
            List<string> matchedDataParameters, bool newFile, int headerRow, bool forFeederSchedule)
        {
            List<string> list = new List<string>();
            List<string> list2 = new List<string>();
            int num2 = 0;

            // For each matched key column, list gets the row's cell text and list2 the property of
            // the key parameter, so key "Tag" at position 1 gives ConduitParam02 paired with the
            // cell text "C-12".
            foreach (
                DataColumn dataColumn in matchedExcelFeedColumns
            )
            {
                // index is reused: first the column's position in the table, then reset to count
                // data parameter positions.
                int index = dataTable.Columns.IndexOf(dataColumn);
                list.Add(dataRow[index].ToString());
                index = 0;

                foreach (DataParameter dataParameter in LFTSettings.lftSettings.dataParameters)
                {
                    if (dataParameter.columnHeader == matchedDataParameters[num2])
                    {
                        list2.Add("ConduitParam" + (index + 1).ToString("00"));
                        break;
                    }
                    index++;
                }
                num2++;
            }

            // A new file without a given header row treats row 1 as the header. The single &
            // evaluates both sides, which here gives the same result as &&.
            if (headerRow == 0 & newFile)
            {
                headerRow = 1;
            }

            foreach (DataColumn dataColumn2 in dataTable.Columns)
            {
                int column_index = dataTable.Columns.IndexOf(dataColumn2);
                string string_1 = dataColumn2.ColumnName;

                // For a new file the header text is read from the header row instead of the
                // DataTable column name.
                if (newFile)
                {
                    string_1 = dataTable.Rows[headerRow - 1][column_index].ToString();
                }

                string string_2 = dataRow[column_index].ToString();

                if (!matchedDataParameters.Contains(string_1))
                {
                    DataParameter dataParameter2 = LFTSettings.lftSettings.dataParameters
                        .Where(c => c.columnHeader == string_1)
                        .FirstOrDefault();

                    if (dataParameter2 != null && dataParameter2.updateable)
                    {
                        if (forFeederSchedule)
                        {
                            FeederRule feeder_rule = CurrentFeederSchedule.FeederRules
                                .Where(c => c.DataManagerColumn == dataParameter2.columnHeader)
                                .FirstOrDefault();

                            // A column with no rule rebuilds the rule list from current settings
                            // once, then looks again; still no rule, or a rule without import,
                            // skips the column.
                            if (feeder_rule == null)
                            {
                                CurrentFeederSchedule.FeederRules = BuildFeederRules(CurrentFeederSchedule.FeederRules);
                                feeder_rule = CurrentFeederSchedule.FeederRules.Where(c => c.DataManagerColumn == dataParameter2.columnHeader).FirstOrDefault();
                            }

                            if (feeder_rule == null || !feeder_rule.Import)
                            {
                                continue;
                            }
                        }

                        int num3 = 0;
                        string text2 = string.Empty;
                        bool flag2 = true;

                        foreach (DataParameter dataParameter3 in LFTSettings.lftSettings.dataParameters)
                        {
                            if (dataParameter3.columnHeader == string_1)
                            {
                                text2 = "ConduitParam" + (num3 + 1).ToString("00");
                                flag2 = dataParameter3.updateable;
                                break;
                            }
                            num3++;
                        }

                        // Runs are narrowed one key at a time by case-insensitive text comparison,
                        // so a run matches only if all keys agree; cell "c-12" matches a run
                        // holding "C-12".
                        List<ConduitRunData> matchingRuns = RunData.ToList();
                        int num5 = 0;

                        while (num5 < list2.Count())
                        {
                            matchingRuns = matchingRuns
                                .Where(c => Extensions.GetProperty(c, list2[num5]).ToString().ToLower() == list[num5].ToLower())
                                .ToList();
                            num5++;
                        }

                        foreach (ConduitRunData runData in matchingRuns)
                        {
                            if (!string.IsNullOrEmpty(text2))
                            {
                                if (flag2)
                                {
                                    System.Reflection.PropertyInfo property = runData.GetType().GetProperties().Where(p => p.Name == text2).FirstOrDefault();
                                    if (!(property == (PropertyInfo)null))
                                    {
                                        // The in-memory value is changed first, then the same
                                        // value goes to the model through the shared Update fields
                                        // and UpdateRunParameter, which relies on the caller's
                                        // open transaction.
                                        property.SetValue(runData, string_2);
                                        UpdateParameterName = dataParameter2.dataParameter;
                                        UpdateParameterValue = string_2;
                                        UpdateRunId = runData.RunId;
                                        UpdateRunParameter(uiApp);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Computes the spreadsheet cells to write back from the model. Each run's key values are
        /// looked up in the rows below the header; for a matching row, every column whose rule
        /// allows export gets the run's value, and the first run to claim a cell keeps it.
        /// headerRow is the 1-based header row; UpdateFeederSchedule calls this only with a nonzero
        /// value.
        /// </summary>
        internal static List<FeederUpdate> GetFeederUpdates(UIApplication uiApp, string filePath, int headerRow = 0)
        {
            List<FeederUpdate> list = new List<FeederUpdate>();
            UIDocument uidocument = uiApp.ActiveUIDocument;
            Document document = uidocument.Document;
            DataTable dataTable = ConduitTools.ReadTable(filePath);

            if (dataTable is null)
                return new List<FeederUpdate>();

            List<string> list2 = new List<string>();
            List<DataColumn> list3 = new List<DataColumn>();
            List<string> list4 = new List<string>();

            foreach (
                DataParameter dataParameter in LFTSettings.lftSettings.dataParameters
                    .Where(c => c.key)
            )
            {
                string dataColumn = dataParameter.columnHeader;
                DataColumn dataColumn2 = null;

                foreach (DataColumn dataColumn3 in dataTable.Columns)
                {
                    // Unlike ImportSpreadsheet, column and header matching here ignores case.
                    if (dataColumn.ToLower() == dataColumn3.ColumnName.ToLower())
                    {
                        dataColumn2 = dataColumn3;
                    }
                }

                if (dataColumn2 == null)
                {
                    if (headerRow == 0)
                    {
                        for (int i = 0; i < dataTable.Rows.Count; i++)
                        {
                            DataRow dataRow = dataTable.Rows[i];

                            for (int j = 0; j < dataTable.Columns.Count; j++)
                            {
                                if (dataColumn.ToLower() 
                                    == dataRow[j].ToString().ToLower())
                                {
                                    dataColumn2 = dataTable.Columns[j];
                                    headerRow = i + 1;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int k = 0; k < dataTable.Columns.Count; k++)
                        {
                            if (dataColumn.ToLower() == 
                                dataTable.Rows[headerRow - 1][k].ToString().ToLower())
                            {
                                dataColumn2 = dataTable.Columns[k];
                                break;
                            }
                        }
                    }
                }

                // list4 collects the property name for each matched key, following the
                // ConduitParamNN numbering. list2 collects the header text and list3 the table
                // column, all at the same index.
                int num = 0;

                if (dataColumn2 != null)
                {
                    foreach (DataParameter dataParameter2 in LFTSettings.lftSettings.dataParameters)
                    {
                        if (dataParameter2.columnHeader == dataColumn)
                        {
                            list4.Add("ConduitParam" + (num + 1).ToString("00"));
                            break;
                        }
                        num++;
                    }
                    list2.Add(dataColumn);
                    list3.Add(dataColumn2);
                }
            }

            // Without any key column no row can be matched, so an empty list is returned after the
            // message.
            if (!list3.Any())
            {
                TaskDialog.Show("Error", "Current spreadsheet doesn't have the data parameter. Please add the following parameters to the file's header: " 
                    + string.Join(",", list2));

                return new List<FeederUpdate>();
            }

            // A snapshot of RunData, also passed to the summing helpers.
            List<ConduitRunData> list5 = RunData.ToList();
            
            foreach (ConduitRunData conduitRunData in list5)
            {
                // list6 holds this run's key values in the same order as the property names in
                // list4.
                List<string> list6 = new List<string>();

                using (List<string>.Enumerator enumerator3 = list4.GetEnumerator())
                {
                    while (enumerator3.MoveNext())
                    {
                        string prop = enumerator3.Current;
                        System.Reflection.PropertyInfo propertyInfo = 
                            conduitRunData.GetType()
                                .GetProperties()
                                .Where(p => p.Name == prop)
                                .FirstOrDefault();

                        if (!(propertyInfo == (PropertyInfo)null))
                        {
                            list6.Add(propertyInfo.GetValue(conduitRunData).ToString());
                        }
                    }
                }

                // m starts at headerRow, which as a 0-based index is the first row after the
                // 1-based header row.
                for (int m = headerRow; m < dataTable.Rows.Count; m++)
                {
                    // Counts key columns whose header and cell both match this run's values; a row
                    // matches when the count equals the number of keys. With keys Tag and Panel, a
                    // row where both agree counts 2 and matches.
                    int num2 = 0;
                    for (int n = 0; n < dataTable.Columns.Count; n++)
                    {
                        for (int num4 = 0; num4 < list4.Count; num4++)
                        {
                            if (dataTable.Rows[headerRow - 1][n].ToString().ToLower() 
                                == list2[num4].ToLower() && dataTable.Rows[m][n].ToString().ToLower() 
                                == list6[num4].ToLower())
                            {
                                num2++;
                            }
                        }
                    }

                    if (num2 == list2.Count)
                    {
                        for (int num5 = 0; num5 < dataTable.Columns.Count; num5++)
                        {
                            // A cell already filled by an earlier run is left to that run.
                            if (!list.Any(
                                    c => c.rowIndex == m &&
                                    c.columnIndex == num5
                                )
                            )
                            {
                                // The column is identified by its header text, compared
                                // case-insensitively with each rule's FeederScheduleColumn.
                                string q_criteria_name = dataTable.Rows[headerRow - 1][num5].ToString().ToLower();
                                FeederRule feederRule = 
                                    CurrentFeederSchedule.FeederRules.Where(
                                        q_ => q_.FeederScheduleColumn.ToLower() == q_criteria_name
                                    ).FirstOrDefault();

                                if (feederRule == null)
                                {
                                    // Same rebuild as in ApplySpreadsheetRow; the rebuilt list
                                    // stays on the schedule.
                                    CurrentFeederSchedule.FeederRules = BuildFeederRules(CurrentFeederSchedule.FeederRules);
                                    feederRule = 
                                        CurrentFeederSchedule.FeederRules
                                            .Where(
                                                q_ => q_.FeederScheduleColumn.ToLower() == q_criteria_name
                                            ).FirstOrDefault();
                                }
                                if (feederRule != null && feederRule.Export)
                                {
                                    string newValue = string.Empty;

                                    // The SWG column takes SumBendAngles and the INT column
                                    // SumRunLengths, both over all runs sharing this run's key
                                    // values.
                                    if (CalculatedColumns.Contains(feederRule.DataManagerColumn))
                                    {
                                        if (feederRule.DataManagerColumn == "Conduit Length (SWG)")
                                            newValue = SumBendAngles(document, list5, list4, list6);

                                        else if (feederRule.DataManagerColumn == "Conduit Length (INT)")
                                            newValue = SumRunLengths(document, list5, list4, list6);
                                    }
                                    else
                                    {
                                        // For other columns, the rule's DataManagerColumn is
                                        // matched to a data parameter ignoring case, giving the
                                        // ConduitParamNN property to read from this run.
                                        string property_key = string.Empty;
                                        int key_index = 0;

                                        foreach (DataParameter dataParameter3 in LFTSettings.lftSettings.dataParameters)
                                        {
                                            if (dataParameter3.columnHeader.ToLower() == feederRule.DataManagerColumn.ToLower())
                                            {
                                                property_key = "ConduitParam" + (key_index + 1).ToString("00");
                                                break;
                                            }
                                            key_index++;
                                        }

                                        // Rules whose DataManagerColumn matches no data parameter
                                        // are skipped.
                                        if (string.IsNullOrEmpty(property_key))
                                            continue;

                                        System.Reflection.PropertyInfo keyProperty = conduitRunData.GetType()
                                            .GetProperties()
                                            .Where(p => p.Name == property_key)
                                            .FirstOrDefault();

                                        if (keyProperty == (PropertyInfo)null)
                                            continue;

                                        newValue = keyProperty.GetValue(conduitRunData).ToString();
                                    }

                                    // Empty values produce no update, so existing cells are never
                                    // blanked.
                                    if (!string.IsNullOrEmpty(newValue))
                                        list.Add(new FeederUpdate
                                        {
                                            rowIndex = m,
                                            columnIndex = num5,
                                            newValue = newValue
                                        });
                                }
                            }
                        }
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Sums the lengths of all runs whose properties named in matchedDataParameters equal the
        /// values in matchedDataParameterKeys, ignoring case. Imperial returns feet to 4 decimals
        /// and metric millimetres to 2, so runs of 10 and 5.5 ft give "15.5" or "4724.4".
        /// </summary>
        private static string SumRunLengths(Document document, List<ConduitRunData> conduitRunDatas, List<string> matchedDataParameters, List<string> matchedDataParameterKeys)
        {
            double num = 0.0;
            List<ConduitRunData> list = new List<ConduitRunData>();

            foreach (ConduitRunData conduitRunData in conduitRunDatas)
            {
                bool flag = true;
                int index = 0;

                while (index < matchedDataParameters.Count)
                {
                    // Every key is compared even after a mismatch; a single mismatch excludes the
                    // run.
                    if (conduitRunData.GetType().GetProperties()
                            .Where(p => p.Name == matchedDataParameters[index])
                            .FirstOrDefault()
                            .GetValue(conduitRunData, null).ToString().ToLower() !=
                        matchedDataParameterKeys[index].ToLower()
                    )
                    {
                        flag = false;
                    }

                    index++;
                }

                if (flag)
                {
                    list.Add(conduitRunData);
                }
            }

            // Lengths are summed in feet before any conversion.
            foreach (ConduitRunData conduitRunData2 in list)
            {
                ConduitRun conduitRun = 
                    (document.GetElement(new ElementId(conduitRunData2.RunId))
                    as ConduitRun);

                num += ((CableTrayConduitRunBase)conduitRun).Length;
            }

            if (LFTRibbon.unitSystem == "imperial")
            {
                return Math.Round(num, 4).ToString();
            }

            return Math.Round((num * 12d * 25.4), 2).ToString();
        }
        /// <summary>
        /// Sums Bend Angle in whole degrees over the bends of every run whose key values match, a
        /// bend being an element of category id -2008128 with part type 5. Bends of 90, 90 and 45
        /// degrees give "225".
        /// </summary>
        private static string SumBendAngles(Document document, List<ConduitRunData> conduitRunDatas, List<string> matchedDataParameters, List<string> matchedDataParameterKeys)
        {
            double num = 0.0;
            List<ConduitRunData> list = new List<ConduitRunData>();

            foreach (ConduitRunData conduitRunData in conduitRunDatas)
            {
                bool flag = true;
                int index = 0;

                while (index < matchedDataParameters.Count)
                {
                    if (
                        conduitRunData.GetType().GetProperties()
                            .Where(p => p.Name == matchedDataParameters[index])
                            .FirstOrDefault()
                            .GetValue(conduitRunData, null).ToString().ToLower() !=
                        matchedDataParameterKeys[index].ToLower()
                    )
                    {
                        flag = false;
                    }

                    index++;
                }

                if (flag)
                {
                    list.Add(conduitRunData);
                }
            }
            List<ElementId> list2 = new List<ElementId>();

            foreach (ConduitRunData conduitRunData2 in list)
            {
                ConduitRun conduitrun =
                    (document.GetElement(new ElementId(conduitRunData2.RunId))
                    as ConduitRun);

                list2.AddRange(
                    ConduitTools.GetRunElements(
                        document, (FilteredElementCollector)null, conduitrun, true
                    )
                );
            }

            foreach (ElementId elementId in list2)
            {
                Element element = document.GetElement(elementId);

                if (element.Category.Id.IntegerValue == -2008128 && 
                    ConduitTools.GetPartType(element) == 5
                )
                {
                    Parameter parameter = 
                        ConduitTools.GetParameter(element, "Bend Angle", 
                            BuiltInParameter.ALL_MODEL_TYPE_COMMENTS
                        );

                    if (parameter != null)
                    {
                        // Each angle is rounded to whole degrees before adding, so the total is a
                        // sum of rounded values.
                        num += Math.Round(parameter.AsDouble() * 57.29577951308232);
                    }
                }
            }

            return Math.Round(num, 0).ToString();
        }
        /// <summary>
        /// Rebuilds the bend offset table for the conduit types and sizes in the document. Existing
        /// offsets are kept when they match by type name and nominal diameter, or by type name and
        /// display size; every other size gets a new default offset. Offsets for types or sizes not
        /// in the document are dropped when the new list replaces the settings.
        /// </summary>
        internal static void LoadBendOffsets(UIApplication uiApp)
        {
            Document document = uiApp.ActiveUIDocument.Document;

            ConduitTypeNames = new List<string>();

            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            List<ConduitSize> list = new List<ConduitSize>();
            List<BendOffset> list2 = new List<BendOffset>();

            try
            {
                // present is cleared first; only offsets matched by nominal diameter or newly
                // created end up marked present.
                foreach (BendOffset bendOffset in LFTSettings.lftSettings.bendOffsets)
                {
                    bendOffset.present = false;
                }

                FilteredElementCollector collector = new FilteredElementCollector(document);
                // OfCategory and WhereElementIsElementType narrow the collector in place, so the
                // loop below sees conduit types only; the returned element list is not kept.
                collector.OfCategory(
                    BuiltInCategory.OST_Conduit
                ).WhereElementIsElementType().ToElements();

                foreach (ConduitType conduitType in collector)
                {
                    // Types are keyed by their standard's display text; only the first type seen
                    // for each standard is kept, so ConduitTypeNames has one name per standard.
                    string text = (
                        ConduitTools.GetParameter((conduitType as Element), null, 
                            BuiltInParameter.RBS_CONDUIT_STANDARD_TYPE_PARAM
                        ).AsValueString());

                    if (!dictionary.ContainsKey(text))
                    {
                        dictionary.Add(text, conduitType.Name);
                        ConduitTypeNames.Add(conduitType.Name);
                    }
                }
                
                ConduitTypeNames.Sort();

                // Sizes come from the document's conduit size settings, taking the groups whose
                // standard name matches a dictionary key.
                ConduitSizeSettings conduitSizeSettings = ConduitSizeSettings.GetConduitSizeSettings(document);

                foreach (KeyValuePair<string, string> pair in dictionary)
                {
                    foreach (KeyValuePair<string, ConduitSizes> conduitSize 
                        in conduitSizeSettings.Where(c => c.Key == pair.Key))
                    {
                        foreach (Autodesk.Revit.DB.Electrical.ConduitSize size in conduitSize.Value)
                        {
                            string conduitSizeDisplay = string.Empty;

                            // Display size: imperial uses feet-inches of the nominal diameter in
                            // inches; metric keeps only the whole millimetres before the decimal
                            // point, so 0.0625 ft, which is 19.05 mm, shows as "19".
                            if (LFTRibbon.unitSystem == "imperial")
                            {
                                conduitSizeDisplay = ConduitTools.ConvertToFeetInches((size.NominalDiameter * 12d).ToString(),
                                    LFTSettings.lftSettings.rounding);
                            }
                            else
                            {
                                conduitSizeDisplay = Regex.Match(Math.Round(size.NominalDiameter * 12.0 * 25.4, 2).ToString(), "^\\d+").Value;
                            }

                            if (!list.Where(c => c.ConduitType == conduitSize.Key 
                                && c.NominalDiameter == size.NominalDiameter
                            ).Any())
                            {
                                list.Add(new ConduitSize
                                {
                                    ConduitType = pair.Value,
                                    NominalDiameter = size.NominalDiameter,
                                    Size = conduitSizeDisplay
                                });
                            }
                        }
                    }
                }

                foreach (ConduitSize conduitSize2 in list)
                {
                    BendOffset bendOffset2 = LFTSettings.lftSettings.bendOffsets
                        .Where(bo => bo.familyType == conduitSize2.ConduitType && 
                        bo.conduitSize == conduitSize2.NominalDiameter)
                        .FirstOrDefault();

                    // Matched by type name and nominal diameter: kept and marked present.
                    if (bendOffset2 != null)
                    {
                        list2.Add(bendOffset2);
                        bendOffset2.present = true;
                    }
                    else if ((bendOffset2 = LFTSettings.lftSettings.bendOffsets
                        .Where(bo => bo.familyType == conduitSize2.ConduitType && bo.conduitSizeDisplay == conduitSize2.Size)
                        .FirstOrDefault()) != null)
                    {
                        // Matched only by display size: kept, while present stays false from the
                        // reset above.
                        list2.Add(bendOffset2);
                    }
                    else
                    {
                        // A size with no stored offset gets a default display of 12 inches or 305
                        // mm, with a numeric offset of 0.
                        string str = string.Empty;

                        if (LFTRibbon.unitSystem == "imperial")
                        {
                            str = "12\"";
                        }
                        else
                        {
                            str = "305mm";
                        }

                        list2.Add(new BendOffset
                        {
                            familyType = conduitSize2.ConduitType,
                            conduitSize = conduitSize2.NominalDiameter,
                            conduitSizeDisplay = conduitSize2.Size,
                            offsetDisplay = str,
                            offset = 0.0,
                            present = true
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error getting bend offsets: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }

            // Assigned even after an exception, so the settings then hold only the offsets built
            // before the failure.
            LFTSettings.lftSettings.bendOffsets = list2;
        }
        /// <summary>
        /// Records the first conduit of each selected run in FirstConduitIds, then shows the Sync
        /// Data progress window inside a transaction, committing unless it was cancelled.
        /// </summary>
        internal static void ConfigureBendOffsets(UIApplication uiApp)
        {
            try
            {
                UIDocument uidocument = uiApp.ActiveUIDocument;
                Document document = uidocument.Document;

                FirstConduitIds = new List<ElementId>();

                foreach (int conduitRunId in SelectedRunIds)
                {
                    ConduitRun conduitrun = (document.GetElement(new ElementId(conduitRunId)) as ConduitRun);
                    List<ElementId> list = ConduitTools.GetRunElements(document, (FilteredElementCollector)null, conduitrun, true);
                    Element element = null;

                    // First in the order GetRunElements returns; runs without any conduit add
                    // nothing, so FirstConduitIds can be shorter than SelectedRunIds.
                    foreach (ElementId elementId in list)
                    {
                        element = document.GetElement(elementId);

                        if (element is Conduit)
                        {
                            FirstConduitIds.Add(element.Id);
                            break;
                        }
                    }
                }

                using (Transaction transaction = new Transaction(document, "Configure Bend Offsets"))
                {
                    transaction.Start();

                    frmProgressBar frmProgressBar = 
                        new frmProgressBar(
                            "Sync Data", 
                            uidocument, 
                            string.Empty, 
                            0
                        );

                    frmProgressBar.ShowDialog();

                    if (LFTRequestHandler.IsCanceled)
                    {
                        transaction.RollBack();
                    }
                    else
                    {
                        transaction.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error configuring bend offsets: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Shows the Sync Selection progress window inside a transaction, rolling back if it was
        /// cancelled and committing otherwise.
        /// </summary>
        internal static void ConfigureClinging(UIApplication uiApp)
        {
            try
            {
                UIDocument uidocument = uiApp.ActiveUIDocument;
                Document document = uidocument.Document;

                using (Transaction transaction =
                    new Transaction(document, "Configure Bend Offsets" )
                )
                {
                    transaction.Start();

                    frmProgressBar frmProgressBar = 
                        new frmProgressBar("Sync Selection", 
                           uidocument, string.Empty, 0
                        );
                    
                    frmProgressBar.ShowDialog();

                    if (LFTRequestHandler.IsCanceled)
                    {
                        transaction.RollBack();
                    }
                    else
                    {
                        transaction.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error configuring clinging: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// Writes each given value to every listed element where the parameter is writable,
        /// skipping elements whose current text already equals it so unchanged values cause no
        /// model change. The caller must have a transaction open.
        /// </summary>
        internal static void UpdateParameterValues(Document document, List<ElementId> elementids, List<ParameterValue> updateProperties)
        {
            try
            {
                // Outer loop over values, inner over elements, so each element is fetched once per
                // value.
                foreach (ParameterValue parameterValue in updateProperties)
                {
                    foreach (ElementId id in elementids)
                    {
                        Element element = document.GetElement(id);
                        Parameter parameter = 
                            ConduitTools.GetParameter(element, parameterValue.Parameter, 
                                BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        if (parameter != null && !parameter.IsReadOnly)
                        {
                            bool updateable = false;

                            // The current value is read as text and compared with the new text
                            // exactly, including case.
                            if (ConduitTools.GetParameterValue(element, parameterValue.Parameter, out updateable) != parameterValue.Value)
                            {
                                parameter.Set(parameterValue.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error updating parameter values: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }
        }
        /// <summary>
        /// For each non-identifier data parameter, takes the value from the first non-run element
        /// that has it set and reports it updateable. Empty values count only when includeEmpty is
        /// true. At most one entry per parameter is returned, in settings order.
        /// </summary>
        internal static List<ParameterValue> GetConfigurableParameterValues(Document document, List<ElementId> elementIds, bool includeEmpty = false)
        {
            List<ParameterValue> list = new List<ParameterValue>();

            try
            {
                foreach (DataParameter dataParameter in LFTSettings.lftSettings.dataParameters
                    .Where(dp => !dp.identifier)
                )
                {
                    foreach (ElementId elementId in elementIds)
                    {
                        Element element = document.GetElement(elementId);

                        // The run element itself is skipped; only its members supply values.
                        if (!(element is ConduitRun))
                        {
                            Parameter parameter =
                                ConduitTools.GetParameter(element, dataParameter.dataParameter,
                                    BuiltInParameter.ALL_MODEL_TYPE_COMMENTS
                                );

                            if (parameter != null && parameter.HasValue)
                            {
                                string parameterValue = string.Empty;
                                bool updateable = false;
                                parameterValue = 
                                    ConduitTools.GetParameterValue(element, dataParameter.dataParameter, 
                                        out updateable
                                    );

                                if ((!string.IsNullOrEmpty(
                                        parameterValue) | includeEmpty) && updateable)
                                {
                                    list.Add(new ParameterValue
                                    {
                                        Parameter = dataParameter.dataParameter,
                                        Value = parameterValue,
                                        updateable = updateable
                                    });
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error getting configurable data: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }

            return list;
        }
        /// <summary>
        /// Gathers the ids reachable from an element through connected conduits and fittings, plus
        /// the run id of each conduit met. From each connector of the start element, the walk
        /// follows a chain, taking at each step the first traversable neighbour, until none is
        /// left. The list doubles as the visited set, and a start element that fails IsTraversable
        /// gives an empty list.
        /// </summary>
        internal static List<ElementId> CollectConnectedElements(Document document, Element element)
        {
            List<ElementId> list = new List<ElementId>();
            try
            {
                if (!IsTraversable(element, list))
                {
                    return list;
                }

                list.Add(element.Id);
                // Conduits also contribute their run id, added once.
                if (element is Conduit && 
                    !list.Contains((element as Conduit).RunId))
                {
                    list.Add((element as Conduit).RunId);
                }

                Element element2 = element;

                foreach (ConnectorInfo connectorInfo in ConduitTools.GetConnectors(document, element2, false))
                {
                    element2 = null;

                    // Each connector of the start element begins a separate chain, so a conduit
                    // connected at both ends is explored in both directions.
                    if (IsTraversable(connectorInfo.conOwner, list))
                    {
                        list.Add(connectorInfo.conOwner.Id);

                        if (connectorInfo.conOwner is Conduit && 
                            !list.Contains((connectorInfo.conOwner as Conduit).RunId))
                        {
                            list.Add((connectorInfo.conOwner as Conduit).RunId);
                        }

                        element2 = connectorInfo.conOwner;

                        do
                        {
                            // Within a chain only the first traversable neighbour of each element
                            // is followed before moving on.
                            foreach (ConnectorInfo connectorInfo2 in 
                                ConduitTools.GetConnectors(document, element2, false))
                            {
                                element2 = null;

                                if (IsTraversable(connectorInfo2.conOwner, list))
                                {
                                    list.Add(connectorInfo2.conOwner.Id);
                                    if (connectorInfo2.conOwner is Conduit && 
                                        !list.Contains((connectorInfo2.conOwner as Conduit).RunId)
                                    )
                                    {
                                        list.Add((connectorInfo2.conOwner as Conduit).RunId);
                                    }
                                    element2 = connectorInfo2.conOwner;
                                    break;
                                }
                            }
                        }
                        while (element2 != null);
                    }
                }
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error collecting family data from conduit ids: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }

            return list;
        }
        /// <summary>
        /// An element is traversable when it is not null, not yet in passedIds, has category id
        /// -2008132 or -2008128, and in the second case has part type 5 or 13. An exception while
        /// checking is logged and the element then counts as traversable.
        /// </summary>
        private static bool IsTraversable(Element element, List<ElementId> passedIds)
        {
            try
            {
                if (element is null)
                    return false;

                if (passedIds.Contains(element.Id))
                {
                    return false;
                }

                if (element.Category.Id.IntegerValue != -2008132
                    && element.Category.Id.IntegerValue != -2008128)
                    return false;

                if (element.Category.Id.IntegerValue == -2008128
                    && ConduitTools.GetPartType(element) != 5
                    && ConduitTools.GetPartType(element) != 13)
                    return false;
            }
            catch (Exception exception)
            {
                LFTRibbon.Logger.Error(exception, 
                    "Error comparing conduit data to collected conduit data: "
                    + exception.Message
                    + " See trace file for more information."
                );
            }

            return true;
        }
    }
}
