/*
 * Bindable row for one conduit run: a numeric id, a selection flag, the size, ten data-parameter
 * texts, the length text, the angle and the bend count. Every property follows the same pattern: a
 * backing field with a default value, and a setter that stores the value and raises
 * PropertyChanged with its own name only when the new value differs. A grid bound to the row
 * therefore refreshes a cell only on a real change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Calrerel.ConduitStudio.Revit.Models
{
    /// <summary>
    /// One row of the Data Manager: a conduit run, its size, up to ten data-parameter values
    /// (ConduitParam01 for the first configured data parameter), its length text, bend angle and
    /// bend count. Text values start empty, never null, because the grid filter lowers each one.
    /// </summary>
    public class ConduitRunData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's property name, so the ten parameter setters
        /// report "ConduitParam01" through "ConduitParam10" without writing any name as text.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscriber the handler is null and nothing is raised, so rows filled before
            // binding cost no events.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// RunId is 0 until it is set, so a row that was created but never filled has id 0.
        /// </summary>
        private int _RunId;

        public int RunId
        {
            get { return _RunId; }
            set
            {
                // Same-value assignments stop here, so code that reassigns unchanged values while
                // refreshing raises no events.
                if (value != _RunId)
                {
                    _RunId = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Selected defaults to false, and only a change from the current value raises an event.
        /// </summary>
        private bool _Selected;

        public bool Selected
        {
            get { return _Selected; }
            set
            {
                if (value != _Selected)
                {
                    _Selected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Only the starting value is empty; a null assignment is stored as given.
        /// </summary>
        private string _ConduitSize = string.Empty;

        public string ConduitSize
        {
            get { return _ConduitSize; }
            set
            {
                // String inequality here is ordinal, so a change of case alone, such as "abc" to
                // "ABC", counts as a change.
                if (value != _ConduitSize)
                {
                    _ConduitSize = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Slot n holds the nth configured data parameter; for example, the third configured
        /// parameter lands in ConduitParam03.
        /// </summary>
        private string _ConduitParam01 = string.Empty;

        public string ConduitParam01
        {
            get { return _ConduitParam01; }
            set
            {
                if (value != _ConduitParam01)
                {
                    _ConduitParam01 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam02 = string.Empty;

        public string ConduitParam02
        {
            get { return _ConduitParam02; }
            set
            {
                if (value != _ConduitParam02)
                {
                    _ConduitParam02 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam03 = string.Empty;

        public string ConduitParam03
        {
            get { return _ConduitParam03; }
            set
            {
                if (value != _ConduitParam03)
                {
                    _ConduitParam03 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam04 = string.Empty;

        public string ConduitParam04
        {
            get { return _ConduitParam04; }
            set
            {
                if (value != _ConduitParam04)
                {
                    _ConduitParam04 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam05 = string.Empty;

        public string ConduitParam05
        {
            get { return _ConduitParam05; }
            set
            {
                if (value != _ConduitParam05)
                {
                    _ConduitParam05 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam06 = string.Empty;

        public string ConduitParam06
        {
            get { return _ConduitParam06; }
            set
            {
                if (value != _ConduitParam06)
                {
                    _ConduitParam06 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam07 = string.Empty;

        public string ConduitParam07
        {
            get { return _ConduitParam07; }
            set
            {
                if (value != _ConduitParam07)
                {
                    _ConduitParam07 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam08 = string.Empty;

        public string ConduitParam08
        {
            get { return _ConduitParam08; }
            set
            {
                if (value != _ConduitParam08)
                {
                    _ConduitParam08 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string _ConduitParam09 = string.Empty;

        public string ConduitParam09
        {
            get { return _ConduitParam09; }
            set
            {
                if (value != _ConduitParam09)
                {
                    _ConduitParam09 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Last of the ten slots; the row has no place for an eleventh parameter value.
        /// </summary>
        private string _ConduitParam10 = string.Empty;

        public string ConduitParam10
        {
            get { return _ConduitParam10; }
            set
            {
                if (value != _ConduitParam10)
                {
                    _ConduitParam10 = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// RunLength is text, not a number, so ordering by this property compares characters and
        /// puts "10" before "9".
        /// </summary>
        private string _RunLength = string.Empty;

        public string RunLength
        {
            get { return _RunLength; }
            set
            {
                if (value != _RunLength)
                {
                    _RunLength = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Angle and BendCount are ints, so a caller holding a double value has to convert it
        /// before assigning it.
        /// </summary>
        private int _Angle;

        public int Angle
        {
            get { return _Angle; }
            set
            {
                if (value != _Angle)
                {
                    _Angle = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// BendCount starts at 0, so a row for a run with no bends needs no assignment.
        /// </summary>
        private int _BendCount;

        public int BendCount
        {
            get { return _BendCount; }
            set
            {
                if (value != _BendCount)
                {
                    _BendCount = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
