/*
 * Holds one row of bend offset data for WPF binding: a family type, a conduit size, an offset and
 * a minimum length, each numeric value paired with a separate display string, plus a present flag.
 * Every public property keeps its value in a private backing member and raises PropertyChanged
 * with its own name only when the value actually changes, so bound controls refresh on real edits.
 * The numeric values and their display strings are independent: whoever fills a row must set both.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Calrerel.ConduitStudio.Revit.Helpers;

namespace Calrerel.ConduitStudio.Revit.Models
{
    public class BendOffset : INotifyPropertyChanged
    {
        #region Private Properties
        private string _familyType { get; set; } = string.Empty;

        private double _conduitSize { get; set; } = 0;

        private string _conduitSizeDisplay { get; set; } = string.Empty;

        private double _offset { get; set; } = 0;

        private string _offsetDisplay { get; set; } = string.Empty;

        private double _minLength { get; set; } = 0;

        private string _minLengthDisplay { get; set; } = string.Empty;

        /// <summary>
        /// New rows start as present unless a caller sets this to false.
        /// </summary>
        private bool _present { get; set; } = true;
        #endregion

        #region Public Properties
        /// <summary>
        /// Raised by every public setter after its backing value changes; null until a binding or
        /// other listener subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter for offset raises
        /// the event with "offset" and no name string is written by hand.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string familyType
        {
            get { return _familyType; }
            set
            {
                // Assigning the same text again raises no event; strings compare by ordinal
                // content here.
                if (value != _familyType)
                {
                    _familyType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double conduitSize
        {
            get { return _conduitSize; }
            set
            {
                // Doubles compare exactly, so 1.0 followed by 1.0000001 counts as a change and
                // notifies.
                if (value != _conduitSize)
                {
                    _conduitSize = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Setting conduitSize does not touch this text; the two are kept in step only by the code
        /// that assigns them.
        /// </summary>
        public string conduitSizeDisplay
        {
            get { return _conduitSizeDisplay; }
            set
            {
                if (value != _conduitSizeDisplay)
                {
                    _conduitSizeDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }


        public double offset
        {
            get { return _offset; }
            set
            {
                if (value != _offset)
                {
                    _offset = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string offsetDisplay
        {
            get { return _offsetDisplay; }
            set
            {
                if (value != _offsetDisplay)
                {
                    _offsetDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public double minLength
        {
            get { return _minLength; }
            set
            {
                if (value != _minLength)
                {
                    _minLength = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string minLengthDisplay
        {
            get { return _minLengthDisplay; }
            set
            {
                if (value != _minLengthDisplay)
                {
                    _minLengthDisplay = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool present
        {
            get { return _present; }
            set
            {
                if (value != _present)
                {
                    _present = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
    }
}
