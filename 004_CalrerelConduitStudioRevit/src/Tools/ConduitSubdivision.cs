/*
 * Cuts conduits into pieces no longer than the configured maximum length by shortening each
 * conduit, copying it past the cut and joining the two with a union fitting; it also removes or
 * lines up couplings and totals selection lengths. Entry points check the license and call
 * subdivideByPick, one pick at a time, or subdivideBySelection, which cuts several conduits per
 * pass and can roll back and retry a pass shorter. Both call breakConduit, whose returned id is
 * the next conduit to cut. Static fields carry state between calls: remainingLength and
 * reducedMaxLength shorten cuts, autoNumberCounter numbers conduits, and touchedIds lists what
 * refreshRunData updates.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.ConduitStudio.Revit;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Calrerel.ConduitStudio.Revit.Views;
using UTL_Helper_v3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Calrerel.ConduitStudio.Revit.Tools
{
    /// <summary>
    /// Holds only static members, so the fields below keep their values from one command to the
    /// next; the subdivide methods reset touchedIds and autoNumberCounter at the start of each
    /// command, while reducedMaxLength is cleared only when a pass is accepted or its retries run
    /// out.
    /// </summary>
    internal class ConduitSubdivision
    {
        internal static double lengthOffset = 0.0;
        /// <summary>
        /// Leftover length budget for the next cut. breakConduit uses it in place of the maximum
        /// when it is positive and smaller, then sets it back to zero; it is set again when a
        /// coupling's length is taken off (maximum 10 and a 0.5 coupling give 9.5) or when a short
        /// conduit is followed by bends and another conduit. The callers zero it before each new
        /// picked or selected conduit.
        /// </summary>
        internal static double remainingLength = 0.0;
        /// <summary>
        /// Shortened target length used while subdivideBySelection retries a pass; breakConduit
        /// prefers it over the maximum when it is positive and below it. It is derived from the
        /// retry count and cleared after a pass is accepted or when the reduction falls below the
        /// minimum length.
        /// </summary>
        internal static double reducedMaxLength = 0.0;
        /// <summary>
        /// breakConduit appends the near end point of every conduit it processes;
        /// subdivideBySelection starts a new list at the beginning of each pass.
        /// </summary>
        internal static List<XYZ> startPoints = new List<XYZ>();
        /// <summary>
        /// Ids of picked conduits, their runs and the ids breakConduit returned, collected so
        /// refreshRunData can update run data once the command ends. It can hold null, because
        /// breakConduit returns null when it makes no cut, and refreshRunData skips those entries.
        /// </summary>
        internal static List<ElementId> touchedIds = new List<ElementId>();
        /// <summary>
        /// Point the next cut is measured from: breakConduit starts at whichever end of the conduit
        /// lies nearer to it. It comes from the user's click and is later moved to the location of
        /// the coupling just placed.
        /// </summary>
        private static XYZ pickPoint = null;
        /// <summary>
        /// Number given to the next auto-numbered conduit. Zero means not yet seeded, in which case
        /// breakConduit reads the starting number from the settings before using it.
        /// </summary>
        private static int autoNumberCounter = 0;
        /// <summary>
        /// Bends passed so far while breakConduit looks past a short conduit; compared with the
        /// maximum bend setting and set back to zero before each top-level breakConduit call.
        /// </summary>
        private static int bendCount = 0;

        /*
         * This function attempts to make a new conduit run by 
         * selecting a conduit or rigid conduit. The function
         * will break all bends that are equal in distance or
         * less than the user's maximum conduit length setting.
         * This function consitutes a single pick operation only.
         */
        private static void
    subdivideByPick(UIDocument uidoc,
    Document doc, bool followRun, bool ignoreRun)
        {
            // When auto numbering is on and its settings dialog is enabled, the dialog is shown
            // modally before any pick; a false dialog result ends the command with nothing
            // changed.
            if (LFTSettings.lftSettings.OpenAutoNumberSettings && LFTSettings.lftSettings.autoNumber)
            {
                using (frmAutoNumber autonumber = new frmAutoNumber(false))
                {
                    // Setting Owner through WindowInteropHelper parents the WPF dialog to the host
                    // process's main window handle, so it opens over Revit rather than as an
                    // unowned top-level window.
                    System.Windows.Interop.WindowInteropHelper mainWindow = new System.Windows.Interop.WindowInteropHelper(autonumber)
                    {
                        Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle
                    };
                    autonumber.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    autonumber.ShowDialog();
                    if (!autonumber.DialogResult.Value)
                    {
                        return;
                    }
                }
            }
            // Fresh state for this command: an empty touched list and a counter of zero, so the
            // first numbered conduit is seeded from the saved starting number.
            touchedIds.Clear();
            autoNumberCounter = 0;
            Reference vr = null;
            // Each iteration handles one pick; the loop ends when a pick yields no reference,
            // which is what cancelling the prompt does.
            do
            {
                ElementId conAddedId = null;
                pickPoint = null;
                vr = null;

                // PickObject throws OperationCanceledException when the user presses Esc; the
                // empty catch swallows that and any other pick failure and leaves vr null, which
                // ends the loop.
                try
                {
                    // The filter limits what the cursor can pick; the third PickObject argument is
                    // the status prompt.
                    ISelectionFilter selFilter =
                        new ConduitSelectionFilter(doc);
                    vr = uidoc.Selection.PickObject(ObjectType.Element,
                        selFilter, b.bu.뉴뉘());

                    // GlobalPoint is the model point where the element was clicked, so the cut is
                    // measured from the conduit end nearest the user's click.
                    pickPoint = vr.GlobalPoint;
                }
                catch
                {
                }

                if (vr != null)
                {
                    Element conduit = doc.GetElement(vr.ElementId);
                    // A missing element ends the whole command at once, returning before the
                    // refreshRunData call at the end.
                    if (conduit == null)
                    {
                        return;
                    }
                    // Only conduits and conduit fittings go further; a fitting is accepted because
                    // breakConduit can start from a coupling and move on to the conduit beyond it.
                    if (conduit.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit
                        && conduit.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                    {
                        return;
                    }
                    // Each pick starts with the full maximum length as its budget.
                    remainingLength = 0.0;
                    // One transaction per pick. breakConduit may commit and restart it when it
                    // auto-numbers, so it must receive this same started transaction, and it hands
                    // it back started.
                    Transaction CreateBendTran = new Transaction(doc, b.bu.눚눤());
                    CreateBendTran.Start();
                    conAddedId = vr.ElementId;

                    // The picked element is recorded even if no cut follows.
                    if (!touchedIds.Contains(conAddedId))
                    {
                        touchedIds.Add(conAddedId);
                    }

                    // With LFTRibbon.Start set, the conduit's run is recorded as well, so
                    // refreshRunData rebuilds that run's stored data.
                    if (conduit is Conduit && LFTRibbon.Start)
                    {
                        Conduit condConduit = conduit as Conduit;
                        // RunId can name an element that is not a ConduitRun, in which case the
                        // as-cast gives null and nothing is added.
                        ConduitRun condRun = doc.GetElement(condConduit.RunId) as ConduitRun;
                        if (condRun != null)
                        {
                            if (!touchedIds.Contains(condRun.Id))
                            {
                                touchedIds.Add(condRun.Id);
                            }
                        }
                    }

                    // followRun chains cuts: each call returns the id of the next conduit to cut,
                    // normally the piece beyond the new coupling, and null once nothing more is
                    // cut, which ends the loop. Example with maximum 10, minimum 1 and a 25-long
                    // conduit picked at one end: the cut lands at 10, then 10 into the roughly 15
                    // left, then the last piece of about 5 goes to the short-conduit rules.
                    if (followRun)
                    {
                        do
                        {
                            try
                            {
                                Element newElement = null;
                                // bendCount restarts for every cut, so the bend limit applies per
                                // cut rather than per run.
                                bendCount = 0;
                                LFTRibbon.Logger.Info(b.bu.눢뉝());
                                conAddedId = breakConduit(doc,
                                    conAddedId, pickPoint, ignoreRun, false, CreateBendTran, out newElement);
                                // Committing after every cut puts each cut in its own transaction;
                                // restarting hands breakConduit an open transaction on the next
                                // iteration.
                                CreateBendTran.Commit();
                                CreateBendTran.Start();
                                
                                if (newElement != null)
                                {
                                    // The next cut is measured from the new coupling, so
                                    // breakConduit starts from the end of the remainder piece that
                                    // touches it.
                                    ConduitTools.GetLocationPoint(out pickPoint, newElement);
                                }

                                // On the last iteration the returned id is null and a null is
                                // recorded; refreshRunData skips it.
                                if (!touchedIds.Contains(conAddedId))
                                {
                                    touchedIds.Add(conAddedId);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error raised outside breakConduit, such as from the
                                // transaction calls, is shown in a dialog with its message
                                // appended.
                                TaskDialog.Show(b.bu.뉴(), b.bu.눢늏() + Environment.NewLine + ex.Message);
                            }
                        }

                        while (conAddedId != null);
                    }
                    else
                    {
                        // Without followRun only one cut is made per pick; whatever lies beyond it
                        // is left for a later pick.
                        try
                        {
                            Element newElement = null;
                            bendCount = 0;
                            LFTRibbon.Logger.Info(b.bu.눢뉝());
                            // conAddedId here only feeds touchedIds; the next pick starts over
                            // from a new click.
                            conAddedId = breakConduit(doc,
                                conAddedId, pickPoint, ignoreRun, false, CreateBendTran, out newElement);
                            if (!touchedIds.Contains(conAddedId))
                            {
                                touchedIds.Add(conAddedId);
                            }
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show(b.bu.뉴(), b.bu.눢늏() + Environment.NewLine + ex.Message);
                        }
                    }

                    // Commits this pick's transaction, which by now may be one that breakConduit
                    // restarted.
                    CreateBendTran.Commit();
                }
            }
            while (vr != null);

            // Run data is rebuilt once, after the user stops picking, for everything recorded in
            // touchedIds.
            refreshRunData(doc);
        }

        /*
         * This function attempts to make a new conduit run by 
         * selecting a conduit or rigid conduit. The function
         * will break all bends that are equal in distance or
         * less than the user's maximum conduit length setting.
         * This function can group disconnected runs, which will
         * require the user to span the marquee across those 
         * disconnected conduit runs.
         */
        private static void
    subdivideBySelection(UIDocument uidoc,
    Document doc, bool followRun, bool checkLengths, bool ignoreRun)
        {
            // Same optional auto-number dialog as for picks; a false result ends the command
            // before anything is selected.
            if (LFTSettings.lftSettings.OpenAutoNumberSettings && LFTSettings.lftSettings.autoNumber)
            {
                using (frmAutoNumber autonumber = new frmAutoNumber(false))
                {
                    System.Windows.Interop.WindowInteropHelper mainWindow = new System.Windows.Interop.WindowInteropHelper(autonumber)
                    {
                        Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle
                    };
                    autonumber.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    autonumber.ShowDialog();
                    if (!autonumber.DialogResult.Value)
                    {
                        return;
                    }
                }
            }
            // Fresh touched list and counter for this command, as in subdivideByPick.
            touchedIds.Clear();
            autoNumberCounter = 0;
            IList<Reference> vr = null;
            // Ids to cut in the current round or pass, refilled from the selection, the picks or a
            // queue.
            List<ElementId> lstElemIds = new List<ElementId>();
            // Follow-run queue: conduit id mapped to the point its next cut is measured from,
            // filled after an accepted pass or restored for a retry; while it is non-empty the
            // pass loop repeats.
            Dictionary<ElementId, XYZ> dicConduitsDone = new Dictionary<ElementId, XYZ>();
            // Queue used without followRun: the conduits returned by the last round, each with the
            // location of the coupling placed before it; while non-empty the selection loop runs
            // another round.
            Dictionary<ElementId, XYZ> dicConduitSortList = new Dictionary<ElementId, XYZ>();
            // Copy of the follow-run starting points for the current pass, used to look up each
            // conduit's start and to refill the queue when a pass is retried.
            Dictionary<ElementId, XYZ> dicConduitsDone2 = new Dictionary<ElementId, XYZ>();
            // Same role as the copy above, for the non-follow queue.
            Dictionary<ElementId, XYZ> dicConduitSortList2 = new Dictionary<ElementId, XYZ>();
            // New coupling id mapped to the conduit id breakConduit returned when placing it, for
            // the current pass only.
            Dictionary<ElementId, ElementId> dicConduits = new Dictionary<ElementId, ElementId>();
            // Current conduit, overwritten with each breakConduit result.
            ElementId conduitId = null;

            // Each round takes a set of conduits, asks for a start point and cuts them in one or
            // more passes; it repeats while either queue still holds conduits.
            do
            {
                pickPoint = null;
                vr = null;
                lstElemIds.Clear();
                dicConduitsDone.Clear();
                // Elements already selected in the view are used instead of prompting for a
                // multi-pick.
                if (uidoc.Selection.GetElementIds().Count() > 0)
                {
                    lstElemIds = uidoc.Selection.GetElementIds().ToList();
                }

                // Conduits queued by the previous round replace the selection, and their coupling
                // locations are kept as per-conduit start points.
                if (dicConduitSortList.Count() > 0)
                {
                    lstElemIds = dicConduitSortList.Keys.ToList();
                    dicConduitSortList2 = new Dictionary<ElementId, XYZ>(dicConduitSortList);
                    dicConduitSortList.Clear();
                }

                try
                {
                    // The multi-pick prompt appears only when nothing is selected or queued; the
                    // first reference's point stands in as the start point until the single pick
                    // below replaces it.
                    if (lstElemIds.Count() == 0)
                    {
                        ISelectionFilter selFilter =
                            new ConduitSelectionFilter(doc);
                        vr = uidoc.Selection.PickObjects(ObjectType.Element,
                            selFilter, b.bu.눢늈());
                        // PickObjects returning an empty list would throw on the index here and
                        // land in the catch below.
                        pickPoint = vr[0].GlobalPoint;
                    }
                }
                catch
                {
                    // Cancelling clears the queues and the id list, so the round stops at the
                    // empty-list check below.
                    dicConduitSortList.Clear();
                    dicConduitsDone.Clear();
                    lstElemIds.Clear();
                }

                // A single pick then sets the point every cut in this round is measured from; this
                // prompt also appears in later rounds that run from a queue.
                try
                {
                    ISelectionFilter selFilter =
                        new ConduitSelectionFilter(doc);
                    // Any element passing the conduit filter supplies the point; only its
                    // GlobalPoint is kept.
                    pickPoint = uidoc.Selection.PickObject(ObjectType.Element,
                        selFilter, b.bu.눢뉽()).GlobalPoint;
                }
                catch
                {
                    // Cancelling this pick also empties the list, which ends the rounds at the
                    // check below.
                    dicConduitSortList.Clear();
                    dicConduitsDone.Clear();
                    lstElemIds.Clear();
                }

                // if user inputs a boundary to select elements
                if (vr != null && vr.Count() > 0)
                {
                    // Multi-picked conduits are appended to the ids to cut.
                    foreach (Reference vv in vr)
                    {
                        lstElemIds.Add(vv.ElementId);
                    }
                }

                // Without followRun, on the first round every selected conduit shares the picked
                // point as its start; later rounds already have per-conduit points from the queue.
                if (!followRun
                    && dicConduitSortList2.Count() == 0)
                {
                    foreach (ElementId eleId in lstElemIds)
                    {
                        dicConduitSortList2.Add(eleId, pickPoint);
                    }
                }

                // Nothing to cut ends the rounds; run data is still refreshed afterwards.
                if (lstElemIds.Count() == 0)
                {
                    break;
                }

                // Rejects a selection where a conduit shares its run with the conduit checked just
                // before it, showing a message and ending the command. Example: conduits A and B
                // on run R1, in that order, stop the command at B, since mainRunId is R1 when B is
                // reached.
                ElementId mainRunId = ElementId.InvalidElementId;

                foreach (ElementId vv in lstElemIds)
                {
                    Element conduit = doc.GetElement(vv);
                    // An element of any other category ends the command without a message.
                    if (conduit.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit
                        && conduit.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                    {
                        return;
                    }

                    if (conduit is Conduit)
                    {
                        if ((conduit as Conduit).RunId == mainRunId
                            && mainRunId != ElementId.InvalidElementId)
                        {
                            TaskDialog.Show(b.bu.뉴(), b.bu.눢뉲());
                            return;
                        }

                        mainRunId = (conduit as Conduit).RunId;
                    }
                }

                // Counts retries of the current pass; once it reaches 25 the pass is accepted as
                // it stands.
                int myCount = 0;
                // Outer group for the round; assimilating it at the end turns all accepted passes
                // into one undo step.
                using (Autodesk.Revit.DB.TransactionGroup transGroup =
                    new Autodesk.Revit.DB.TransactionGroup(doc, b.bu.뉉()))
                {
                    transGroup.Start();

                    // Each iteration is one pass that cuts every id in lstElemIds once. With
                    // followRun the pass repeats on the conduits the previous pass returned; a
                    // retry also repeats it by refilling dicConduitsDone.
                    do
                    {
                        // A child group per pass lets a rejected pass be undone as a whole by
                        // rolling the group back.
                        using (Autodesk.Revit.DB.TransactionGroup childGroup =
                        new Autodesk.Revit.DB.TransactionGroup(doc, b.bu.눢뉢()))
                        {
                            childGroup.Start();

                            // New start list and coupling map for this pass.
                            startPoints = new List<XYZ>();
                            dicConduits.Clear();

                            // A queued pass takes its conduits and start points from
                            // dicConduitsDone and keeps a copy for retries; a first pass with
                            // followRun gives every conduit the picked point.
                            if (dicConduitsDone.Count() > 0)
                            {
                                lstElemIds = dicConduitsDone.Keys.ToList();
                                dicConduitsDone2 = new Dictionary<ElementId, XYZ>(dicConduitsDone);
                                dicConduitsDone.Clear();
                            }
                            else
                            {
                                foreach (ElementId vv in lstElemIds)
                                {
                                    if (followRun)
                                    {
                                        dicConduitsDone2.Add(vv, pickPoint);
                                    }
                                }
                            }

                            // All cuts of the pass share this transaction; breakConduit may commit
                            // and restart it when auto numbering.
                            using (Transaction CreateBendTran = new Transaction(doc, b.bu.눚눤()))
                            {
                                CreateBendTran.Start();
                                // Counter value before the pass, restored if the pass is retried
                                // so the same numbers are handed out again.
                                int tempOB = autoNumberCounter;

                                // for each element in current selection
                                foreach (ElementId vv in lstElemIds)
                                {
                                    Element conduit = doc.GetElement(vv);
                                    // Each conduit is recorded before its cut, so its run data is
                                    // refreshed even when no cut happens.
                                    if (!touchedIds.Contains(vv))
                                    {
                                        touchedIds.Add(vv);
                                    }

                                    if (conduit is Conduit && LFTRibbon.Start)
                                    {
                                        Conduit condConduit = conduit as Conduit;
                                        // A null run from the as-cast simply skips recording a
                                        // run.
                                        ConduitRun condRun = doc.GetElement(condConduit.RunId) as ConduitRun;
                                        if (condRun != null)
                                        {
                                            if (!touchedIds.Contains(condRun.Id))
                                            {
                                                touchedIds.Add(condRun.Id);
                                            }
                                        }
                                    }

                                    // A missing element or a wrong category ends the whole command
                                    // from inside the open transaction and groups.
                                    if (conduit == null)
                                    {
                                        return;
                                    }
                                    // if not a conduit or a conduit fitting
                                    if (conduit.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit
                                        && conduit.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                                    {
                                        return;
                                    }

                                    // Each conduit begins with the full budget, so leftovers never
                                    // pass from one selected conduit to another.
                                    remainingLength = 0.0;
                                    conduitId = vv;

                                    if (followRun)
                                    {
                                        try
                                        {
                                            Element newElement = null;
                                            bendCount = 0;
                                            // The start point comes from the pass copy when the
                                            // conduit is listed there; otherwise pickPoint keeps
                                            // the value used for the previous conduit.
                                            if (dicConduitsDone2.ContainsKey(conduitId))
                                            {
                                                // The Where and FirstOrDefault pair returns the
                                                // single entry for this key, the same value an
                                                // indexer would give once ContainsKey has succeeded.
                                                pickPoint = dicConduitsDone2.Where(kvp => kvp.Key == conduitId).FirstOrDefault().Value;
                                            }

                                            LFTRibbon.Logger.Info(b.bu.눢뉝());
                                            conduitId = breakConduit(doc,
                                                conduitId, pickPoint, ignoreRun, checkLengths, CreateBendTran, out newElement);
                                            
                                            // Only a cut that returned a next conduit is mapped,
                                            // pairing the new coupling with that conduit so a
                                            // later pass can continue from the coupling's
                                            // location.
                                            if (conduitId != null)
                                            {
                                                if (newElement != null && conduitId != null)
                                                {
                                                    dicConduits.Add(newElement.Id, conduitId);
                                                }

                                                if (!touchedIds.Contains(conduitId))
                                                {
                                                    touchedIds.Add(conduitId);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // The error is shown and the loop moves on to the next
                                            // selected conduit.
                                            TaskDialog.Show(b.bu.뉴(), b.bu.눢늏() + Environment.NewLine + ex.Message);

                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Element newElement = null;
                                            bendCount = 0;
                                            // Same lookup as in the follow branch, taken from the
                                            // non-follow copy.
                                            if (dicConduitSortList2.ContainsKey(conduitId))
                                            {
                                                pickPoint = dicConduitSortList2.Where(kvp => kvp.Key == conduitId).FirstOrDefault().Value;
                                            }

                                            LFTRibbon.Logger.Info(b.bu.눢뉝());
                                            conduitId = breakConduit(doc,
                                                conduitId, pickPoint, ignoreRun, checkLengths, CreateBendTran, out newElement);
                                            if (newElement != null && conduitId != null)
                                            {
                                                dicConduits.Add(newElement.Id, conduitId);
                                            }

                                            // The returned id may be null here and is recorded
                                            // anyway; refreshRunData skips nulls.
                                            if (!touchedIds.Contains(conduitId))
                                            {
                                                touchedIds.Add(conduitId);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TaskDialog.Show(b.bu.뉴(), b.bu.눢늏() + Environment.NewLine + ex.Message);
                                        }
                                    }
                                }

                                // Cuts are committed before the checks, so the alignment moves can
                                // be tried and undone in a separate transaction.
                                CreateBendTran.Commit();

                                // Holds the alignment moves; it is started only when the checks
                                // below run.
                                using (Transaction CAfterCutTran = new Transaction(doc, b.bu.눢뉯()))
                                {
                                    bool MyFlag1 = true;
                                    // check that the new couplings line up and the runs stay within the maximum conduit length
                                    if (checkLengths && dicConduits.Count() > 1)
                                    {
                                        // All new couplings must first be parallel or
                                        // anti-parallel; if not, the pass goes to the retry path.
                                        MyFlag1 = haveSameOrientation(doc, dicConduits.Keys.ToList());
                                        if (MyFlag1)
                                        {
                                            CAfterCutTran.Start();
                                            // Each new coupling is tried in turn as the reference:
                                            // the others are moved in line with the coupling
                                            // nearest its own location, normally itself, and then
                                            // every conduit of the pass must sit on a run no
                                            // longer than the maximum. The first reference that
                                            // passes is committed; a failing one is rolled back
                                            // and the transaction restarted for the next.
                                            foreach (ElementId vv in dicConduits.Keys)
                                            {
                                                Element addedconduit = doc.GetElement(vv);
                                                if (addedconduit == null)
                                                {
                                                    MyFlag1 = false;
                                                    break;
                                                }

                                                XYZ center = null;
                                                // The candidate's location point is what
                                                // alignToNearest measures nearness from.
                                                ConduitTools.GetLocationPoint(out center, addedconduit);
                                                LFTRibbon.Logger.Info(b.bu.눢뉺());
                                                MyFlag1 = alignToNearest(doc, dicConduits.Keys.ToList(), center);
                                                if (MyFlag1)
                                                {
                                                    foreach (ElementId vv2 in lstElemIds)
                                                    {
                                                        // A selected id that is no longer a conduit fails
                                                        // the check for this candidate.
                                                        Conduit co = doc.GetElement(vv2) as Conduit;
                                                        if (co == null)
                                                        {
                                                            MyFlag1 = false;
                                                            break;
                                                        }
                                                        ConduitRun run = doc.GetElement(co.RunId) as ConduitRun;
                                                        // Both lengths are rounded to three places before
                                                        // comparing, so a run of 10.0004 against a maximum
                                                        // of 10 passes as 10.000 against 10.000; a missing
                                                        // run fails.
                                                        if (run == null || Math.Round(run.Length, 3) > Math.Round(LFTSettings.lftSettings.maxLength, 3))
                                                        {
                                                            // if run is too long, then exit loop
                                                            MyFlag1 = false;
                                                            break;
                                                        }
                                                    }
                                                }

                                                if (MyFlag1)
                                                {
                                                    CAfterCutTran.Commit();
                                                    break;
                                                }
                                                else
                                                {
                                                    // Restarting right after the rollback leaves an open
                                                    // transaction for the next candidate; after the last
                                                    // candidate it stays open and is closed by the code
                                                    // below.
                                                    CAfterCutTran.RollBack();
                                                    CAfterCutTran.Start();
                                                }
                                            }
                                        }
                                    }

                                    // if the check fails and the run has been redone less than 25 times...
                                    if (checkLengths
                                        && !MyFlag1 && myCount < 25)
                                    {
                                        // .. go back one
                                        LFTRibbon.Logger.Info(string.Format(b.bu.눢눨(), myCount));
                                        
                                        // A rejected pass is undone in order: the alignment
                                        // transaction if it is open, then the child group holding
                                        // all cuts of the pass.
                                        if (CAfterCutTran.HasStarted())
                                        {
                                            CAfterCutTran.RollBack();
                                        }
                                        childGroup.RollBack();

                                        // Follow-on conduits queued by the rejected pass are
                                        // dropped.
                                        dicConduitSortList.Clear();

                                        // get original AN number
                                        if (LFTSettings.lftSettings.autoNumber)
                                        {
                                            // Numbers handed out in the rejected pass are reused.
                                            autoNumberCounter = tempOB;
                                        }

                                        // Step by which the target shrinks per retry: the minimum
                                        // length when one is set, otherwise 1.0.
                                        double getLowestDistance = 1.0;
                                        if (LFTSettings.lftSettings.minLength > 0)
                                        {
                                            getLowestDistance = LFTSettings.lftSettings.minLength;
                                        }

                                        // reduce value to subdivide the first run by one more
                                        reducedMaxLength = LFTSettings.lftSettings.maxLength - (getLowestDistance * (myCount + 1));
                                        // Example with maximum 10 and minimum 2: retries give
                                        // targets 8, 6, 4 and 2; the next would be 0, below the
                                        // minimum, so the target is cleared and break leaves the
                                        // pass loop with the last pass rolled back and nothing
                                        // queued.
                                        if (reducedMaxLength < LFTSettings.lftSettings.minLength)
                                        {
                                            reducedMaxLength = 0.0;
                                            break;
                                        }
                                        myCount++;
                                        // Refills the queue from the pass copy, so the same
                                        // conduits are cut again from the same start points, now
                                        // against the shorter target.
                                        dicConduitsDone = new Dictionary<ElementId, XYZ>(followRun ? dicConduitsDone2 : dicConduitSortList2);
                                    }
                                    else
                                    {
                                        // Accepted pass: retry count and shortened target reset,
                                        // and an alignment transaction left open by a failed final
                                        // attempt is rolled back, keeping the cuts but not those
                                        // moves.
                                        LFTRibbon.Logger.Info(b.bu.눢늄());
                                        myCount = 0;
                                        if (CAfterCutTran.GetStatus() == TransactionStatus.Started)
                                        {
                                            CAfterCutTran.RollBack();
                                        }
                                        // Merging the child group keeps this pass's work inside
                                        // the round's group.
                                        childGroup.Assimilate();
                                        reducedMaxLength = 0.0;
                                        // Queues the follow-on work: each conduit returned by a
                                        // cut, with the location of the coupling placed before it
                                        // as its start point; followRun feeds the next pass,
                                        // otherwise the next round. A coupling that no longer
                                        // exists queues nothing.
                                        foreach (KeyValuePair<ElementId, ElementId> kvp in dicConduits)
                                        {
                                            Element ele = doc.GetElement(kvp.Key);
                                            XYZ center = pickPoint;
                                            if (ele != null)
                                            {
                                                ConduitTools.GetLocationPoint(out center, ele);
                                                if (followRun)
                                                {
                                                    dicConduitsDone.Add(kvp.Value, center);
                                                }
                                                else
                                                {
                                                    dicConduitSortList.Add(kvp.Value, center);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    while (dicConduitsDone.Count() > 0);

                    // All passes of the round become one undo step.
                    transGroup.Assimilate();
                }
            }
            while (dicConduitsDone.Count() > 0 || dicConduitSortList.Count() > 0);

            refreshRunData(doc);
        }

        /// <summary>
        /// Rebuilds stored run data for every id in touchedIds when LFTRibbon.Start is set: a
        /// conduit updates its run, a run updates itself, and an id with no element in the document
        /// has its entry removed from RunDataManager.RunData. Any exception is logged and the
        /// remaining ids are skipped.
        /// </summary>
        private static void refreshRunData(Document doc)
        {
            try
            {
                if (LFTRibbon.Start)
                {
                    foreach (ElementId vv in touchedIds)
                    {
                        // Null ids come from cuts that returned nothing.
                        if (vv == null)
                        {
                            continue;
                        }
                        Element ele = doc.GetElement(vv);
                        if (ele is Conduit)
                        {
                            ConduitRun condRun = doc.GetElement((ele as Conduit).RunId) as ConduitRun;
                            // The run's current elements are gathered afresh with GetRunElements,
                            // so the stored data reflects the new couplings and pieces.
                            RunDataManager.UpdateRunData(doc, condRun, ConduitTools.GetRunElements(doc, (FilteredElementCollector)null, condRun, true), false);
                        }

                        if (ele is ConduitRun)
                        {
                            ConduitRun condRun = ele as ConduitRun;
                            RunDataManager.UpdateRunData(doc, condRun, ConduitTools.GetRunElements(doc, (FilteredElementCollector)null, condRun, true), false);
                        }

                        if (ele == null)
                        {
                            // Stored entries are matched on RunId against the missing id's integer
                            // value, so only ids of runs that no longer exist can remove anything;
                            // only the first match is removed.
                            ConduitRunData oldRunData = RunDataManager.RunData.Where(x => x.RunId == vv.IntegerValue).FirstOrDefault();
                            if (oldRunData != null)
                            {
                                RunDataManager.RunData.Remove(oldRunData);
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢눙() + ex.Message + b.bu.눚뉃());
            }
        }

        /// <summary>
        /// Tests whether each element's connector 1 points along the same axis as the first
        /// element's, accepting the opposite direction, within 0.001; for example Z axes (1,0,0)
        /// and (-1,0,0) match. A missing element gives false. If an exception occurs, it is logged
        /// and the result reached so far is returned.
        /// </summary>
        private static bool haveSameOrientation(Document doc, List<ElementId> lstEleIds)
        {
            bool allgood = true;

            try
            {
                XYZ setZ = null;

                foreach (ElementId vv in lstEleIds)
                {
                    Element addedconduit = doc.GetElement(vv);
                    if (addedconduit == null)
                    {
                        allgood = false;
                        break;
                    }

                    Connector con1 = null, con2 = null;
                    getEndConnectors(doc, addedconduit, out con1, out con2);

                    // The first element fixes the reference axis every later one is compared with.
                    if (setZ == null)
                    {
                        setZ = con1.CoordinateSystem.BasisZ;
                    }
                    else
                    {
                        if (!(con1.CoordinateSystem.BasisZ.IsAlmostEqualTo(setZ, 0.001)
                            || con1.CoordinateSystem.BasisZ.IsAlmostEqualTo(-setZ, 0.001)))
                        {
                            allgood = false;
                            break;
                        }
                    }

                }
            }

            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉐() + ex.Message + b.bu.눚뉃());
            }

            return allgood;
        }

        /// <summary>
        /// This function moves the new couplings in line with the coupling nearest to the given point. 
        /// </summary>
        /// <param name="doc"> The Document of the command </param>
        /// <param name="lstEleIds"> The list of all new couplings from the function </param>
        /// <param name="xyz"> The point used to find the nearest coupling </param>
        /// <returns></returns>
        private static bool alignToNearest(Document doc, List<ElementId> lstEleIds, XYZ xyz)
        {
            // The couplings must be parallel first; then the one nearest the given point becomes
            // the reference, and every other coupling is checked against the straight span of
            // conduit around it and moved so its location lines up with the reference. A failing
            // check returns false and leaves earlier moves in place; exceptions are logged and
            // return the flag as it stood.
            bool allgood = true;

            Element nearestElement = null;
            XYZ nearestElementXyz = null;
            double nearestToPoint = double.MaxValue;

            if (!haveSameOrientation(doc, lstEleIds))
            {
                return false;
            }

            try
            {
                // The reference is the coupling whose location point lies closest to xyz; on a tie
                // the earlier one stays, and missing elements are skipped.
                foreach (ElementId vv in lstEleIds)
                {
                    Element addedconduit = doc.GetElement(vv);
                    if (addedconduit == null)
                    {
                        continue;
                    }

                    XYZ xyzElement;
                    ConduitTools.GetLocationPoint(out xyzElement, addedconduit);
                    if (xyzElement.DistanceTo(xyz) < nearestToPoint)
                    {
                        nearestElement = addedconduit;
                        nearestElementXyz = xyzElement;
                        nearestToPoint = xyzElement.DistanceTo(xyz);
                    }
                }

                if (nearestElement == null)
                {
                    return false;
                }

                // The reference line runs between the reference coupling's end connectors and is
                // used only for its direction; without both connectors the alignment fails.
                Connector n_con1 = null, n_con2 = null;
                getEndConnectors(doc, nearestElement, out n_con1, out n_con2);
                if (n_con1 == null || n_con2 == null)
                {
                    return false;
                }

                Line nearestConduitLine = Line.CreateBound(n_con1.Origin, n_con2.Origin);
                foreach (ElementId vv in lstEleIds)
                {
                    // The reference itself is never moved.
                    if (vv == nearestElement.Id)
                    {
                        continue;
                    }

                    if (allgood)
                    {
                        Element addedconduit = doc.GetElement(vv);
                        XYZ addedconduitCenter = null;
                        if (addedconduit != null)
                        {
                            ConduitTools.GetLocationPoint(out addedconduitCenter, addedconduit);
                        }

                        List<ConnectorInfo> con_List = new List<ConnectorInfo>();
                        con_List = ConduitTools.GetConnectors(doc, addedconduit, false);

                        ConnectorInfo ci = null;
                        ConnectorInfo ci2 = null;
                        XYZ addedPt, newCompPt, addedPt2;
                        Line addedPtLine, templine2;
                        XYZ old1, old2;
                        // For a two-ended coupling, ci is the first connector listed and ci2 the
                        // last.
                        foreach (ConnectorInfo con in con_List)
                        {
                            if (ci == null)
                            {
                                ci = con;
                            }
                            else
                            {
                                ci2 = con;
                            }
                        }

                        if (ci == null || ci2 == null || addedconduitCenter == null)
                        {
                            allgood = false;
                            break;
                        }

                        // The span starts at the connector origins, but where a neighbour is a
                        // conduit the span end moves to that conduit's far end, the one not at the
                        // coupling, so the span covers both adjoining conduits.
                        addedPt = ci.con.Origin;
                        addedPt2 = ci2.con.Origin;

                        if (ci.conOwner is Conduit)
                        {
                            LocationCurve clOwner = (ci.conOwner as Conduit).Location as LocationCurve;
                            XYZ cO1 = clOwner.Curve.GetEndPoint(0), cO2 = clOwner.Curve.GetEndPoint(1);
                            addedPt = cO1;
                            if (ci.conXyz.IsAlmostEqualTo(cO1))
                            {
                                addedPt = cO2;
                            }
                        }

                        if (ci2.conOwner is Conduit)
                        {
                            LocationCurve clOwner2 = (ci2.conOwner as Conduit).Location as LocationCurve;
                            XYZ cO21 = clOwner2.Curve.GetEndPoint(0), cO22 = clOwner2.Curve.GetEndPoint(1);
                            addedPt2 = cO21;
                            if (ci2.conXyz.IsAlmostEqualTo(cO21))
                            {
                                addedPt2 = cO22;
                            }
                        }

                        // Both span ends are stepped from each far end toward the other by the
                        // minimum length, or by 0.0098 when the span is not longer than the
                        // minimum. Example: far ends at 0 and 20 along x with minimum 1 give test
                        // points at 1 and 19, a test line of length 18.
                        newCompPt = ConduitTools.GetPointAlong(addedPt.DistanceTo(addedPt2),
                            addedPt, addedPt2, addedPt.DistanceTo(addedPt2) - LFTSettings.lftSettings.minLength > 0 ?
                            LFTSettings.lftSettings.minLength : 0.0098);

                        XYZ newCompPt2 = ConduitTools.GetPointAlong(addedPt2.DistanceTo(addedPt),
                            addedPt2, addedPt, addedPt2.DistanceTo(addedPt) - LFTSettings.lftSettings.minLength > 0 ?
                            LFTSettings.lftSettings.minLength : 0.0098);

                        addedPtLine = Line.CreateBound(newCompPt, newCompPt2);

                        // The span must be parallel or anti-parallel to the reference line within
                        // 0.001, otherwise the check stops with false.
                        if (!(addedPtLine.Direction.IsAlmostEqualTo(nearestConduitLine.Direction, 0.001)
                                || addedPtLine.Direction.IsAlmostEqualTo(-nearestConduitLine.Direction, 0.001)))
                        {
                            allgood = false;
                            break;
                        }

                        // A test line shorter than the minimum length, or than 0.0098 when none is
                        // set, also fails.
                        if (addedPtLine.Length < (LFTSettings.lftSettings.minLength > 0 ? LFTSettings.lftSettings.minLength : 0.0098))
                        {
                            allgood = false;
                            break;
                        }

                        // A second line joins points 20 units out along each coupling connector's
                        // Z axis. Projecting the reference coupling's location onto both lines
                        // must give the same point within 0.001; otherwise this coupling stays
                        // where it is and the result is false.
                        templine2 = Line.CreateBound(
                            ci.conXyz + (ci.con.CoordinateSystem.BasisZ * 20),
                            ci2.conXyz + (ci2.con.CoordinateSystem.BasisZ * 20));

                        old1 = addedPtLine.Project(nearestElementXyz).XYZPoint;
                        old2 = templine2.Project(nearestElementXyz).XYZPoint;

                        if (!old1.IsAlmostEqualTo(old2, 0.001))
                        {
                            allgood = false;
                        }

                        if (allgood)
                        {
                            // The coupling moves by the vector from its location to the
                            // projection, placing it on its own span at the point nearest the
                            // reference coupling.
                            XYZ deltaVector = old1 - addedconduitCenter;
                            addedconduit.Location.Move(deltaVector);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉷() + ex.Message + b.bu.눚뉃());
            }

            return allgood;
        }

        /// <summary>
        /// This fuction removes the given couplings and joins the conduits on both sides of them
        /// </summary>
        /// <param name="doc"> The Document of the command </param>
        /// <param name="lstEleIds"> The list of couplings to remove </param>
        private static void removeCouplings(Document doc, List<ElementId> lstEleIds)
        {
            // Each coupling is handled on its own: an exception is logged and the next one is
            // tried, with nothing done before the failure undone.
            foreach (ElementId vv in lstEleIds)
            {
                try
                {
                    Element addedconduit = doc.GetElement(vv);
                    List<ConnectorInfo> con_List = new List<ConnectorInfo>();
                    con_List = ConduitTools.GetConnectors(doc, addedconduit, false);

                    ConnectorInfo ci = null;
                    ConnectorInfo ci2 = null;
                    foreach (ConnectorInfo con in con_List)
                    {
                        if (ci == null)
                        {
                            ci = con;
                        }
                        else
                        {
                            ci2 = con;
                        }
                    }

                    // Only couplings connected at both ends are removed; others are left
                    // unchanged.
                    if (ci != null && ci2 != null && ci.con.IsConnected && ci2.con.IsConnected)
                    {
                        List<ConnectorInfo> con_List2 = new List<ConnectorInfo>();
                        List<ConnectorInfo> con_List3 = new List<ConnectorInfo>();
                        con_List2 = ConduitTools.GetConnectors(doc, ci.conOwner, false);
                        con_List3 = ConduitTools.GetConnectors(doc, ci2.conOwner, false);

                        Element conduit1 = null;
                        Element conduit2 = null;

                        // conduit1 and conduit2 are the elements beyond each neighbour, taken as
                        // the last connected owner other than the coupling itself.
                        foreach (ConnectorInfo oni in con_List2)
                        {
                            if (oni.conOwner != null)
                            {
                                if (oni.conOwner.Id != vv)
                                {
                                    conduit1 = oni.conOwner;
                                }
                            }
                        }

                        foreach (ConnectorInfo oni in con_List3)
                        {
                            if (oni.conOwner != null)
                            {
                                if (oni.conOwner.Id != vv)
                                {
                                    conduit2 = oni.conOwner;
                                }
                            }
                        }

                        // All connections of the coupling and of both neighbours are broken before
                        // anything is deleted or reshaped.
                        disconnectAllConduits(doc, addedconduit);
                        if (ci.conOwner != null)
                        {
                            disconnectAllConduits(doc, ci.conOwner);
                        }

                        if (ci2.conOwner != null)
                        {
                            disconnectAllConduits(doc, ci2.conOwner);
                        }

                        doc.Delete(vv);
                        // When both neighbours are conduits they are merged: the end of each that
                        // lies away from the other is kept, the first conduit is stretched between
                        // those points, the second is deleted, and the first is reconnected to the
                        // elements beyond. Example: a from (0,0,0) to (5,0,0) and b from (5.1,0,0)
                        // to (10,0,0) keep ends 0 and 10, so a becomes 0 to 10.
                        if (ci.conOwner is Conduit && ci2.conOwner is Conduit)
                        {
                            LocationCurve cerma = (ci.conOwner as Conduit).Location as LocationCurve;
                            LocationCurve cermb = (ci2.conOwner as Conduit).Location as LocationCurve;
                            XYZ cermaP1 = cerma.Curve.GetEndPoint(0), cermaP2 = cerma.Curve.GetEndPoint(1);
                            XYZ cermbP1 = cermb.Curve.GetEndPoint(0), cermbP2 = cermb.Curve.GetEndPoint(1);

                            XYZ cerN1 = cermaP2, cerN2 = cermbP2;
                            if (cermaP1.DistanceTo(cermbP1) >
                                cermaP2.DistanceTo(cermbP1))
                            {
                                cerN1 = cermaP1;
                            }

                            if (cermbP1.DistanceTo(cermaP2) >
                                cermbP2.DistanceTo(cermaP2))
                            {
                                cerN2 = cermbP1;
                            }

                            Line templine = Line.CreateBound(cerN1, cerN2);
                            cerma.Curve = templine;
                            doc.Delete(ci2.conOwner.Id);

                            if (conduit1 != null)
                            {
                                ConduitTools.ConnectAt(cerN1, ci.conOwner, conduit1);
                            }

                            if (conduit2 != null)
                            {
                                ConduitTools.ConnectAt(cerN2, ci.conOwner, conduit2);
                            }
                        }
                        else
                        {
                            // Otherwise the two neighbours are connected to each other directly at
                            // the second connector's point.
                            ConduitTools.ConnectAt(ci2.conXyz, ci.conOwner, ci2.conOwner);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LFTRibbon.Logger.Error(ex, b.bu.눢뉠() + ex.Message + b.bu.눚뉃());
                }
            }
        }

        /// <summary>
        /// This function gets the first and second connector of a family instance
        /// </summary>
        /// <param name="doc"> The Document of the command </param>
        /// <param name="el"> The element to check </param>
        /// <param name="con1"> The connector with id 1 </param>
        /// <param name="con2"> The connector with id 2 </param>
        private static void getEndConnectors(Document doc, Element el, out Connector con1, out Connector con2)
        {
            // Outputs start null and stay null for an element that is not a family instance or has
            // no connector with id 1 or 2; connectors are chosen by id, not by position.
            con1 = null;
            con2 = null;
            FamilyInstance fi = el as FamilyInstance;
            if (fi == null)
            {
                return;
            }

            try
            {
                ConnectorSetIterator conSetInte = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();
                while (conSetInte.MoveNext())
                {
                    Connector conn = conSetInte.Current as Connector;
                    if (conn.Id == 1)
                    {
                        con1 = conn;
                    }

                    if (conn.Id == 2)
                    {
                        con2 = conn;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged, keeping whatever connectors were found before it.
                LFTRibbon.Logger.Error(ex, b.bu.눢눜() + ex.Message + b.bu.눚뉃());
            }
        }

        /// <summary>
        ///  This function disconnects all connected conduits of a given element all around
        /// </summary>
        /// <param name="doc">The Document of the command </param>
        /// <param name="el">Element containing the point </param>
        private static void disconnectAllConduits(Document doc, Element el)
        {
            try
            {
                List<ConnectorInfo> conn_List = new List<ConnectorInfo>();
                // For every connected connector of el, the neighbour given by conOwner is searched
                // for the connector attached to it, and that pair is disconnected; an exception is
                // logged and ends the work.
                conn_List = ConduitTools.GetConnectors(doc, el, false);
                foreach (ConnectorInfo conn in conn_List)
                {
                    if (conn.con.IsConnected)
                    {
                        List<ConnectorInfo> conn_List2 = new List<ConnectorInfo>();
                        conn_List2 = ConduitTools.GetConnectors(doc, conn.conOwner, false);
                        foreach (ConnectorInfo conn2 in conn_List2)
                        {
                            if (conn2.con.IsConnectedTo(conn.con))
                            {
                                conn2.con.DisconnectFrom(conn.con);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉻() + ex.Message + b.bu.눚뉃());
            }
        }

        /// <summary>
        /// This function connects the connector of a given element to another given conduit connector if there are none
        /// </summary>
        /// <param name="doc"> The Document of the command </param>
        /// <param name="dr"> Element containing the point </param>
        /// <param name="conn"> Conduit connector </param>
        private static void connectToConnector(Document doc, Element dr, Connector conn)
        {
            try
            {
                List<ConnectorInfo> conn_List = new List<ConnectorInfo>();
                // Connects every free connector of dr whose origin lies within 0.25 of conn's
                // origin; connectors already connected are skipped, so a second call does not
                // connect again.
                conn_List = ConduitTools.GetConnectors(doc, dr, false);
                foreach (ConnectorInfo conn2 in conn_List)
                {
                    if (conn2.con.Origin.IsAlmostEqualTo(conn.Origin, 0.25) && !conn2.con.IsConnected)
                    {
                        conn2.con.ConnectTo(conn);
                    }
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢눾() + ex.Message + b.bu.눚뉃());
            }
        }

        /// <summary>
        /// Subdivides one picked conduit at a time.
        /// </summary>
        /// <param name="uiApp"> This value means that the Event was called by the Revit API. </param>
        internal static void singleSplit(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            // Without a valid license the command returns silently; the same check opens every
            // entry point below.
            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Single pick without following the run: one cut per pick.
                subdivideByPick(uidoc, doc, false, false);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉑() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void startAndLength(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // followRun set: each pick keeps cutting along the run until breakConduit returns
                // null.
                subdivideByPick(uidoc, doc, true, false);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢눿() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void startAndLengthIgnoreRun(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // As above with ignoreRun also set, so breakConduit handles a short conduit
                // through the branch that does not carry leftover length into the conduit beyond.
                subdivideByPick(uidoc, doc, true, true);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉁() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void rNumberSubdivide(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Selection mode without followRun but with checkLengths: one cut per conduit per
                // round, each pass aligned and length-checked with retries.
                subdivideBySelection(uidoc, doc, false, true, false);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉘() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void splitRunMultiple(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Selection mode following each run, without the alignment and length checks.
                subdivideBySelection(uidoc, doc, true, false, false);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢늁() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void splitRunMultipleAligned(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Selection mode following each run, with the alignment and length checks and
                // their retries.
                subdivideBySelection(uidoc, doc, true, true, false);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢늋() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void splitMultipleToFitting(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Selection mode following each run with ignoreRun set and no checks.
                subdivideBySelection(uidoc, doc, true, false, true);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢눲() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void splitMultipleToFittingAligned(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Selection mode following each run with ignoreRun set and the checks enabled.
                subdivideBySelection(uidoc, doc, true, true, true);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢눔() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void subdivideSelection(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            try
            {
                // Selection mode with no following and no checks.
                subdivideBySelection(uidoc, doc, false, false, false);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉥() + ex.Message + b.bu.눚뉃());
            }
        }

        /// <summary>
        /// This function lines up the selected couplings with the coupling nearest to a picked point
        /// </summary>
        /// <param name="uiApp"> This value means that the Event was called by the Revit API. </param>
        internal static void rNumberFuse(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            // Cleared first so a cancelled pick leaves it null and the alignment below is skipped.
            pickPoint = null;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            List<ElementId> selectedCouplings = new List<ElementId>();
            foreach (ElementId vv in uidoc.Selection.GetElementIds())
            {
                Element ele = doc.GetElement(vv);
                // Only selected conduit fittings of part type 13 take part.
                if (ele != null
                    && ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting
                    && ConduitTools.GetPartType(ele) == 13)
                {
                    selectedCouplings.Add(vv);
                }
            }

            if (selectedCouplings.Count() == 0)
            {
                return;
            }

            try
            {
                // Clicking any coupling supplies the point the reference is chosen by; a cancel is
                // swallowed.
                pickPoint = uidoc.Selection.PickObject(ObjectType.Element, new CouplingSelectionFilter(doc), b.bu.눢뉽()).GlobalPoint;
            }
            catch
            {
            }

            // Alignment needs at least two couplings and a picked point; the result of
            // alignToNearest is not checked, so any moves made before a failing coupling are
            // committed.
            if (selectedCouplings.Count() > 1
                && pickPoint != null)
            {
                Transaction trans = new Transaction(doc, b.bu.뉩());
                trans.Start();
                LFTRibbon.Logger.Info(b.bu.눢뉺());
                alignToNearest(doc, selectedCouplings, pickPoint);
                trans.Commit();
            }
        }

        /// <summary>
        /// This function removes the selected couplings, or lets the user pick couplings one by one when nothing is selected
        /// </summary>
        /// <param name="uiApp"> This value means that the Event was called by the Revit API. </param>
        internal static void decoupleRun(UIApplication uiApp)
        {
            UIDocument uidoc = uiApp.ActiveUIDocument;

            Document doc = uidoc.Document;

            if (LicenseCheck.LicenseManager.CheckLicense() == false)
            {
                return;
            }

            // With a selection, only its part-type-13 fittings are removed, all in one
            // transaction; a selection without any does nothing and does not fall back to picking.
            if (uidoc.Selection.GetElementIds().Any())
            {
                List<ElementId> selectedCouplings = new List<ElementId>();
                foreach (ElementId vv in uidoc.Selection.GetElementIds())
                {
                    Element ele = doc.GetElement(vv);
                    if (ele != null
                        && ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting
                        && ConduitTools.GetPartType(ele) == 13)
                    {
                        selectedCouplings.Add(vv);
                    }
                }

                if (selectedCouplings.Count() > 0)
                {
                    Transaction trans = new Transaction(doc, b.bu.눡());
                    trans.Start();
                    removeCouplings(doc, selectedCouplings);
                    trans.Commit();
                    return;
                }
            }
            else
            {
                // With nothing selected, couplings are picked one at a time and each is removed in
                // its own transaction, until a pick is cancelled and leaves the list empty.
                List<ElementId> lstIds = new List<ElementId>();
                Reference vr = null;
                do
                {
                    lstIds = new List<ElementId>();
                    try
                    {
                        ISelectionFilter selFilter =
                            new CouplingSelectionFilter(doc);
                        vr = uidoc.Selection.PickObject(ObjectType.Element,
                            selFilter, b.bu.뉴뉘());
                        lstIds.Add(vr.ElementId);
                    }
                    catch
                    {
                    }

                    if (lstIds.Count() > 0)
                    {
                        Transaction trans = new Transaction(doc, b.bu.눡());
                        trans.Start();
                        removeCouplings(doc, lstIds);
                        trans.Commit();
                    }
                }

                while (lstIds.Count() > 0);
            }
        }

        /// <summary>
        /// Makes at most one cut in a conduit: the piece from the end nearest xyz up to the cut
        /// stays on the original element, a copy takes the rest, and a union fitting joins them.
        /// The cut position comes from the maximum and minimum lengths, reducedMaxLength,
        /// remainingLength and any bends that follow a short conduit. Returns the id of the next
        /// conduit to cut, usually the copy, with newElement set to the fitting; returns null when
        /// no cut is made, on a missing start point, or on an exception, which is logged.
        /// </summary>
        private static ElementId breakConduit(Document doc, ElementId conduitId, XYZ xyz, bool ignoreRun, bool checkLengths, Transaction trans, out Element newElement)
        {
            try
            {
                Element origElement = doc.GetElement(conduitId);
                // No start point means no cut.
                if (xyz == null)
                {
                    newElement = null;
                    return null;
                }

                LocationCurve cl;
                ConduitRun conRun;
                XYZ s1, s2, newPt;
                double distNum, staticDistNum, lengthValue, wayTwoLength;

                List<ElementId> addedConIds;
                List<ElementId> elements;
                Connector old1, old2;

                // check if element selected is a coupling only used in boundaries, double check the nearest main conduit
                if (origElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                {
                    // A picked coupling is replaced by the conduit beyond it, and its length
                    // counts against the budget: part type 5 uses GetBendLength, others the
                    // distance between end connectors.
                    int elementType = ConduitTools.GetPartType(origElement);
                    double couplingLength = 0.0;
                    Connector conn3 = null, conn4 = null;

                    // ... if coupling type is angle choker coupling, then get the length using angle choker length
                    if (elementType == 5)
                    {
                        couplingLength = ConduitTools.GetBendLength(origElement);
                        getEndConnectors(doc, origElement, out conn3, out conn4);
                    }

                    // ... else then get the length from the placed coupling
                    else
                    {
                        getEndConnectors(doc, origElement, out conn3, out conn4);
                        if (conn3 != null && conn4 != null)
                        {
                            couplingLength = conn3.Origin.DistanceTo(conn4.Origin);
                        }
                    }

                    // testPoint is the coupling end nearer xyz; getConnectedElements skips the
                    // connector there, so the walk goes out through the far end. If the first
                    // element found is not a conduit no cut is made; an empty result throws on the
                    // index and ends in the catch.
                    XYZ testPoint = conn3.Origin;
                    if (conn3.Origin.DistanceTo(xyz) > conn4.Origin.DistanceTo(xyz))
                    {
                        testPoint = conn4.Origin;
                    }

                    List<Element> solvedWay = getConnectedElements(doc, origElement, testPoint);
                    if (solvedWay[0] is Conduit)
                    {
                        origElement = solvedWay[0];
                    }
                    else
                    {
                        newElement = null;
                        return null;
                    }

                    // The coupling's length comes off the budget: with nothing left over and
                    // maximum 10, a 0.5 coupling leaves 9.5; with 4 already left over it leaves
                    // 3.5.
                    if (couplingLength > 0)
                    {
                        if (remainingLength > 0)
                        {
                            remainingLength -= couplingLength;
                        }
                        else
                        {
                            remainingLength = LFTSettings.lftSettings.maxLength - couplingLength;
                        }
                    }
                }

                // ... Point 
                cl = origElement.Location as LocationCurve;
                // From here origElement must be a conduit; anything else fails the cast and ends
                // in the catch.
                conRun = doc.GetElement((origElement as Conduit).RunId) as ConduitRun;

                // ... Start Point of Conduit
                s1 = cl.Curve.GetEndPoint(0);

                // ... End Point of Conduit
                s2 = cl.Curve.GetEndPoint(1);

                // ... new point to check for bends
                newPt = null;

                // ... the copied conduit after the new break point
                Conduit newConduit = null;

                bool switchwaysflag = false;

                // ... flip the conduit if the second point is closest to the picked point
                if (xyz.DistanceTo(s1) > xyz.DistanceTo(s2))
                {
                    // Swapping makes s1 the end nearer xyz, so the cut is measured from there.
                    XYZ tempXYZ = s2;
                    s2 = s1;
                    s1 = tempXYZ;
                }

                // The start end is recorded for the current pass.
                startPoints.Add(s1);

                // ... next conduit of the run after the bends
                Element nextConduit = null;
                // distNum keeps full precision for placing the point; the copies rounded to four
                // places are used only for comparisons.
                distNum = cl.Curve.Length;
                staticDistNum = Math.Round(cl.Curve.Length, 4);
                lengthValue = Math.Round(LFTSettings.lftSettings.maxLength, 4);
                wayTwoLength = Math.Round(LFTSettings.lftSettings.minLength, 4);

                // lengthValue becomes the smallest positive value of the maximum, reducedMaxLength
                // and remainingLength. Example: maximum 10, reduced 8 and leftover 5 give 5.
                if (reducedMaxLength > 0 && reducedMaxLength < lengthValue)
                {
                    lengthValue = Math.Round(reducedMaxLength, 4);
                }

                if (remainingLength > 0 && remainingLength < lengthValue)
                {
                    lengthValue = Math.Round(remainingLength, 4);
                }

                // ... reset static conduit length left over to 0
                remainingLength = 0.0;

                // if distance is greater by minimum length, then snap conduit length as close to the max length
                if (staticDistNum > (lengthValue + wayTwoLength))
                {
                    // Long conduit, more than the target plus the minimum: the cut goes exactly
                    // lengthValue from s1, leaving more than the minimum beyond it. Example:
                    // length 25, target 10 and minimum 1 put the cut at 10.
                    newPt = ConduitTools.GetPointAlong(distNum, s1, s2, lengthValue);
                }

                // ... if bend is less than/equal to the maximum, but more than or equal to the minimum threshold
                if (staticDistNum > lengthValue && staticDistNum <= (lengthValue + wayTwoLength))
                {
                    // Conduit just over the target, by no more than the minimum: a cut at the
                    // target would leave a piece shorter than the minimum, so the distance is
                    // worked out from the far end instead. With maximum 10, target 10, minimum 1
                    // and length 10.5, newDis is 0 and RoundLength receives 9.48; a result below
                    // the minimum is raised to it. switchwaysflag reverses the connector order
                    // given to NewUnionFitting.
                    double mintol = 0.02;
                    double maxtol = LFTSettings.lftSettings.maxLength;
                    if (reducedMaxLength > 0)
                    {
                        maxtol = reducedMaxLength;
                    }

                    // newDis is how far the target sits below the maximum, 4 for maximum 10 and
                    // leftover 6; it is added before rounding and taken off again afterwards.
                    double newDis = maxtol - lengthValue;
                    double newDis2 = ConduitTools.RoundLength(newDis + (distNum - LFTSettings.lftSettings.minLength - mintol), checkLengths) - newDis;
                    if (newDis2 < wayTwoLength)
                    {
                        newDis2 = wayTwoLength;
                    }
                    newPt = ConduitTools.GetPointAlong(distNum, s1, s2, newDis2);

                    switchwaysflag = true;
                }

                // if bend is less than than a full conduit length, we need to check for nearby bends and distances
                if (staticDistNum <= lengthValue)
                {
                    // Conduit no longer than the target: the elements after its far end decide
                    // whether a cut is made. If its whole run is shorter than the target they are
                    // ignored and no cut is made.
                    List<Element> cons2 = getConnectedElements(doc, origElement, s1);
                    if (conRun != null && conRun.Length < lengthValue)
                    {
                        cons2.Clear();
                    }

                    if (cons2.Count() == 0)
                    {
                        newPt = null;
                    }

                    // if run has been broken in the parent function selections
                    if (conRun == null || ignoreRun || bendCount >= LFTSettings.lftSettings.maxBends && LFTSettings.lftSettings.maxBends > 0)
                    {
                        // Taken when the conduit has no run, ignoreRun is set, or a positive bend
                        // limit has been reached, since the && binds before the ||. Walking the
                        // following elements: part type 13 stops with no cut; while conduit plus
                        // bends is under the target and the bend limit allows, part type 5 bends
                        // add their length and any other element stops with no cut; once the total
                        // reaches the target or the limit is hit, the cut is placed from the far
                        // end as above.
                        double myBLength = 0.0;

                        // ... check if run has other bends that may affect the run and negate the the new bend position
                        foreach (Element vv in cons2)
                        {
                            int couplingTypecon = ConduitTools.GetPartType(vv);

                            // if bend is a split coupling, then remove the new bend
                            if (couplingTypecon == 13)
                            {
                                newPt = null;
                                break;
                            }

                            // if total bend length is less than the max conduit length then get bend length of the current bend
                            // ... limit amount of bends for offsetting the new coupling point
                            if (staticDistNum + myBLength < lengthValue
                                && (bendCount < LFTSettings.lftSettings.maxBends || LFTSettings.lftSettings.maxBends <= 0))
                            {
                                // .. if the object is a coupling and not a bend
                                if (couplingTypecon == 5)
                                {
                                    myBLength += ConduitTools.GetBendLength(vv);
                                }

                                // exit the loop, a conduit in its WAY BEFORE the new coupling is found
                                else
                                {
                                    newPt = null;
                                    break;
                                }
                            }

                            // add new bend to its new length
                            else
                            {
                                double mativetol = 0.02;
                                double maxtol = LFTSettings.lftSettings.maxLength;
                                if (reducedMaxLength > 0)
                                {
                                    maxtol = reducedMaxLength;
                                }

                                double newDis = maxtol - lengthValue;
                                double newDis2 = ConduitTools.RoundLength(newDis + (distNum - LFTSettings.lftSettings.minLength - mativetol), checkLengths) - newDis;

                                // A negative distance shows a message and leaves the loop without
                                // a cut.
                                if (newDis2 < 0)
                                {
                                    TaskDialog.Show(b.bu.뉴(), b.bu.눢눦());
                                    break;
                                }

                                if (newDis2 < wayTwoLength)
                                {
                                    newDis2 = wayTwoLength;
                                }

                                newPt = ConduitTools.GetPointAlong(distNum, s1, s2, newDis2);

                                switchwaysflag = true;
                                break;
                            }
                        }
                    }

                    // if run is broken in the prarent function selections and the conduit length is equal to or greater than the max conduit length
                    else
                    {
                        // Branch for a conduit on a run with ignoreRun off and the bend limit not
                        // reached. Bends are counted in bendCount as they are passed. Reaching a
                        // conduit with budget left stores the gap as remainingLength: target 10,
                        // this conduit 6 and a bend of 2 leave 2.
                        double myBLength = 0.0;
                        foreach (Element vv in cons2)
                        {
                            int couplingTypecon = ConduitTools.GetPartType(vv);

                            // ... if bend is a split coupling, then remove the new bend
                            if (couplingTypecon == 13)
                            {
                                newPt = null;
                                break;
                            }

                            // ... if total bend length is less than the max conduit length then get bend length of the current bend
                            // ... test above is for checking for nearest connected element before the split coupling or new coupling
                            if (staticDistNum + myBLength < lengthValue)
                            {
                                // .. if the object is a condut and not a bend
                                if (vv is Conduit)
                                {
                                    // ... if the last conduit connected is smaller than the max conduit length, subdivide the last conduit run
                                    remainingLength = lengthValue - (staticDistNum + myBLength);
                                    Conduit newCon = vv as Conduit;
                                    double runLength = (doc.GetElement(newCon.RunId) as ConduitRun).Length;
                                    // If that leftover is above the minimum and the next conduit's
                                    // run extends beyond this conduit and its bends by more than
                                    // the leftover, the cut moves into the next conduit: a
                                    // recursive call cuts it with the leftover as target, measured
                                    // from s1, and its result is returned.
                                    if (remainingLength > wayTwoLength && runLength - (staticDistNum + myBLength) > remainingLength)
                                    {
                                        // new conduit is connected to a segment of bends greater than or equal to the max length
                                        LFTRibbon.Logger.Info(b.bu.눢뉝());
                                        ElementId conAddedId = breakConduit(doc, vv.Id, s1, ignoreRun, checkLengths, trans, out newElement);
                                        remainingLength = 0.0;
                                        return conAddedId;
                                    }

                                    // Otherwise this conduit is cut near its far end as in the
                                    // other cases, and the budget not covered by the piece beyond
                                    // the cut, the minimum and the bends is stored in
                                    // remainingLength.
                                    double mativetol = 0.02;
                                    double maxtol = LFTSettings.lftSettings.maxLength;
                                    if (reducedMaxLength > 0)
                                    {
                                        maxtol = reducedMaxLength;
                                    }

                                    double newDis = maxtol - lengthValue;
                                    double newDis2 = ConduitTools.RoundLength(newDis + (distNum - LFTSettings.lftSettings.minLength - mativetol), checkLengths) - newDis;
                                    if (newDis2 < 0)
                                    {
                                        TaskDialog.Show(b.bu.뉴(), b.bu.눢뉨());
                                        break;
                                    }

                                    if (newDis2 < wayTwoLength)
                                    {
                                        newDis2 = wayTwoLength;
                                    }

                                    double otherDistance = distNum - LFTSettings.lftSettings.minLength - newDis2;
                                    remainingLength = (lengthValue - (wayTwoLength + myBLength)) - otherDistance;
                                    newPt = ConduitTools.GetPointAlong(distNum, s1, s2, newDis2);

                                    // The conduit beyond the bends is remembered as a possible
                                    // next conduit to return.
                                    nextConduit = vv;
                                    switchwaysflag = true;

                                    // ... exit the loop, a conduit in its place before the new coupling is found
                                    break;
                                }

                                // ... if the object is a coupling and not a bend
                                else
                                {
                                    // Part type 5 bends are counted and their length added; any
                                    // other fitting stops the walk with no cut.
                                    if (couplingTypecon == 5)
                                    {
                                        bendCount++;
                                        myBLength += ConduitTools.GetBendLength(vv);
                                    }
                                    else
                                    {
                                        newPt = null;
                                        break;
                                    }
                                }
                            }
                            // ... bend length is greater than or equal to the max length; add normally
                            else
                            {
                                // Budget used up by bends before a conduit is reached: cut near
                                // the far end as above; a negative distance leaves the loop
                                // silently without a cut.
                                double mativetol = 0.02;
                                double maxtol = LFTSettings.lftSettings.maxLength;
                                if (reducedMaxLength > 0)
                                {
                                    maxtol = reducedMaxLength;
                                }

                                double newDis = maxtol - lengthValue;
                                double newDis2 = ConduitTools.RoundLength(newDis + (distNum - LFTSettings.lftSettings.minLength - mativetol), checkLengths) - newDis;
                                if (newDis2 < 0)
                                {
                                    break;
                                }

                                if (newDis2 < wayTwoLength)
                                {
                                    newDis2 = wayTwoLength;
                                }

                                newPt = ConduitTools.GetPointAlong(distNum, s1, s2, newDis2);

                                switchwaysflag = true;
                                break;
                            }
                        }
                    }
                }

                // quit if no change to newPt was made
                if (newPt == null)
                {
                    // number the conduit if auto numbering is true
                    if (LFTSettings.lftSettings.autoNumber)
                    {
                        // No cut: with auto numbering on, the transaction is committed and
                        // restarted so the work so far is saved before the uncut conduit's number
                        // is written; null is then returned so callers stop following.
                        trans.Commit();
                        trans.Start();

                        //do not let conduits start at 0, it'll throw an error to the user about AN already existing
                        if (autoNumberCounter == 0)
                        {
                            // A zero counter is seeded from the saved starting number, which must
                            // parse as an integer; otherwise Convert.ToInt32 throws and the catch
                            // returns null.
                            autoNumberCounter = Convert.ToInt32(LFTSettings.lftSettings.autoNumberOptions.startingNumber);
                        }

                        string maxNumVal = AutoNumberCommand.ParseRemarkText(origElement,
                            LFTSettings.lftSettings.autoNumberOptions.prefix);
                        string padding = AutoNumberCommand.GetNumberPlaceholder();
                        // The counter is formatted with the placeholder from GetNumberPlaceholder
                        // as a .NET custom numeric format; a placeholder of "000" would turn 7
                        // into "007".
                        AutoNumberCommand.SetConduitParameter(doc, origElement, maxNumVal, autoNumberCounter.ToString(padding));

                        // increment the counter for the next conduit
                        autoNumberCounter++;
                        // The next number is written back to the settings so a later command
                        // continues the sequence.
                        LFTSettings.lftSettings.autoNumberOptions.startingNumber = autoNumberCounter.ToString(padding);
                    }

                    // return nothing from this function
                    newElement = null;
                    return null;
                }

                Connector connToNewBendBefore = null, connOfRunConduit = null;

                // RunDataManager.ElementData is cleared and reloaded with the entries for this
                // conduit's run before the new fitting is added to it below.
                RunDataManager.ElementData.Clear();
                ConduitRun aRun = doc.GetElement((origElement as Conduit).RunId) as ConduitRun;
                addedConIds = ConduitTools.GetRunElements(doc, (FilteredElementCollector)null, aRun, true);
                RunDataManager.ElementData.AddRange(RunDataManager.GetConduitElementData(doc, addedConIds).Where(x => x.elementId == aRun.Id));

                // Captures the neighbours' connectors before disconnecting: the one at s1 and one
                // at the other end, so both pieces can be reconnected after the cut.
                getConnectors(doc, origElement, s1, out connToNewBendBefore, out connOfRunConduit);

                // disconnect connectors
                disconnectAllConduits(doc, origElement);

                // duplicate the original conduit
                elements = ElementTransformUtils.CopyElement(doc, origElement.Id, newPt - s1).ToList();
                // The copy is offset by newPt minus s1; its curve is reset below, so the offset
                // only decides where it is first created.
                if (elements != null && elements.Count > 0)
                {
                    newConduit = doc.GetElement(elements.FirstOrDefault()) as Conduit;
                }

                LocationCurve clnew = newConduit.Location as LocationCurve;

                Line templine = Line.CreateBound(s1, newPt);
                Line templineafter = null;
                // No copy segment when the cut is at the far end or the remainder is under 1/20 of
                // a foot; the copy is then deleted further down and the fitting joins the original
                // to the far neighbour instead.
                if (!newPt.IsAlmostEqualTo(s2))
                {
                    templineafter = Line.CreateBound(newPt, s2);
                }

                if (templineafter != null && templineafter.Length < 1.0 / 20.0)
                {
                    templineafter = null;
                }

                // The original keeps s1 to newPt; the copy, when kept, gets newPt to s2.
                cl.Curve = templine;
                if (templineafter != null)
                {
                    clnew.Curve = templineafter;
                }

                // get the free connectors of both conduits at the new break point
                old1 = ConduitTools.GetConnectorAt(origElement, newPt);
                // These are the two connectors meeting at the cut, one on each piece.
                old2 = ConduitTools.GetConnectorAt(newConduit, newPt);

                // The fitting's connector order is reversed for cuts placed from the far end.
                if (switchwaysflag)
                {
                    Connector tempConn = old1;
                    old1 = old2;
                    old2 = tempConn;
                }

                newElement = null;

                try
                {
                    // If NewUnionFitting throws, newElement stays null and the method returns null
                    // after regenerating, leaving both pieces unjoined.
                    newElement = doc.Create.NewUnionFitting(old2, old1);
                }
                catch
                {
                }

                // Regenerate updates geometry so the fitting and connector positions read below
                // are current.
                doc.Regenerate();
                if (newElement == null)
                {
                    return null;
                }

                // check if points are the same to prevent parameter overwrite on no new distance of new conduit on dupe location
                if (templineafter != null)
                {
                    // When the original's connector at the cut has ended up away from newPt, the
                    // fitting is moved by that difference.
                    XYZ tempvXYZ = new XYZ();
                    XYZ targetPoint = ConduitTools.GetConnectorAt(origElement, newPt).Origin;
                    tempvXYZ = newPt - targetPoint;

                    if (newPt.DistanceTo(targetPoint) > 0)
                    {
                        newElement.Location.Move(tempvXYZ);
                    }
                }

                // In a workshared model the fitting and the copy are put on the original conduit's
                // workset.
                int num1 = origElement.WorksetId.IntegerValue;

                if (doc.IsWorkshared)
                {
                    Parameter temppara1 = newElement.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
                    if (temppara1 != null)
                    {
                        temppara1.Set(num1);
                    }

                    temppara1 = newConduit.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
                    if (temppara1 != null)
                    {
                        temppara1.Set(num1);
                    }
                }

                // The fitting joins the run's element list saved through SetConduitElementData.
                addedConIds.Add(newElement.Id);
                RunDataManager.SetConduitElementData(doc, aRun, addedConIds);

                // clear corresponding connections with the new conduit lines and combine allow values on new coupling
                if (templineafter == null)
                {
                    // Without a remainder the copy is deleted, the original is reconnected at s1,
                    // and the fitting's free end is connected to the far neighbour; that
                    // neighbour's owner is returned as the next element to process.
                    doc.Delete(newConduit.Id);

                    if (connToNewBendBefore != null)
                    {
                        connectToConnector(doc, origElement, connToNewBendBefore);
                    }

                    if (connOfRunConduit != null)
                    {
                        connectToConnector(doc, newElement, connOfRunConduit);
                    }

                    // number the conduit if auto numbering is true
                    if (LFTSettings.lftSettings.autoNumber)
                    {
                        trans.Commit();
                        trans.Start();

                        // do not let conduits start at 0, it'll throw an error to the user about AN already existing
                        if (autoNumberCounter == 0)
                        {
                            autoNumberCounter = Convert.ToInt32(LFTSettings.lftSettings.autoNumberOptions.startingNumber);
                        }

                        string maxNumVal = AutoNumberCommand.ParseRemarkText(origElement,
                            LFTSettings.lftSettings.autoNumberOptions.prefix);
                        string padding = AutoNumberCommand.GetNumberPlaceholder();
                        AutoNumberCommand.SetConduitParameter(doc, origElement, maxNumVal, autoNumberCounter.ToString(padding));

                        // increment the counter for the next conduit
                        autoNumberCounter++;
                        LFTSettings.lftSettings.autoNumberOptions.startingNumber = autoNumberCounter.ToString(padding);
                    }

                    // for create bend and create union fitting operations
                    return connOfRunConduit.Owner.Id;
                }

                // Normal case: the original reconnects to the neighbour at s1 and the copy to the
                // far neighbour.
                if (connToNewBendBefore != null)
                {
                    connectToConnector(doc, origElement, connToNewBendBefore);
                }

                if (connOfRunConduit != null)
                {
                    connectToConnector(doc, newConduit, connOfRunConduit);
                }

                // number the conduit if auto numbering is true
                if (LFTSettings.lftSettings.autoNumber)
                {
                    // Numbering applies to the original piece, the one from s1 to the cut.
                    trans.Commit();
                    trans.Start();

                    // do not let conduits start at 0, it'll throw an error to the user about AN already existing
                    if (autoNumberCounter == 0)
                    {
                        autoNumberCounter = Convert.ToInt32(LFTSettings.lftSettings.autoNumberOptions.startingNumber);
                    }

                    string maxNumVal = AutoNumberCommand.ParseRemarkText(origElement,
                        LFTSettings.lftSettings.autoNumberOptions.prefix);
                    string padding = AutoNumberCommand.GetNumberPlaceholder();
                    AutoNumberCommand.SetConduitParameter(doc, origElement, maxNumVal, autoNumberCounter.ToString(padding));

                    // increment the counter for the next conduit
                    autoNumberCounter++;
                    LFTSettings.lftSettings.autoNumberOptions.startingNumber = autoNumberCounter.ToString(padding);
                }

                // for create bend and create union fitting operations
                if (nextConduit != null && newConduit == null)
                {
                    return nextConduit.Id;
                }

                // Returns the copy, the remainder of this conduit, as the next conduit to cut.
                return newConduit.Id;
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉾() + ex.Message + b.bu.눚뉃());
                newElement = null;
                return null;
            }
        }

        /// <summary>
        /// This function solves which conduit element will be connected to an element with a given connector. Possible connections will be conduits, runs, and couplings
        /// </summary>
        /// <param name="doc">The Document of the command </param>
        /// <param name="el"> Currently selected element</param>
        /// <param name="xyz"> Connector point to skip </param>
        /// <returns></returns>
        private static List<Element> getConnectedElements(Document doc, Element el, XYZ xyz)
        {
            // Walks out from el through connected connectors not at xyz, listing each owner and
            // recursing through fittings, and ends a branch at the first conduit. Example:
            // conduit, bend, coupling, conduit gives [bend, coupling, conduit] from the first
            // conduit. Exceptions are logged and the list so far is returned.
            List<Element> ret = new List<Element>();

            try
            {
                List<ConnectorInfo> conns = ConduitTools.GetConnectors(doc, el, false);
                foreach (ConnectorInfo conn in conns)
                {
                    if (conn.con.IsConnected && conn.conOwner != null && !conn.conXyz.IsAlmostEqualTo(xyz))
                    {
                        ret.Add(conn.conOwner);
                        // ...get one conduit only, the "way" with less conduits before it except for one 
                        if (conn.conOwner is Conduit)
                        {
                            break;
                        }
                        else
                        {
                            // The recursion skips the shared point, so it never walks back into
                            // the element it came from.
                            ret.AddRange(getConnectedElements(doc, conn.conOwner, conn.conXyz));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢뉏() + ex.Message + b.bu.눚뉃());
            }

            return ret;
        }

        /// <summary>
        /// This function gets the connectors of the neighbouring elements that are connected to an element
        /// </summary>
        /// <param name="doc"> The Document of the command </param>
        /// <param name="el"> Current element</param>
        /// <param name="xyz"> The connector point of the element for the first output</param>
        /// <param name="con1"> Output parameter of the neighbour connector at the point </param>
        /// <param name="con2"> Output parameter of the neighbour connector elsewhere </param>
        private static void getConnectors(Document doc, Element el, XYZ xyz, out Connector con1, out Connector con2)
        {
            // For each connected connector of el, finds the neighbour's connector attached to it:
            // the one at xyz goes to con1 and any other to con2, the last one found winning. Both
            // stay null when nothing is connected or an exception is logged.
            Connector con1r = null, con2r = null;
            try
            {
                List<ConnectorInfo> conn_List = new List<ConnectorInfo>();
                conn_List = ConduitTools.GetConnectors(doc, el, false);
                foreach (ConnectorInfo conn in conn_List)
                {
                    // get connector of the first element
                    if (conn.con.IsConnected)
                    {
                        List<ConnectorInfo> conn_List2 = new List<ConnectorInfo>();
                        conn_List2 = ConduitTools.GetConnectors(doc, conn.conOwner, false);
                        foreach (ConnectorInfo conn2 in conn_List2)
                        {
                            if (conn2.con.IsConnectedTo(conn.con))
                            {
                                if (conn.conXyz.IsAlmostEqualTo(xyz))
                                {
                                    con1r = conn2.con;
                                }
                                else
                                {
                                    con2r = conn2.con;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢늂() + ex.Message + b.bu.눚뉃());
            }

            con1 = con1r;
            con2 = con2r;
        }

        internal static void calculateSelectionLength(UIApplication uiApp)
        {
            try
            {
                // Collects the selected elements that still exist and hands them to
                // calculateLengths; errors are logged.
                UIDocument uidoc = uiApp.ActiveUIDocument;
                Document doc = uidoc.Document;
                List<Element> eleArr = new List<Element>();
                foreach (ElementId vv in uidoc.Selection.GetElementIds())
                {
                    Element ele = doc.GetElement(vv);
                    if (ele != null)
                    {
                        eleArr.Add(ele);
                    }
                }

                calculateLengths(eleArr);
            }
            catch (Exception ex)
            {
                LFTRibbon.Logger.Error(ex, b.bu.눢눞() + ex.Message + b.bu.눚뉃());
            }
        }

        internal static void calculateLengths(List<Element> ele)
        {
            // Nothing is computed unless the list holds at least one conduit, run or conduit
            // fitting; the document is taken from the first such element.
            bool boltOn = false;
            Document doc = null;
            foreach (Element ell in ele)
            {
                if (ell is Conduit || ell is ConduitRun || ell.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                {
                    boltOn = true;
                    doc = ell.Document;
                    break;
                }
            }

            if (!boltOn)
            {
                return;
            }

            double finalTotalLength = 0.0;
            double finalTotalLength2 = 0.0;
            double finalTotalSelectLength = 0.0;
            List<ConduitRun> runIds = new List<ConduitRun>();
            // Selection length: conduit curve lengths, plus GetBendLength for part type 5 and the
            // end-connector distance for any other non-conduit element. Runs are gathered once
            // each, from selected conduits and from conduits attached to selected bends.
            foreach (Element ell in ele)
            {
                if (ell is Conduit)
                {
                    Conduit cr = ell as Conduit;
                    ConduitRun condRun = doc.GetElement(cr.RunId) as ConduitRun;

                    //do not include runs twice
                    if (condRun != null
                        && runIds.Where(x => x.UniqueId == condRun.UniqueId).Count() == 0)
                    {
                        runIds.Add(condRun);
                    }

                    LocationCurve loc = ell.Location as LocationCurve;
                    finalTotalSelectLength += loc.Curve.Length;
                }
                else
                {
                    int couplingTypecon = ConduitTools.GetPartType(ell);
                    if (couplingTypecon == 5)
                    {
                        finalTotalSelectLength += ConduitTools.GetBendLength(ell);
                        List<ConnectorInfo> conn_List = new List<ConnectorInfo>();
                        conn_List = ConduitTools.GetConnectors(doc, ell, false);
                        foreach (ConnectorInfo conn in conn_List)
                        {
                            if (conn.conOwner != null
                                && conn.conOwner is Conduit)
                            {
                                ConduitRun condRunIter;
                                Conduit condu = conn.conOwner as Conduit;
                                ElementId condId = condu.RunId;
                                condRunIter = doc.GetElement(condId) as ConduitRun;

                                if (condRunIter != null
                                     && runIds.Where(x => x.Id == condId).Count() == 0)
                                {
                                    runIds.Add(condRunIter);
                                }
                            }
                        }
                    }
                    else
                    {
                        Connector anotherConnector = null;
                        Connector aConnector = null;
                        getEndConnectors(doc, ell, out anotherConnector, out aConnector);

                        if (anotherConnector != null && aConnector != null)
                        {
                            finalTotalSelectLength += anotherConnector.Origin.DistanceTo(aConnector.Origin);
                        }
                    }
                }
            }

            // Length without gaps is the sum of those run lengths.
            foreach (ConduitRun ii in runIds)
            {
                finalTotalLength2 += ii.Length;
            }

            finalTotalLength = finalTotalLength2;

            // Length with gaps adds the end-connector span of every selected fitting that is not
            // part type 5. Example: runs of 40 and 25 with one coupling spanning 0.5 give 65
            // without gaps and 65.5 with.
            foreach (Element vv in ele)
            {
                if (vv.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                {
                    int couplingTypecon = ConduitTools.GetPartType(vv);

                    if (couplingTypecon != 5)
                    {
                        Connector connA = null;
                        Connector connB = null;
                        getEndConnectors(doc, vv, out connA, out connB);
                        if (connA != null && connB != null)
                        {
                            finalTotalLength += connA.Origin.DistanceTo(connB.Origin);
                        }
                    }
                }
            }

            // The three numeric totals are stored on LFTRequestHandler.m_ConduitInfo alongside
            // their formatted strings.
            LFTRequestHandler.m_ConduitInfo.totalLengthWithGaps = finalTotalLength;
            LFTRequestHandler.m_ConduitInfo.totalLengthWithoutGaps = finalTotalLength2;
            LFTRequestHandler.m_ConduitInfo.totalSelectionLength = finalTotalSelectLength;
            // One value of LFTRibbon.cd formats feet and inches, passing inches (feet times 12) to
            // ConvertToFeetInches; any other value formats millimetres (feet times 12 times 25.4,
            // rounded to two places, so 10 feet is 3048), filtered through a regular expression
            // and given a suffix.
            if (LFTRibbon.cd == b.bu.눚눓())
            {
                LFTRequestHandler.m_ConduitInfo.strTotalLengthWithGaps = ConduitTools.ConvertToFeetInches((finalTotalLength * 12.0).ToString(),
                    LFTSettings.lftSettings.rounding);
                LFTRequestHandler.m_ConduitInfo.strTotalLengthWithoutGaps = ConduitTools.ConvertToFeetInches((finalTotalLength2 * 12.0).ToString(),
                    LFTSettings.lftSettings.rounding);
                LFTRequestHandler.m_ConduitInfo.strTotalSelectionLength = ConduitTools.ConvertToFeetInches((finalTotalSelectLength * 12.0).ToString(),
                    LFTSettings.lftSettings.rounding);
            }
            else
            {
                string strResult = Regex.Match(Math.Round(finalTotalLength * 12.0 * 25.4, 2).ToString(),
                    b.bu.눢뉰()).Value;
                LFTRequestHandler.m_ConduitInfo.strTotalLengthWithGaps = strResult + b.bu.눚눿();

                strResult = Regex.Match(Math.Round(finalTotalLength2 * 12.0 * 25.4, 2).ToString(),
                    b.bu.눢뉰()).Value;
                LFTRequestHandler.m_ConduitInfo.strTotalLengthWithoutGaps = strResult + b.bu.눚눿();

                strResult = Regex.Match(Math.Round(finalTotalSelectLength * 12.0 * 25.4, 2).ToString(),
                    b.bu.눢뉰()).Value;
                LFTRequestHandler.m_ConduitInfo.strTotalSelectionLength = strResult + b.bu.눚눿();
            }
        }
    }
}
