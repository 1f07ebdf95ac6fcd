using System;
using System.Globalization;
using DriveWorksEZ.Base;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A drive parameter of a block, with the value the project gives it and the limits the parameter engine knows.
    /// </summary>
    public class RegularParameter : Parameter, IParameter
    {
        private int _CurrentValue;
        private ValueDisplayType _ValueDisplayType;
        private bool _IsInputValid = true;

        public RegularParameter()
        {
        }

        /// <summary>
        /// The named parameter with its register, limits and current value from the parameter engine.
        /// </summary>
        public RegularParameter(string name)
        {
            Name = name;
            var info = ModelEngines.ParameterEngine?.GetParameterInfo(name);
            if (info != null)
            {
                CopyFrom(info);
            }
        }

        public int RegisterNumber { get; set; }

        public int CurrentValue
        {
            get { return _CurrentValue; }
            set
            {
                if (SetProperty(ref _CurrentValue, value))
                {
                    FirePropertyChanged(nameof(Value));
                }
            }
        }

        public int DefaultValue { get; set; }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public ValueDisplayType ValueDisplayType
        {
            get { return _ValueDisplayType; }
            set
            {
                if (SetProperty(ref _ValueDisplayType, value))
                {
                    FirePropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// The value as the user reads and types it: hexadecimal for hexadecimal parameters, else decimal.
        /// Text that is no number marks the input invalid and is refused.
        /// </summary>
        public string Value
        {
            get
            {
                return ValueDisplayType == ValueDisplayType.Hexadecimal
                    ? CurrentValue.ToString("X", CultureInfo.InvariantCulture)
                    : CurrentValue.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                var style = ValueDisplayType == ValueDisplayType.Hexadecimal ? NumberStyles.HexNumber : NumberStyles.Integer;
                IsInputValid = int.TryParse(value?.Trim(), style, CultureInfo.InvariantCulture, out int parsed);
                if (!IsInputValid)
                {
                    throw new FormatException(string.Format("'{0}' is not a value of parameter {1}.", value, Name));
                }
                CurrentValue = parsed;
            }
        }

        /// <summary>
        /// False while the text last typed for the value was no number.
        /// </summary>
        public bool IsInputValid
        {
            get { return _IsInputValid; }
            set { SetProperty(ref _IsInputValid, value); }
        }

        /// <summary>
        /// A hidden parameter is set by the block to HiddenSetValue and not shown.
        /// </summary>
        public bool IsHidden { get; set; }

        public int HiddenSetValue { get; set; }

        /// <summary>
        /// True when bit parameters of the block are held in this parameter.
        /// </summary>
        public bool HasBitParameters { get; set; }

        /// <summary>
        /// True for the select parameter of an analog output, which the block's "send to" choice sets.
        /// </summary>
        public bool IsAnalogOutputParameter { get; set; }

        public string DetailedDescription { get; set; }

        ushort IParameter.HiddenSetValue => (ushort)HiddenSetValue;

        /// <summary>
        /// A parameter made from the parameter engine's info.
        /// </summary>
        public static RegularParameter Convert(ParameterInfo info)
        {
            var parameter = new RegularParameter { Name = info.Name };
            parameter.CopyFrom(info);
            return parameter;
        }

        /// <summary>
        /// True when the current value lies within the parameter's limits.
        /// </summary>
        public bool IsValid()
        {
            return CurrentValue >= MinValue && CurrentValue <= MaxValue;
        }

        private void CopyFrom(ParameterInfo info)
        {
            RegisterNumber = info.RegisterNumber;
            DefaultValue = info.DefaultValue;
            MinValue = info.MinValue;
            MaxValue = info.MaxValue;
            ValueDisplayType = info.ValueDisplayType;
            CurrentValue = info.CurrentValue;
        }
    }
}
