/*
 * Bindable view model of the dock's selection summary: an enabled flag, a segment count, three
 * lengths and the display text of each length. Every setter compares the new value with the stored
 * one. It raises PropertyChanged, named after the setter's own property, only when the value
 * differs. Bindings therefore refresh only on a real change, and setting the same value again is
 * silent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// Values the dock shows for the current selection. isEnabled is false while a command runs or
    /// when the active document is a family. Lengths are in feet; the str values are their text.
    /// </summary>
    public class ConduitInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's name, for example "isEnabled", so no
        /// setter has to pass its property name as a string literal.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // When nothing is bound there is no handler, and no event is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts true, so bound controls stay enabled until something sets the flag to false.
        /// </summary>
        private bool _isEnabled = true;

        public bool isEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value != _isEnabled)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The count starts at 0, so setting 0 before any selection raises no event.
        /// </summary>
        private int _selectedSegments;

        public int selectedSegments
        {
            get { return _selectedSegments; }
            set
            {
                if (value != _selectedSegments)
                {
                    _selectedSegments = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double _totalLengthWithGaps;

        public double totalLengthWithGaps
        {
            get { return _totalLengthWithGaps; }
            set
            {
                // Lengths are compared with exact double equality, so a recomputed value that
                // differs only by rounding still counts as a change and raises the event.
                if (value != _totalLengthWithGaps)
                {
                    _totalLengthWithGaps = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double _totalLengthWithoutGaps;

        public double totalLengthWithoutGaps
        {
            get { return _totalLengthWithoutGaps; }
            set
            {
                if (value != _totalLengthWithoutGaps)
                {
                    _totalLengthWithoutGaps = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double _totalSelectionLength;

        public double totalSelectionLength
        {
            get { return _totalSelectionLength; }
            set
            {
                if (value != _totalSelectionLength)
                {
                    _totalSelectionLength = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The text fields start as empty strings rather than null, so a bound text shows nothing
        /// until the first value is set.
        /// </summary>
        private string _strTotalLengthWithGaps = string.Empty;

        public string strTotalLengthWithGaps
        {
            get { return _strTotalLengthWithGaps; }
            set
            {
                // Strings are compared by value, so assigning equal text held in a new string
                // instance raises nothing.
                if (value != _strTotalLengthWithGaps)
                {
                    _strTotalLengthWithGaps = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _strTotalLengthWithoutGaps = string.Empty;

        public string strTotalLengthWithoutGaps
        {
            get { return _strTotalLengthWithoutGaps; }
            set
            {
                if (value != _strTotalLengthWithoutGaps)
                {
                    _strTotalLengthWithoutGaps = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _strTotalSelectionLength = string.Empty;

        public string strTotalSelectionLength
        {
            get { return _strTotalSelectionLength; }
            set
            {
                if (value != _strTotalSelectionLength)
                {
                    _strTotalSelectionLength = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
