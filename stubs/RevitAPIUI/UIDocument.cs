// Stand-in for the CAD host's UI API (RevitAPIUI.dll): a document as shown in the UI — its selection,
// its active view and its open views (nothing is drawn, so zooming and showing move nothing).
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
                uiview = new UIView(view.Id);
                m_openViews[view.Id] = uiview;
            }
            return uiview;
        }

        /// <summary>Nothing is drawn, so showing the elements moves no view; an empty list throws as the host does.</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("No elements to show.");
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

    /// <summary>An open view window.</summary>
    public class UIView
    {
        internal UIView(ElementId viewId)
        {
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        /// <summary>Nothing is drawn, so zooming changes nothing; a factor of 0 or less throws as the host does.</summary>
        public void Zoom(double zoomFactor)
        {
            if (zoomFactor <= 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException(nameof(zoomFactor));
        }
    }
}
