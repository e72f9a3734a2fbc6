using System.ComponentModel;

namespace Calrerel.MepSystems.FeederSchedule
{
    /// <summary>
    /// Ties one feeder-schedule field (MappingProperty, shown as MappingLabel) to a worksheet column
    /// (Target) and to the model parameter that holds the value (ParameterName).
    /// </summary>
    public class Mapping : INotifyPropertyChanged
    {
        private ColumnHeader _Target;
        private string _ParameterName;
        private bool _SetParameterValue;

        public Mapping()
        {
            MappingLabel = string.Empty;
            MappingProperty = string.Empty;
            _ParameterName = string.Empty;
        }

        public Mapping(string mappingLabel, string mappingProperty) : this()
        {
            MappingLabel = mappingLabel;
            MappingProperty = mappingProperty;
        }

        /// <summary>
        /// Display label of the field, e.g. "Run ID".
        /// </summary>
        public string MappingLabel { get; set; }

        /// <summary>
        /// Key of the field, the WorksheetMap property it fills, e.g. "RunIDColumn".
        /// </summary>
        public string MappingProperty { get; set; }

        /// <summary>
        /// The worksheet column the field is read from and written to; null when not mapped.
        /// Change is reported only when the column really changes.
        /// </summary>
        public ColumnHeader Target
        {
            get { return _Target; }
            set
            {
                if (!ReferenceEquals(_Target, value))
                {
                    _Target = value;
                    NotifyPropertyChanged(nameof(Target));
                    NotifyPropertyChanged(nameof(HasTarget));
                }
            }
        }

        /// <summary>
        /// True when the field is mapped to a real worksheet column (not the empty "not mapped"
        /// header).
        /// </summary>
        public bool HasTarget => Target != null && Target.ColumnIndex >= 0;

        /// <summary>
        /// Name of the model parameter that holds the field's value.
        /// </summary>
        public string ParameterName
        {
            get { return _ParameterName; }
            set
            {
                if (_ParameterName != value)
                {
                    _ParameterName = value;
                    NotifyPropertyChanged(nameof(ParameterName));
                    NotifyPropertyChanged(nameof(IsValid));
                }
            }
        }

        /// <summary>
        /// When true, the spreadsheet value is written into the model parameter.
        /// </summary>
        public bool SetParameterValue
        {
            get { return _SetParameterValue; }
            set
            {
                if (_SetParameterValue != value)
                {
                    _SetParameterValue = value;
                    NotifyPropertyChanged(nameof(SetParameterValue));
                    NotifyPropertyChanged(nameof(IsValid));
                }
            }
        }

        /// <summary>
        /// A mapping that writes into a parameter must name that parameter.
        /// </summary>
        public bool IsValid => !SetParameterValue || !string.IsNullOrEmpty(ParameterName);

        public Mapping Clone()
        {
            return new Mapping(MappingLabel, MappingProperty)
            {
                _Target = _Target,
                _ParameterName = _ParameterName,
                _SetParameterValue = _SetParameterValue
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
