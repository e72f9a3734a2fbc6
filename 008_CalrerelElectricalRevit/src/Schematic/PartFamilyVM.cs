/*
 * Builds a view model that lists, as family and symbol name pairs, the symbols of every family
 * whose category Setup reports as active equipment, and tracks which entry is selected. The
 * constructor fills both collections once, and each property setter raises PropertyChanged so
 * bound views refresh; setting the selection also signals the derived PartIsSelected flag.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Electrical.Revit.Settings;

namespace Calrerel.Electrical.Revit.Schematic {
  public class PartFamilyVM:INotifyPropertyChanged {
    private PartFamilyData _SelectedPartFamily;
    private ObservableCollection<PartFamilyData> _AvailablePartFamilies 
      = new ObservableCollection<PartFamilyData>();

    private ObservableCollection<PartFamilyData> _FilteredPartFamilies
      = new ObservableCollection<PartFamilyData>();

    /// <summary>
    /// Families are visited in name order, so both lists start sorted by family name and, within a
    /// family, in the order GetFamilySymbolIds returns.
    /// </summary>
    public PartFamilyVM(Document doc) {
      var families = new FilteredElementCollector(doc)
          .OfClass(typeof(Family)).OrderBy(x=>x.Name);

      foreach (Family family in families) {
        // Families without a category are skipped before their category id is read.
        if (  family.FamilyCategory != null 
          && Setup.Instance.IsActiveEquipmentCategory(
             family.FamilyCategory.Id.IntegerValue)
        ) {
          var ids = family.GetFamilySymbolIds();
          foreach (ElementId id in ids) {
            // Ids that do not resolve to a FamilySymbol give null here and add no entry.
            FamilySymbol symbol = doc.GetElement(id) as FamilySymbol;
            if (symbol != null) {
              AvailablePartFamilies.Add( new PartFamilyData() { 
                  FamilyName = family.Name, SymbolName = symbol.Name 
              });
              // A separate object with the same names is added, so the filtered list starts as a
              // full copy whose items are not the same references as those in the available list.
              FilteredPartFamilies.Add(new PartFamilyData() {
                FamilyName = family.Name,
                SymbolName = symbol.Name
              });
            }
          }       
        }
      }
    }
    
    public ObservableCollection<PartFamilyData> AvailablePartFamilies {
      get { return _AvailablePartFamilies; }
      set { 
        // The comparison is by reference: assigning the current collection raises no event.
        if (_AvailablePartFamilies != value) {
          _AvailablePartFamilies = value;
          NotifyPropertyChanged("AvailablePartFamilies");
        }
      }
    }

    public ObservableCollection<PartFamilyData> FilteredPartFamilies {
      get { return _FilteredPartFamilies; }
      set {
        if (_FilteredPartFamilies !=  value) {
          _FilteredPartFamilies = value;
          NotifyPropertyChanged("FilteredPartFamilies");
        }
      }
    }

    public PartFamilyData SelectedPartFamily {
      get { return _SelectedPartFamily; }
      set { 
        // There is no equality check here, so reassigning the same item still raises both
        // notifications.
        _SelectedPartFamily = value;
        NotifyPropertyChanged("SelectedPartFamily");
        NotifyPropertyChanged("PartIsSelected");
      }
    }

    public bool PartIsSelected {
      get { return _SelectedPartFamily != null; }
    }

    #region -- INotifyPropertyChanged Implementation -------------------------

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName) {
      // With no subscribers the event is null and nothing is raised.
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }
}
