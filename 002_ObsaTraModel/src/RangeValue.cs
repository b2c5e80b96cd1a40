/*
 * Describes named numeric bounds with a description and a unit text in Me, and checks integer
 * values against them. Range holds inclusive int bounds plus AllowedExceptions, values that pass
 * even though they fall outside. DoubleRange holds double bounds without such exceptions.
 * RangeValue pairs an int with a Range and, when the value is out of bounds and neither the
 * default nor an allowed exception, produces a message from the RangeShouldBetween template.
 * Range.ValidateRange looks up a named Range through SysParams and runs that check.
 */
using System;
using System.Collections.Generic;

namespace ObsaTra.Model
{
    /// <summary>
    /// Carries an int range, a double range, or both; either one may be null, which is the default
    /// for both constructor arguments.
    /// </summary>
    public class RangeWrapper
    {
        public Range IntRange { get; set; }
        public DoubleRange DoubleRange { get; set; }

        public RangeWrapper(Range intRange = null, DoubleRange doubleRange = null)
        {
            IntRange = intRange;
            DoubleRange = doubleRange;
        }
    }
    public class Range
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Me { get; set; }

        /// <summary>
        /// Values accepted even when they fall outside Min..Max. For example, with Min 1, Max 10
        /// and exception 0, the value 0 passes and 11 fails.
        /// </summary>
        public List<int> AllowedExceptions { get; set; } = new List<int>();

        public Range(int min, int max)
        {
            Min = min;
            Max = max;
            Name = "";
            Description = "";
            Me = "";
        }
        public Range(int min, int max,string name, string description)
        {
            Min = min;
            Max = max;
            Name = name;
            Description = description;
            Me = "";
        }
        public Range(int min, int max, string name, string description, string me)
        {
            Min = min;
            Max = max;
            Name = name;
            Description = description;
            Me = me;
        }

        public override string ToString()
        {
            return $"Min: {Min}, Max: {Max}";
        }

        /// <summary>
        /// Bounds are inclusive, so Min and Max themselves are in range. Unlike
        /// RangeValue.Validate, no default value is exempted here.
        /// </summary>
        internal bool NotInRange(int value)
        {
            return ((value < this.Min) || (value > this.Max)) && !AllowedExceptions.Contains(value);
        }

        /// <summary>
        /// The two-argument RangeValue constructor sets the default to Min, which lies inside the
        /// range anyway, so the result matches NotInRange. Any message found is added to the
        /// container.
        /// </summary>
        public static void ValidateRange(TaltanorMessageContainer taltanorMessageContainer, string rangeName, int rangeValue)
        {
            var range = SysParams.GetRange<Range>(rangeName);
            var validRange = new RangeValue(range, rangeValue);
            validRange.Validate(taltanorMessageContainer);

        }
    }
    public class DoubleRange
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Me { get; set; }

        /// <summary>
        /// Unlike the matching Range constructor, this one leaves Me at null instead of "".
        /// </summary>
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
            Name = "";
            Description = "";
        }

        public DoubleRange(double min, double max, string name, string description, string me)
        {
            Min = min;
            Max = max;
            Name = name;
            Description = description;
            Me = me;
        }

        public override string ToString()
        {
            return $"Min: {Min}, Max: {Max}";
        }

        internal bool NotInRange(double value)
        {
            return ((value < this.Min) || (value > this.Max));
        }
    }

    /// <summary>
    /// Min and Max write through to the shared Range object, so setting them changes the bounds for
    /// every holder of that Range.
    /// </summary>
    public class RangeValue
    {
        public Range Range { get; }

        public int Value { get; set; }
        public int Min { get => Range.Min; set => Range.Min = value; }
        public int Max { get => Range.Max; set => Range.Max = value; }
        public string Name { get => Range.Name; }
        public string Description { get => Range.Description; }
        /// <summary>
        /// A value exempt from the bounds check. For example, with range 5..10 and DefaultValue 0,
        /// Value 0 yields no message while Value 3 does.
        /// </summary>
        public int DefaultValue { get; set; } //  we allow a defaulted value, equal to min 

        public RangeValue(Range range)
        {
            Range = range;
            Value = range.Min;
            DefaultValue = range.Min;
        }
        public RangeValue(Range range, int value)
        {
            Range = range;
            Value = value;
            DefaultValue = range.Min;
        }
        /// <summary>
        /// Only this constructor lets the default differ from Min, including values outside the
        /// range.
        /// </summary>
        public RangeValue(Range range, int value, int defaultValue)
        {
            Range = range;
            Value = value;
            DefaultValue = defaultValue;

        }
        public void Validate(TaltanorMessageContainer taltanorMessageContainer, MessageType messageType = MessageType.ERROR)
        {
           var taltanorMessage= Validate(messageType);
            if(taltanorMessage!=null)
            {
                taltanorMessageContainer.Add(taltanorMessage);
            }
        }
        /// <summary>
        /// Returns null when the value passes. Otherwise it returns a message whose text fills the
        /// template by string Replace: {0} with Description, {1} with Min and {2} with Max. For
        /// example, Description "Speed" with range 1..10 replaces those markers with "Speed", "1"
        /// and "10".
        /// </summary>
        public TaltanorMessage Validate(MessageType messageType = MessageType.ERROR)
        {
            if ((Value < Min || Value > Max) && !((Value == DefaultValue)||(Range.AllowedExceptions.Contains(Value))))
            {
                return new TaltanorMessage(messageType, Name, Ausgabetexte.RangeShouldBetween.Replace("{0}", Description).Replace("{1}", Min.ToString()).Replace("{2}", Max.ToString()), Name);
            }
            return null;
        }
        /// <summary>
        /// Applies the same check as the overload above, but puts the given name into {0} instead
        /// of Description and adds the message to the container directly.
        /// </summary>
        public void Validate(TaltanorMessageContainer taltanorMessageContainer, string name, MessageType messageType = MessageType.ERROR)
        {
            if ((Value < Min || Value > Max) && !((Value == DefaultValue) || (Range.AllowedExceptions.Contains(Value))))
            {
                taltanorMessageContainer.Add(messageType, Ausgabetexte.RangeShouldBetween.Replace("{0}", name).Replace("{1}", Min.ToString()).Replace("{2}", Max.ToString()));
            }
        }

        /// <summary>
        /// For example, Min 1, Max 10 and unit "mm" give "(1 - 10) mm". The overload below uses
        /// Range.Me as the unit.
        /// </summary>
        internal string GetNumericRangeText(string UnitOfMeasure)
        {
            return "(" + Range.Min.ToString() + " - " + Range.Max.ToString() + ") " + UnitOfMeasure;
        }
        internal string GetNumericRangeText()
        {
            return "(" + Range.Min.ToString() + " - " + Range.Max.ToString() + ") " + Range.Me;
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }

        /// <summary>
        /// Passes the current Value to ToIntOrDefault as its default and stores the result. Neither
        /// SetValue overload checks the bounds; that is left to Validate.
        /// </summary>
        internal int SetValue(string text)
        {
            Value = Util.ToIntOrDefault(text, Value);
            return Value;
        }
        internal int SetValue(int intValue)
        {
            Value = intValue;
            return Value;
        }
    }
}
