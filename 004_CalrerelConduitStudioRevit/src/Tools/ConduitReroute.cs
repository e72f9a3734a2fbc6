/*
 * Joins two conduits the user picks with a new conduit segment and two elbow fittings. Run asks
 * for two picks through a conduit selection filter. If both picks are Conduit elements, it runs
 * ConnectConduits inside one transaction, which rolls back and shows the error text if any step
 * throws. ConnectConduits picks the facing ends, draws a segment between them with the first
 * conduit's type, level and diameter, and adds an elbow at each joint.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;

namespace Calrerel.ConduitStudio.Revit.Tools
{
    internal static class ConduitReroute
    {
        /// <summary>
        /// Set to true when either pick throws, which includes the user cancelling; Run then
        /// returns without touching the model.
        /// </summary>
        internal static bool WasCancelled;
        internal static void Run(UIDocument uiDoc, Document doc)
        {
            // 1. Prepare Data

            Element pick1 = null;
            Element pick2 = null;

            // 2. Prepare UI Tools


            Reference reference = null;
            try
            {
                reference = uiDoc.Selection.PickObject(ObjectType.Element, new ConduitSelectionFilter(doc), EVVETOR.Resources.constants.PICK_MESSAGE);
            }

            catch
            {
                WasCancelled = true;
                return;
            }
            if (reference != null && reference.ElementId != ElementId.InvalidElementId)
            {
                pick1 = uiDoc.Document.GetElement(reference);
            }

            reference = null;
            try
            {
                reference = uiDoc.Selection.PickObject(ObjectType.Element, new ConduitSelectionFilter(doc), EVVETOR.Resources.constants.PICK_MESSAGE);
            }

            catch
            {
                WasCancelled = true;
                return;
            }
            if (reference != null && reference.ElementId != ElementId.InvalidElementId)
            {
                pick2 = uiDoc.Document.GetElement(reference);
            }
            // A missing reference leaves its pick null, and a non-conduit pick fails the type
            // test; either way no transaction is opened and nothing is created.
            if (pick1 != null && pick2 != null && pick1 is Conduit && pick2 is Conduit)
            {
                // 3. Start Transaction
                Transaction transaction = new Transaction(doc, EVVETOR.Resources.constants.TRANSACTION_NAME);
                transaction.Start();
                try
                {
                    ConnectConduits(doc, pick1, pick2);
                }
                catch (Exception e)
                {
                    transaction.RollBack();
                    MessageBox.Show(e.Message, EVVETOR.Resources.constants.ERROR);
                    return;
                }
                // Commit runs only when every step succeeds, so the whole connection is a single
                // undo step.
                transaction.Commit();
            }
        }        

        internal static void ConnectConduits(Document doc, Element pick1, Element pick2)
        {
            Parameter diameterParameter = null;
            double diameter = 0; 
            // The diameter comes from the first pick only; without that parameter it stays 0, and
            // that 0 is what gets written to the new conduit if the new conduit has the parameter.
            diameterParameter= ConduitTools.GetParameter(pick1, null, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM);

            if(diameterParameter!=null)
            {
                diameter = diameterParameter.AsDouble();
            }

            List<ConnectorInfo> pick2Connectors = new List<ConnectorInfo>();
            List<ConnectorInfo> pick1Connectors = ConduitTools.GetConnectors(doc, pick1, false);
            pick2Connectors = ConduitTools.GetConnectors(doc, pick2, false);
            ConnectorInfo con1 = null;
            ConnectorInfo con2= null;
            double mindistance = double.MaxValue;
            // Finds the first conduit's connector nearest the second conduit's center; for
            // example, ends 10 and 2 units away give the 2-unit end, and the strict less-than
            // keeps the earlier connector on a tie.
            foreach(ConnectorInfo con in pick1Connectors)
            {
                if(con.conXyz.DistanceTo(ConduitTools.GetCenter(pick2))<mindistance)
                {
                    con1 = con;
                    mindistance = con.conXyz.DistanceTo(ConduitTools.GetCenter(pick2));
                }
            }
            mindistance = double.MaxValue;
            // Mirror search on the second conduit, so the two chosen ends face each other.
            foreach (ConnectorInfo con in pick2Connectors)
            {
                if (con.conXyz.DistanceTo(ConduitTools.GetCenter(pick1)) < mindistance)
                {
                    con2 = con;
                    mindistance = con.conXyz.DistanceTo(ConduitTools.GetCenter(pick1));
                }
            }

            Conduit newConduit = Conduit.Create(doc, (pick1 as Conduit).GetTypeId(), con1.conXyz, con2.conXyz, pick1.LevelId);
            diameterParameter = ConduitTools.GetParameter(newConduit, null, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM);

            if (diameterParameter != null)
            {
                diameterParameter.Set(diameter);
            }

            List<ConnectorInfo> newConduitConnectors = ConduitTools.GetConnectors(doc, newConduit, false);
            Connector conn1 = null;
            Connector conn2 = null;
            foreach (ConnectorInfo con in newConduitConnectors)
            {
                // Each end of the new conduit is matched to whichever chosen point is nearer; an
                // end equally far from both goes to conn2.
                if (con.conXyz.DistanceTo(con1.conXyz) < con.conXyz.DistanceTo(con2.conXyz))
                {
                    conn1 = con.con;
                }
                else
                {
                    conn2 = con.con;
                }
            }
            // Each elbow joins an original conduit's chosen connector to the matching end of the
            // new segment; a throw here reaches Run, which rolls back the whole transaction.
            doc.Create.NewElbowFitting(con1.con, conn1);
            doc.Create.NewElbowFitting(con2.con, conn2);

        }
    }
}
