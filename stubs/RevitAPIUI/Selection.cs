// Stand-in for the CAD host's UI API (RevitAPIUI.dll): the selection of a UI document. The current
// selection is a list of ids; what the user would click is answered from a queue of picks that the host
// or a test fills. An empty queue is the user pressing Esc (OperationCanceledException, as the host
// throws); a pick the filter refuses is a click the host would not accept and is passed over.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>What a pick may select.</summary>
    public enum ObjectType
    {
        Nothing = 0,
        Element = 1
    }

    /// <summary>Decides which elements and references a pick may take.</summary>
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>The selection of one UI document.</summary>
    public class Selection
    {
        private readonly UIDocument m_uidoc;
        private readonly List<ElementId> m_selected = new List<ElementId>();
        private readonly Queue<object> m_picks = new Queue<object>();

        internal Selection(UIDocument uidoc)
        {
            m_uidoc = uidoc;
        }

        private Document Document => m_uidoc.Document;

        /// <summary>The selected ids that are still in the document.</summary>
        public ICollection<ElementId> GetElementIds()
        {
            return m_selected.Where(id => Document.GetElement(id) != null).ToList();
        }

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
            m_selected.Clear();
            foreach (ElementId id in elementIds)
            {
                if (!m_selected.Contains(id)) m_selected.Add(id);
            }
        }

        // ---- the host's side (stand-in) ----

        /// <summary>Stand-in: queues what the user clicks next. A null ends a multiple pick (the Finish button).</summary>
        public void EnqueuePick(Reference reference)
        {
            m_picks.Enqueue(reference);
        }

        /// <summary>Stand-in: queues a click on an element, at the given point or at the middle of the element.</summary>
        public void EnqueuePick(ElementId elementId, XYZ point = null)
        {
            Element e = Document.GetElement(elementId);
            if (e == null) throw new Autodesk.Revit.Exceptions.ArgumentException("No element " + elementId + " in the document.");
            m_picks.Enqueue(new Reference(e) { GlobalPoint = point ?? MiddleOf(e) });
        }

        /// <summary>Stand-in: queues a click on a point in the view (no element).</summary>
        public void EnqueuePick(XYZ point)
        {
            m_picks.Enqueue(point ?? throw new ArgumentNullException(nameof(point)));
        }

        private static XYZ MiddleOf(Element e)
        {
            if (e.Location is LocationCurve lc && lc.Curve != null) return lc.Curve.Evaluate(0.5, true);
            if (e.Location is LocationPoint lp && lp.Point != null) return lp.Point;
            BoundingBoxXYZ box = e.get_BoundingBox(null);
            return box == null ? null : (box.Min + box.Max) / 2;
        }

        // ---- picks ----

        /// <summary>The next queued click the filter accepts; Esc (an empty queue) throws OperationCanceledException.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (m_picks.Count > 0)
            {
                Reference r = m_picks.Dequeue() as Reference;
                if (r != null && Accepts(r, objectType, selectionFilter)) return r;
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        /// <summary>The next queued click as a point (a click on an element gives the point on it); Esc throws OperationCanceledException.</summary>
        public XYZ PickPoint(string statusPrompt)
        {
            while (m_picks.Count > 0)
            {
                object pick = m_picks.Dequeue();
                if (pick is XYZ point) return point;
                if (pick is Reference r && r.GlobalPoint != null) return r.GlobalPoint;
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        /// <summary>
        /// The queued clicks up to the next Finish (null) or the end of the queue, less those the filter
        /// refuses; Esc (nothing queued) throws OperationCanceledException.
        /// </summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (m_picks.Count == 0) throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            List<Reference> picked = new List<Reference>();
            while (m_picks.Count > 0)
            {
                object pick = m_picks.Dequeue();
                if (pick == null) break;
                Reference r = pick as Reference;
                if (r != null && Accepts(r, objectType, selectionFilter) && !picked.Any(p => p.ElementId.Equals(r.ElementId))) picked.Add(r);
            }
            return picked;
        }

        private bool Accepts(Reference r, ObjectType objectType, ISelectionFilter filter)
        {
            Element e = Document.GetElement(r.ElementId);
            if (e == null) return false;
            if (filter == null) return true;
            if (!filter.AllowElement(e)) return false;
            return objectType == ObjectType.Element || filter.AllowReference(r, r.GlobalPoint);
        }
    }
}
