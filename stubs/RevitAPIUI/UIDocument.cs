// Stand-in for the CAD host's UI API (RevitAPIUI.dll): a document as shown in the UI — its selection,
// its active view and the open views with their zoom rectangles (real geometry from element extents).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>A document open in the UI.</summary>
    public class UIDocument
    {
        private readonly Dictionary<ElementId, UIView> m_openViews = new Dictionary<ElementId, UIView>();

        internal UIDocument(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
            Selection = new Autodesk.Revit.UI.Selection.Selection(this);
        }

        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }
        public UIApplication Application => new UIApplication(Document.Application);

        /// <summary>The document's active view; setting it raises ViewActivated.</summary>
        public View ActiveView
        {
            get { return Document.ActiveView; }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value.Document != Document) throw new Autodesk.Revit.Exceptions.ArgumentException("The view does not belong to this document.");
                UISession session = UISession.For(Document.Application);
                session.Active = this;
                session.ChangeView(this, value);
            }
        }

        /// <summary>The views open in this document (each view once activated stays open).</summary>
        public IList<UIView> GetOpenUIViews()
        {
            View active = Document.ActiveView;
            if (active != null) OpenView(active);
            return m_openViews.Values.ToList();
        }

        internal UIView OpenView(View view)
        {
            if (!m_openViews.TryGetValue(view.Id, out UIView uiview))
            {
                uiview = new UIView(this, view.Id);
                m_openViews[view.Id] = uiview;
            }
            return uiview;
        }

        /// <summary>Zooms the active view onto the elements' extents.</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("No elements to show.");
            View view = Document.ActiveView;
            if (view == null) return;
            if (Extents(Document, elementIds, out XYZ min, out XYZ max)) OpenView(view).ZoomAndCenterRectangle(min, max);
        }

        /// <summary>The box round the elements' extents; false when none has extents.</summary>
        private static bool Extents(Document document, IEnumerable<ElementId> elementIds, out XYZ min, out XYZ max)
        {
            min = null;
            max = null;
            foreach (ElementId id in elementIds)
            {
                BoundingBoxXYZ box = document.GetElement(id)?.get_BoundingBox(null);
                if (box == null) continue;
                min = min == null ? box.Min : new XYZ(Math.Min(min.X, box.Min.X), Math.Min(min.Y, box.Min.Y), Math.Min(min.Z, box.Min.Z));
                max = max == null ? box.Max : new XYZ(Math.Max(max.X, box.Max.X), Math.Max(max.Y, box.Max.Y), Math.Max(max.Z, box.Max.Z));
            }
            return min != null;
        }

        /// <summary>
        /// Places an instance of the symbol at each queued point pick, each in a transaction of its
        /// own; the user ends the placement with Esc (the end of the queue), which throws
        /// OperationCanceledException as the host does.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            while (true)
            {
                XYZ point = Selection.PickPoint(null);
                using (var transaction = new Transaction(Document, "Place " + familySymbol.Name))
                {
                    transaction.Start();
                    Document.Create.NewFamilyInstance(point, familySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    transaction.Commit();
                }
            }
        }

        /// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
        public void UpdateAllOpenViews() { }
    }

    /// <summary>An open view window; keeps the model rectangle it is zoomed to.</summary>
    public class UIView
    {
        private readonly UIDocument m_uidoc;
        private XYZ m_corner1 = new XYZ(-50, -50, 0);
        private XYZ m_corner2 = new XYZ(50, 50, 0);

        internal UIView(UIDocument uidoc, ElementId viewId)
        {
            m_uidoc = uidoc;
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        internal void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2)
        {
            m_corner1 = viewCorner1;
            m_corner2 = viewCorner2;
        }

        /// <summary>Scales the shown rectangle about its centre: a factor above 1 zooms in.</summary>
        public void Zoom(double zoomFactor)
        {
            if (zoomFactor <= 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(zoomFactor));
            XYZ centre = (m_corner1 + m_corner2) / 2;
            m_corner1 = centre + (m_corner1 - centre) / zoomFactor;
            m_corner2 = centre + (m_corner2 - centre) / zoomFactor;
        }
    }
}
