/*
 * Polls the active document's selection on every Revit Idling event and raises SelectionChanged
 * when the set of selected element ids differs from the last one seen. The constructor subscribes
 * and Unregister removes the same handler, so Unregister must be called with the same application
 * for polling to stop. Each tick with an active document also refreshes CurrentDocument, even when
 * the selection is unchanged.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Collections.Generic;

namespace Calrerel.Electrical.Revit.Revit
{
    public class SelectionChangedWatcher
    {
        public event EventHandler SelectionChanged;
        private List<ElementId> _SelectedIds = new List<ElementId>();
        public List<ElementId> SelectedIds { get { return _SelectedIds; } set { _SelectedIds = value; } }
        public Document CurrentDocument;

        public SelectionChangedWatcher(UIControlledApplication application)
        {
            application.Idling += new EventHandler<IdlingEventArgs>(OnIdling);
        }
        
        public void Unregister(UIControlledApplication application)
        {
            // Removal works with a new delegate because delegates for the same method and target
            // compare equal.
            application.Idling -= new EventHandler<IdlingEventArgs>(OnIdling);
        }        

        void OnIdling(object sender, IdlingEventArgs e)
        {
            UIApplication uiapp = sender as UIApplication;
            if (uiapp != null && uiapp.ActiveUIDocument != null)
            {
                CurrentDocument = uiapp.ActiveUIDocument.Document;
                // retrieve the selection
                ICollection<ElementId> currSelectedIds = uiapp.ActiveUIDocument.Selection.GetElementIds();
                // Example: with {A} stored and nothing selected now, the counts differ (0 against
                // 1), so the list is cleared and the event fires; only both empty returns early.
                if (currSelectedIds.Count == 0 && _SelectedIds.Count == 0) return;       //  We have no selection
                if (currSelectedIds.Count != _SelectedIds.Count)
                {
                    _SelectedIds.Clear();
                    _SelectedIds.AddRange(currSelectedIds);
                    Call_SelectionChanged();
                }
                else
                {
                    // With equal counts, one current id missing from the stored list proves a
                    // change; for stored {A,B} and current {A,C} the loop stops at C.
                    bool matchingelements = true;
                    foreach (ElementId id in currSelectedIds)
                    {
                        if (!_SelectedIds.Contains(id))
                        {
                            matchingelements = false;
                            break;
                        }
                    }
                    if (!matchingelements)
                    {
                        _SelectedIds.Clear();
                        _SelectedIds.AddRange(currSelectedIds);
                        Call_SelectionChanged();
                    }
                }                
            }
        }
        private void Call_SelectionChanged()
        {
            if (SelectionChanged != null) SelectionChanged(this, new System.EventArgs());
        }
    }
}
