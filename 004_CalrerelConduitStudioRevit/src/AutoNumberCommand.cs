/*
 * Numbers conduit runs by writing a prefix plus a zero-padded counter into a configured target
 * parameter, either one pick at a time, by walking outward from one picked conduit through
 * connected elements, or across every run in a prepared list. Each entry point reads the counter
 * from the shared settings object and takes a format string from GetNumberPlaceholder based on the
 * counter text's length. It expands bracketed parameter names in the prefix through
 * ParseRemarkText and writes the text inside a transaction per numbered element or run. After each
 * number the incremented counter is stored back into the settings, so later calls continue from
 * it. When the ribbon's control flag is set, run remarks are also refreshed through
 * EditRemarksCommand.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Tools;
using Calrerel.ConduitStudio.Revit.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

namespace Calrerel.ConduitStudio.Revit
{
    internal class AutoNumberCommand
    {
        /// <summary>
        /// Run list read by AutoNumberRunToNumberedConduit; it must be assigned before that method
        /// runs, since it is iterated without a null check.
        /// </summary>
        internal static List<ConduitRunData> runsWithinWorkset { get; set; }
        /// <summary>
        /// Initiates the auto numbering of conduit by pick method.
        /// </summary>
        /// <param name="uiApp">The current Revit UIApplication.</param>
        internal static void InitiateAutoNumberConduit(UIApplication uiApp)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // Nothing is numbered unless EditRemarksCommand reports worksharing as enabled.
            if (!EditRemarksCommand.IsHostWorksharingEnabled())
            {
                return;
            }

            // The autoNumberRun option chooses the connectivity walk from one pick; otherwise the
            // user picks each element in turn.
            if (LFTSettings.lftSettings.autoNumberOptions.autoNumberRun)
            {
                AutoNumberRunVagueMethod(uiDoc, doc);
            }
            else
            {
                AutoNumberConduitVagueMethod(uiDoc, doc);
            }
        }

        /// <summary>
        /// Numbers a chain of runs from a single pick: the picked conduit's run gets the current
        /// number, then GetElementInRun finds the next conduit in an unnumbered run through
        /// connectors, and the loop repeats until none is found.
        /// </summary>
        private static void AutoNumberRunVagueMethod(UIDocument uiDoc, Document doc)
        {
            Reference pickedRef = null;
            // Convert.ToInt32 throws on non-numeric text, so startingNumber must hold digits.
            int currentnumber = Convert.ToInt32(LFTSettings.lftSettings.autoNumberOptions.startingNumber);

            string numbercount = AutoNumberCommand.GetNumberPlaceholder();

            // Connector distances in GetElementInRun are measured from this point, so it starts at
            // the picked point and then follows the walk.
            XYZ startPt = new XYZ(0, 0, 0);

            List<ElementId> processedElements = new List<ElementId>();

            //initial try to pick new run
            pickedRef = null;
            // Cancelling the pick throws; the empty catch leaves pickedRef null, so the loop below
            // does nothing and the method ends.
            try
            {
                ConduitSelectionFilter conduitSelectionFilter = new ConduitSelectionFilter(doc);
                pickedRef = uiDoc.Selection.PickObject(ObjectType.Element, conduitSelectionFilter, "Select a run");
                startPt = pickedRef.GlobalPoint;
            }
            catch { }

            Element elementInRun = null;

            if (pickedRef != null)
                elementInRun = doc.GetElement(pickedRef.ElementId);

            do
            {
                if (elementInRun != null)
                {
                    // GetElementInRun only ever returns conduits, so this check matters for the
                    // first pick: a picked fitting ends the walk before anything is numbered.
                    if (!(elementInRun is Autodesk.Revit.DB.Electrical.Conduit))
                    {
                        return;
                    }

                    // Each run is committed in its own transaction, so a later failure leaves
                    // earlier runs numbered.
                    Transaction tx = new Transaction(doc, "Proceed to set element numbers");
                    tx.Start();

                    //get elementname with selection incremental symbol - replaced with [Run Number] value
                    string elementName = LFTSettings.lftSettings.autoNumberOptions.prefix;

                    elementName = ParseRemarkText(elementInRun, elementName);



                    //get number placeholder
                    string number = currentnumber.ToString(numbercount);

                    //set view notes
                    SetConduitParameter(doc, elementInRun, elementName, number);


                    //testing run remarks update
                     if (LFTRibbon.controlPressed)
                    {
                        ConduitRun conduitRun = doc.GetElement(((Conduit)elementInRun).RunId) as ConduitRun;
                        EditRemarksCommand.UpdateLFTRunRemarks(doc, conduitRun, null, false);
                    }

                    currentnumber += 1;
                    // Persisting the counter lets the next pick or command continue from it; the
                    // stored text's length also decides GetNumberPlaceholder's format on the next
                    // call.
                    LFTSettings.lftSettings.autoNumberOptions.startingNumber = currentnumber.ToString(numbercount);

                    tx.Commit();

                    // The RunId, not the conduit's own id, is recorded, so the walk treats every
                    // conduit of this run as done.
                    processedElements.Add(((Conduit)elementInRun).RunId);

                    // startPt becomes the connector point where the walk left this element, so the
                    // next search measures from there.
                    elementInRun = GetElementInRun(doc, elementInRun, processedElements, startPt, out startPt);
                }
                

            } while (elementInRun != null);
        }

        /// <summary>
        /// Gets the element within a run.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="elementInRun">The element in run.</param>
        /// <param name="processedElements">The processed Elements.</param>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point</param>
        /// <returns>Element.</returns>
        private static Element GetElementInRun(Document doc, Element elementInRun, List<ElementId> processedElements, XYZ startPoint, out XYZ endPoint)
        {
            Element element = null;
            endPoint = startPoint;

            // Candidates are connected connectors whose conOwner is not yet processed; the one
            // farthest from startPoint wins, e.g. connectors 2 and 10 units away select the
            // 10-unit one, heading away from where the walk arrived.
            List<ConnectorInfo> conduitConnectorInfos = ConduitTools.GetConnectors(doc, elementInRun, false);
            
            ConnectorInfo furthestConInfo = null;
            double highestDist = double.MinValue;

            foreach (ConnectorInfo conInfo in conduitConnectorInfos)
            {
                if (conInfo.con.IsConnected && conInfo.conXyz.DistanceTo(startPoint) > highestDist && !processedElements.Contains(conInfo.conOwner.Id))
                {                   
                    furthestConInfo = conInfo;
                    highestDist = conInfo.conXyz.DistanceTo(startPoint);
                }
            }

            if (furthestConInfo == null)
            {
                return null;
            }

            if (furthestConInfo.conOwner == null)
            {
                return null;
            }

            if (processedElements.Contains(furthestConInfo.conOwner.Id))
            {
                return null;
            }

            // Recording the owner's id before recursing stops the walk from coming back through
            // the same fitting or conduit.
            processedElements.Add(furthestConInfo.conOwner.Id);

            // A conduit in a run not yet numbered is the result; a conduit of a processed run, or
            // any other element such as a fitting, is passed through by recursing from the chosen
            // connector point.
            if (furthestConInfo.conOwner is Conduit)
            {
                if (!processedElements.Contains(((Conduit)(furthestConInfo.conOwner as Conduit)).RunId))
                {
                    element = furthestConInfo.conOwner;
                }
                else
                {
                    element = GetElementInRun(doc, furthestConInfo.conOwner, processedElements, furthestConInfo.conXyz, out startPoint);
                }
            }
            else
            {
                element = GetElementInRun(doc, furthestConInfo.conOwner, processedElements, furthestConInfo.conXyz, out startPoint);
            }

            // endPoint is the connector chosen at this level, even when the returned element was
            // found deeper in the recursion.
            endPoint = furthestConInfo.conXyz;

            return element;
        }


        /// <summary>
        /// Auto Numbers the conduit using the vague method.
        /// </summary>
        /// <param name="uiDoc">The current Revit UIDocument.</param>
        /// <param name="doc">The current Revit Document.</param>
        private static void AutoNumberConduitVagueMethod(UIDocument uiDoc, Document doc)
        {
            Reference pickedRef = null;

            int currentnumber = Convert.ToInt32(LFTSettings.lftSettings.autoNumberOptions.startingNumber);

            string numbercount = AutoNumberCommand.GetNumberPlaceholder();

            List<ElementId> processedConduitIds = new List<ElementId>(); // used to track modified runs in case the same value should be used for all conduits within run

            // Repeats until a pick is cancelled; each accepted pick writes one number to a fitting
            // or to a conduit's whole run through SetConduitParameter.
            do
            {
                pickedRef = null;
                try
                {
                    ConduitSelectionFilter conduitSelectionFilter = new ConduitSelectionFilter(doc);
                    pickedRef = uiDoc.Selection.PickObject(ObjectType.Element, conduitSelectionFilter, "Select a run");
                }
                catch { }

                if (pickedRef != null)
                {
                    Element element = doc.GetElement(pickedRef.ElementId);

                    if (element == null)
                    {
                        return;
                    }

                    // Any element other than a conduit or conduit fitting ends the session instead
                    // of prompting again.
                    if (element.Category.Id.IntegerValue != ((int)BuiltInCategory.OST_Conduit) && element.Category.Id.IntegerValue != ((int)BuiltInCategory.OST_ConduitFitting))
                    {
                        return;
                    }

                    //get elementname with selection incremental symbol - replaced with [Run Number] value
                    string elementName = LFTSettings.lftSettings.autoNumberOptions.prefix;

                    //lexer
                    elementName = ParseRemarkText(element, elementName);

                    //get number placeholder
                    string number = currentnumber.ToString(numbercount);


                    bool proceed = true;

                    // Picking a conduit in a run already numbered this session asks for
                    // confirmation, showing the run's current value and the value that would be
                    // written; only the first command link sets proceed, any other result skips
                    // this pick.
                    if (element is Conduit && processedConduitIds.Contains(((Conduit)element).RunId))
                    {
                        proceed = false;
                        string currentNotes = GetCurrentElementParameter(doc, element);

                        TaskDialog td = new TaskDialog("Remarks Edit Preview");
                        td.MainContent = "Existing remark value: " + currentNotes + Environment.NewLine + "New remark value would have been: " + elementName + number + "\n\nProceed to add new number to this run?";
                        td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Proceed and continue", "Sets the new number on this run");
                        td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Stop auto numbering", "Ends the process");

                        TaskDialogResult result = td.Show();

                        switch (result)
                        {
                            case TaskDialogResult.CommandLink2:
                                break;
                            case TaskDialogResult.CommandLink1:
                                proceed = true;
                                break;
                        }
                    }
                    else
                    {
                        proceed = true;

                        // Fittings have no run id, so they are never recorded and never trigger
                        // the prompt.
                        if (element is Conduit)
                        {
                            processedConduitIds.Add(((Conduit)element).RunId);
                        }
                    }

                    // The counter only advances when a value is written, so skipped picks do not
                    // use up a number.
                    if (proceed)
                    {
                        //start transaction
                        Transaction tx = new Transaction(doc, "Proceed to set element numbers");
                        tx.Start();

                        //set target parameter
                        SetConduitParameter(doc, element, elementName, number);

                        //testing run remarks update
                        if (LFTRibbon.controlPressed && element is Conduit)
                        {
                            ConduitRun conduitRun = doc.GetElement(((Conduit)element).RunId) as ConduitRun;
                            EditRemarksCommand.UpdateLFTRunRemarks(doc, conduitRun, null, false);
                        }
                        //increment
                        currentnumber += 1;

                        LFTSettings.lftSettings.autoNumberOptions.startingNumber = currentnumber.ToString(numbercount);
                        tx.Commit();
                    }
                }

            } while (pickedRef != null);
        }
        /// <summary>
        /// Parse the text while replacing values for each.
        /// </summary>
        /// <param name="element">The target element.</param>
        /// <param name="remarkText">The text to parse.</param>
        /// <returns>string</returns>
        internal static string ParseRemarkText(Element element, string remarkText)
        {
            if (remarkText.Contains("["))
            {
                // Each segment after a '[' holds a parameter name up to its first ']'; e.g.
                // "CR-[Level]-" splits into "CR-" and "Level]-", so "[Level]" is replaced by that
                // parameter's string value.
                string[] fieldsBeginning = remarkText.Split('[');

                for (int i = 0; i < fieldsBeginning.Length; i++)
                {
                    if (fieldsBeginning[i].Contains("]"))
                    {
                        string paramName = fieldsBeginning[i].Substring(0, fieldsBeginning[i].IndexOf(']'));

                        Parameter param = ConduitTools.GetParameter(element, paramName);

                        // A missing or valueless parameter leaves its bracketed token in the text;
                        // Replace swaps every occurrence of the token at once.
                        if (param != null && param.HasValue)
                        {
                            remarkText = remarkText.Replace("[" + paramName + "]", param.AsString());
                        }
                    }
                }
            }

            return remarkText;
        }
        /// <summary>
        /// Gets the number placeholder for autonumbering.
        /// </summary>
        /// <returns>string</returns>
        internal static string GetNumberPlaceholder()
        {
            // The two-digit format is the fallback when the counter text is empty or longer than
            // five characters.
            string numberFormat = Properties.Settings.Default.numberTwoDigit;

            string startingNumVal = LFTSettings.lftSettings.autoNumberOptions.startingNumber;
            Convert.ToInt32(startingNumVal);

            // The choice rests on the text's length, not its value: "007" uses the three-digit
            // setting although it equals 7.
            if (startingNumVal.Length == 1)
            {
                numberFormat = Properties.Settings.Default.numberOneDigit;
            }
            if (startingNumVal.Length == 2)
            {
                numberFormat = Properties.Settings.Default.numberTwoDigit;
            }
            if (startingNumVal.Length == 3)
            {
                numberFormat = Properties.Settings.Default.numberThreeDigit;
            }
            if (startingNumVal.Length == 4)
            {
                numberFormat = Properties.Settings.Default.numberFourDigit;
            }
            if (startingNumVal.Length == 5)
            {
                numberFormat = Properties.Settings.Default.numberFiveDigit;
            }

            return numberFormat;
        }
        /// <summary>
        /// Sets the conduit parameter.
        /// </summary>
        /// <param name="doc">The current Revit Document.</param>
        /// <param name="element">The target element.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="number">The appended number.</param>
        internal static void SetConduitParameter(Document doc, Element element, string prefix, string number)
        {
            // An empty targetParameter setting makes numbering a no-op.
            if (string.IsNullOrEmpty(LFTSettings.lftSettings.autoNumberOptions.targetParameter))
            {
                return;
            }

            // A conduit's whole run receives the same value; a picked fitting, which has no run
            // id, receives it alone.
            ConduitRun conduitRun = element is Conduit ? doc.GetElement(((Conduit)element).RunId) as ConduitRun : null;

            List<ElementId> processedConduitIds = conduitRun == null ? new List<ElementId> { element.Id } : ConduitTools.GetRunElements(doc, (FilteredElementCollector)null, conduitRun, true);

            foreach (ElementId eleId in processedConduitIds)
            {
                Parameter param = ConduitTools.GetParameter(doc.GetElement(eleId), LFTSettings.lftSettings.autoNumberOptions.targetParameter);

                // Elements without the parameter, or with it read-only, are skipped silently; Set
                // needs the caller's open transaction.
                if (param != null)
                {
                    if (!param.IsReadOnly)
                    {
                        param.Set(prefix + number);
                    }
                }
            }
        }
        /// <summary>
        /// Gets the current element parameter.
        /// </summary>
        /// <param name="doc">The current Revit Document</param>
        /// <param name="element">The target element.</param>
        /// <returns>string</returns>
        internal static string GetCurrentElementParameter(Document doc, Element element)
        {
            string currentNotes = string.Empty;

            if (string.IsNullOrEmpty(LFTSettings.lftSettings.autoNumberOptions.targetParameter))
            {
                return currentNotes;
            }

            // The cast needs a conduit; the caller here passes a conduit whose run was already
            // numbered.
            ConduitRun conduitRun = doc.GetElement(((Conduit)element).RunId) as ConduitRun;

            List<ElementId> conduitIds = ConduitTools.GetRunElements(doc, (FilteredElementCollector)null, conduitRun, true);

            // Yields the first non-empty value among the run's elements; otherwise the result is
            // the last value read or an empty string.
            foreach (ElementId eleId in conduitIds)
            {
                Parameter param = ConduitTools.GetParameter(doc.GetElement(eleId), LFTSettings.lftSettings.autoNumberOptions.targetParameter);

                if (param != null && param.HasValue)
                {
                    currentNotes = param.AsString();

                    if (!string.IsNullOrEmpty(currentNotes))
                    {
                        break;
                    }
                }
            }

            return currentNotes;
        }
        /// <summary>
        /// Auto Numbers the conduit run to the numbered conduit.
        /// </summary>
        /// <param name="uiApp">The current revit UIApplication.</param>
        internal static void AutoNumberRunToNumberedConduit(UIApplication uiApp)
        {
            // An empty targetParameter setting makes the whole command a no-op.
            if (string.IsNullOrEmpty(LFTSettings.lftSettings.autoNumberOptions.targetParameter))
            {
                return;
            }

            Document doc = uiApp.ActiveUIDocument.Document;
            int currentnumber = Convert.ToInt32(LFTSettings.lftSettings.autoNumberOptions.startingNumber);

            string numbercount = AutoNumberCommand.GetNumberPlaceholder();

            // Each listed run gets one number, in list order, inside its own transaction.
            foreach (ConduitRunData cond in runsWithinWorkset)
            {
                ConduitRun run = doc.GetElement(new ElementId(cond.RunId)) as ConduitRun;

                string prefix = LFTSettings.lftSettings.autoNumberOptions.prefix;

                List<ElementId> processedConduitIds = ConduitTools.GetRunElements(doc, (FilteredElementCollector)null, run, true);

                // The prefix is expanded against each non-run element in turn; once a token is
                // replaced later elements no longer see it, so the first element holding that
                // parameter supplies the value.
                foreach (ElementId eleId in processedConduitIds)
                {
                    // The ConduitRun element is excluded from prefix expansion but still goes
                    // through the parameter writes below.
                    if (!(doc.GetElement(eleId) is Autodesk.Revit.DB.Electrical.ConduitRun))
                    {
                        prefix = AutoNumberCommand.ParseRemarkText(doc.GetElement(eleId), prefix);
                    }
                }

                //start transaction
                Transaction tx = new Transaction(doc, "Proceed to set element numbers");
                tx.Start();

                //get number placeholder
                string number = currentnumber.ToString(numbercount);

                // Every element of the run receives the same prefix and number.
                foreach (ElementId eleId in processedConduitIds)
                {
                    Parameter param = ConduitTools.GetParameter(doc.GetElement(eleId), LFTSettings.lftSettings.autoNumberOptions.targetParameter);

                    if (param != null)
                    {
                        if (!param.IsReadOnly)
                        {
                            param.Set(prefix + number);
                        }
                    }
                }

                //testing run remarks update
                if (LFTRibbon.controlPressed)
                {
                    EditRemarksCommand.UpdateLFTRunRemarks(doc, run, null, false);
                }

                //increment
                currentnumber += 1;

                // The incremented counter is saved so later numbering continues from it.
                LFTSettings.lftSettings.autoNumberOptions.startingNumber = currentnumber.ToString(numbercount);
                tx.Commit();
            }
        }       
    }
}
