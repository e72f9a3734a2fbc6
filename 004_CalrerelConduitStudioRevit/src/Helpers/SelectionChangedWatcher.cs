/*
 * Polls the active document's selection on every Revit Idling event and raises SelectionChanged
 * whenever it differs from the last snapshot. The snapshot is kept as two parallel lists, the
 * selected elements and their integer ids, which SetSelect rebuilds together before raising the
 * event. A change is detected when the selection becomes empty, appears for the first time,
 * changes count, or has a different id at the same position. Because the comparison is positional,
 * the same elements returned in a different order also count as a change.
 */
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Calrerel.ConduitStudio.Revit.Helpers
{
    public class SelectionChangedWatcher
    {
        public event EventHandler SelectionChanged;
        public List<Element> Selection { get; set; }
        /// <summary>
        /// Integer ids kept parallel to Selection and compared by position in IsSelectionChanged.
        /// </summary>
        List<int> SelectionIds;

        public SelectionChangedWatcher(UIControlledApplication UiCntrlApp)
        {
            UiCntrlApp.Idling += UiCntrlApp_Idling;
        }

        void UiCntrlApp_Idling(object sender, IdlingEventArgs e)
        {
            var uiapp = sender as UIApplication;
            // With no active document there is nothing to compare, so the snapshot is left
            // untouched.
            if (uiapp.ActiveUIDocument == null)
                return;
            var selectedIds = uiapp.ActiveUIDocument.Selection.GetElementIds();
            var doc = uiapp.ActiveUIDocument.Document;
            if (selectedIds.Count() == 0)
            {
                // An empty selection raises the event only if the last snapshot held elements, so
                // idle time with nothing selected stays silent.
                if (Selection != null && Selection.Count > 0)
                {
                    SetSelect(doc, selectedIds);
                }
            }
            else
            {
                if (Selection == null)
                {
                    SetSelect(doc, selectedIds);
                }
                else if (Selection.Count != selectedIds.Count())
                {
                    SetSelect(doc, selectedIds);
                }
                else if (IsSelectionChanged(doc, selectedIds))
                {
                    SetSelect(doc, selectedIds);
                }
            }
        }

        private bool IsSelectionChanged(Document doc, ICollection<ElementId> selectedIds)
        {
            // Called only when the counts match, so i stays within SelectionIds. An id that no
            // longer resolves to an element counts as a change.
            int i = 0;
            foreach (ElementId eid in selectedIds)
            {
                Element ele = doc.GetElement(eid);
                if (ele == null)
                {
                    return true;
                }
                else if (SelectionIds[i] != ele.Id.IntegerValue)
                {
                    return true;
                }
                i++;
            }
            return false;
        }

        private void SetSelect(Document doc, ICollection<ElementId> selectedIds)
        {
            Selection = new List<Element>();
            SelectionIds = new List<int>();
            foreach (ElementId eid in selectedIds)
            {
                Element ele = doc.GetElement(eid);
                // Ids that no longer resolve are left out, so the snapshot can be shorter than the
                // selection. The next idle then sees different counts and rebuilds the snapshot
                // again.
                if (ele != null)
                {
                    Selection.Add(ele);
                    SelectionIds.Add(ele.Id.IntegerValue);
                }
            }
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new EventArgs());
            }
        }
        
    }
}
