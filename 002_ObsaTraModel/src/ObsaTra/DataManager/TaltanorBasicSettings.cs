/*
 * Holds fixed limits for the configuration: counts, text lengths and key values. The constructor
 * sets every value once and the setters are private, so the values cannot change after
 * construction. PriceGroupCount is a compile-time constant that is not part of the constructor.
 */
using ObsaTra.Model;

namespace ObsaTra.DataManager
{
    public class TaltanorBasicSettings
    {

        public int StartKeySequnce { get; private set; }

        public int MaxModuleCount { get; private set; }

        public int MaxDspTxtLength { get; private set; }

        public int MaxDspTxtLengthShort { get; private set; }

        public int MaxDescriptionTxtLength { get; private set; }

        public int MaxPinCodeLength { get; private set; }

        public int MaxDescriptionTxtLengthShort { get; private set; }

        public int MaxFollowLoansCount { get; private set; }

        public int MaxKeyValue { get; private set; }

        public int MaxSpecialKeysOnDisplay { get; private set; }

        public int MaxCanFailureInputTxtLength { get; private set; }
        
        public int MaxCanTempSensorTxtLength { get; private set; }

        public int MaxTapPoolCount { get; private set; }

        //PriceGroup
        public const int PriceGroupCount = 4;

        /// <summary>
        /// Assigns every limit listed above; a property left out here would keep the default value
        /// 0.
        /// </summary>
        public TaltanorBasicSettings()
        {
            StartKeySequnce = 32;
            // ModuleImportCtl uses this value as the upper bound of valid module numbers, which
            // run from 1 to 32.
            MaxModuleCount = 32;
            MaxDspTxtLength = 18;
            MaxDspTxtLengthShort = 12;
            MaxDescriptionTxtLength = 25;
            MaxDescriptionTxtLengthShort = 20;
            MaxPinCodeLength = 22;
            MaxTapPoolCount = 48;
            MaxFollowLoansCount = 8;
            MaxKeyValue = 10000;
            MaxSpecialKeysOnDisplay = 100;
            MaxCanFailureInputTxtLength = 19;
            MaxCanTempSensorTxtLength = 13;

        }

    }
}
