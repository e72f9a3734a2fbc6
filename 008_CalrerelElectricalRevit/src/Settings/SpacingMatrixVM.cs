/*
 * View models for a per-conduit-type spacing table that a bound view can display. SpacingMatrixVM
 * owns an observable collection of SpacingDataVM rows. Each row stores a diameter and minimum
 * horizontal and vertical spacings. Each also exposes a read-only string computed by
 * ConduitRoutingHelper.FormatFeetInchFraction. Setters raise PropertyChanged so bindings refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Calrerel.Electrical.Revit.Settings
{
    public class SpacingDataVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private double _DiameterDouble;
        /// <summary>
        /// The diameter goes to the formatter as is, while the spacing strings below first divide
        /// by 12.
        /// </summary>
        public string DiameterString => Helpers.ConduitRoutingHelper.FormatFeetInchFraction(DiameterDouble, 16);
        public double DiameterDouble
        {
            get { return _DiameterDouble; }
            set
            {
                _DiameterDouble = value;
                NotifyPropertyChanged("DiameterDouble");
            }
        }

        private string _DiameterString = "";

        /// <summary>
        /// The null check keeps a set from throwing when no view has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public double _MinimumHorizontalSpacing;

        /// <summary>
        /// Spacing is divided by 12 before formatting, so 18 is passed as 1.5.
        /// </summary>
        public string MinimumHorizontalSpacingString => Helpers.ConduitRoutingHelper.FormatFeetInchFraction(MinimumHorizontalSpacing / 12, 16);
        public double MinimumHorizontalSpacing
        {
            get { return _MinimumHorizontalSpacing; }
            set
            {
                _MinimumHorizontalSpacing = value;
                NotifyPropertyChanged("MinimumHorizontalSpacing");
                // The string property has no setter, so this extra notification is what makes
                // bound text update when the spacing changes.
                NotifyPropertyChanged("MinimumHorizontalSpacingString");
            }
        }

        public double _MinimumVerticalSpacing;

        public string MinimumVerticalSpacingString => Helpers.ConduitRoutingHelper.FormatFeetInchFraction(MinimumVerticalSpacing / 12, 16);
        public double MinimumVerticalSpacing
        {
            get { return _MinimumVerticalSpacing; }
            set
            {
                _MinimumVerticalSpacing = value;
                NotifyPropertyChanged("MinimumVerticalSpacing");
                NotifyPropertyChanged("MinimumVerticalSpacingString");
            }
        }
    }

    public class SpacingMatrixVM : INotifyPropertyChanged
    {
        private ObservableCollection<SpacingDataVM> _spacingData;

        public SpacingMatrixVM()
        {
            // Creating the collection here means a new instance exposes an empty, non-null
            // SpacingData.
            _spacingData = new ObservableCollection<SpacingDataVM>();
        }

        public string ConduitType { get; set; }

        public ObservableCollection<SpacingDataVM> SpacingData
        {
            get => _spacingData;
            set
            {
                // Assigning the same collection instance again raises no notification.
                if (_spacingData != value)
                {
                    _spacingData = value;
                    NotifyPropertyChanged(nameof(SpacingData));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
