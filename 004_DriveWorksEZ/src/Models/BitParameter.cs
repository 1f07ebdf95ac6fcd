using System;
using System.Collections.Generic;
using System.Linq;
using DriveWorksEZ.Base.Data;

namespace DriveWorksEZ.Models
{
    /// <summary>
    /// A setting held in some bits of a base parameter; the user picks one of its selections.
    /// </summary>
    public class BitParameter : Parameter
    {
        /// <summary>
        /// The width of a drive register, which the bit strings span.
        /// </summary>
        private const int RegisterBits = 16;

        private IBitParameterSelection _SelectedValue;

        public BitParameter(BitParameterInfo info)
        {
            Info = info;
            Id = info.Id;
            Name = info.Name;
            BaseParameterName = info.BaseParameterName;
            BitMaskValue = info.BitMask;
            Selections = info.Selections.Select(s => new Selection(s)).ToList<IBitParameterSelection>();
        }

        public int Id { get; }

        /// <summary>
        /// The regular parameter whose bits this parameter sets.
        /// </summary>
        public string BaseParameterName { get; }

        public int BitMaskValue { get; }

        /// <summary>
        /// BitMaskValue as a string of '0' and '1', bit 0 last.
        /// </summary>
        public string BitMask => ToBits(BitMaskValue);

        public IList<IBitParameterSelection> Selections { get; }

        public IBitParameterSelection SelectedValue
        {
            get { return _SelectedValue; }
            set { SetProperty(ref _SelectedValue, value); }
        }

        /// <summary>
        /// The data the parameter was made from.
        /// </summary>
        public BitParameterInfo Info { get; }

        private static string ToBits(int value)
        {
            return Convert.ToString(value, 2).PadLeft(RegisterBits, '0');
        }

        private class Selection : IBitParameterSelection
        {
            public Selection(BitSelectionInfo info)
            {
                Id = info.Id;
                Name = info.Name;
                BitSelectionValue = info.BitSelectionValue;
            }

            public int Id { get; }

            public string Name { get; }

            public int BitSelectionValue { get; }

            public string BitSelectionString => ToBits(BitSelectionValue);
        }
    }
}
