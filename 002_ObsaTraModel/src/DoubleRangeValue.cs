using Newtonsoft.Json;

namespace ObsaTra.Model
{
    public class DoubleRangeValue
    {
        public DoubleRange Range { get; }
        public double Value { get; set; }
        /// <summary>
        /// Writes through to Range, so every DoubleRangeValue that holds the same DoubleRange
        /// object sees the new bound.
        /// </summary>
        public double Min { get { return Range.Min; } set { Range.Min = value; } }
        public double Max { get { return Range.Max; } set { Range.Max = value; } }
        public string Name { get { return Range.Name; } }
        public string Description { get { return Range.Description; } }
        public double DefaultValue { get; set; }

        public DoubleRangeValue(DoubleRange range)
        {
            Range = range;
            // Value and DefaultValue both start at the lower bound, so a new instance is in range.
            Value = range.Min;
            DefaultValue = range.Min;
        }

        public DoubleRangeValue(DoubleRange range, double value)
        {
            Range = range;
            this.Value = value;
            DefaultValue = range.Min;
        }

        public DoubleRangeValue(DoubleRange range, double value, double defaultValue)
        {
            Range = range;
            this.Value = value;
            DefaultValue = defaultValue;
        }

        public void Validate(TaltanorMessageContainer taltanorMessageContainer, MessageType messageType = MessageType.ERROR)
        {
            TaltanorMessage taltanorMessage = Validate(messageType);
            if (taltanorMessage != null)
            {
                taltanorMessageContainer.Add(taltanorMessage);
            }
        }

        public TaltanorMessage Validate(MessageType messageType = MessageType.ERROR)
        {
            // Both bounds are inclusive: with Min 0 and Max 10, a Value of 10 passes and 10.5
            // fails. A failing Value of -1 with a DefaultValue of -1 produces no message.
            if (Value < Min || Value > Max)
            {
                if (Value != DefaultValue)
                {
                    // The template gets Description for {0} and the bounds for {1} and {2}; Name
                    // is passed both as the message's name and as its last argument.
                    return new TaltanorMessage(messageType, Name, Ausgabetexte.RangeShouldBetween.Replace("{0}", Description).Replace("{1}", Min.ToString()).Replace("{2}", Max.ToString()), Name);
                }
            }
            return null;

        }
        /// <summary>
        /// Same check, but the caller's name fills {0}, and the message goes straight into the
        /// container without a field name.
        /// </summary>
        public void Validate(TaltanorMessageContainer taltanorMessageContainer, string name, MessageType messageType = MessageType.ERROR)
        {
            if (Value < Min || Value > Max)
            {
                if (Value != DefaultValue)
                {
                    taltanorMessageContainer.Add(messageType, Ausgabetexte.RangeShouldBetween.Replace("{0}", name).Replace("{1}", Min.ToString()).Replace("{2}", Max.ToString()));
                }
            }
        }

        internal string GetNumericRangeText(string unitOfMeasure)
        {
            return "(" + Range.Min.ToString() + " - " + Range.Max.ToString() + ") " + unitOfMeasure;
        }
        internal string GetNumericRangeText()
        {
            // Uses the range's own unit Range.Me instead of a passed one, giving for example "(0 -
            // 10) " followed by that unit.
            return "(" + Range.Min.ToString() + " - " + Range.Max.ToString() + ") " + Range.Me;
        }
        public override string ToString()
        {
            return Value.ToString();
        }

        internal double SetValue(string text)
        {
            Value = Util.ToDoubleOrDefault(text, Value);
            return Value;
        }
        internal double SetValue(double doubleValue)
        {
            Value = doubleValue;
            return Value;
        }
    }
}
