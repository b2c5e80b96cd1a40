/*
 * Checks a rescue PIN against a value computed from the module id, a multiplier chosen by the
 * interconnection mode, and the current local month, day and hour. The expected PIN therefore
 * depends on the hour in which the check runs. The computed number is squared, and its digits are
 * trimmed to a six-character string for an exact comparison.
 */
using ExcelDataReader;
using System;
using System.Globalization;

namespace ObsaTra.Model.Tools
{
    public class RescuePin
    {
        private const int RESCUE_PIN_COUNT = 6;
        public bool IsRescuePin(string pinToVerify, int moduleId, InterconnectionSettings.Mode interconnectionMode)
	    {
		    int key = 0; ulong result = 0; 
		    // Only the three defined modes are accepted; any other value throws an
		    // ArgumentException.
		    switch (interconnectionMode)
		    {
		    case InterconnectionSettings.Mode.ModeMaster:
			    key = 15;
			    break;
		    case InterconnectionSettings.Mode.ModeSlave:
			    key = 17;
			    break;
		    case InterconnectionSettings.Mode.ModeAlone:
			    key = 13;
			    break;
		    default:
			    throw new ArgumentException("Ungültiger Interconnection-Modus", "interconnectionMode");
		    }
		    DateTime today = DateTime.Now;
		    int month = today.Month;
		    int day = today.Day;
		    int hour = today.Hour;
		    result = (ulong)(moduleId * key * (day * key) * (month * key) * (hour + key));
		    result *= result;
            string resultStr = result.ToString(System.Globalization.CultureInfo.InvariantCulture);
		    // Drops the last digit and then keeps the last six. For example, 815730721 becomes
		    // 81573072 and then 573072; a result shorter than six digits is padded with leading
		    // zeros instead.
		    resultStr = resultStr.Remove(resultStr.Length - 1, 1); //remove the last digit
		    if (resultStr.Length < RESCUE_PIN_COUNT)
		    {
			    resultStr = resultStr.PadLeft(RESCUE_PIN_COUNT, '0'); //fill the pin with leading zeros if it's not long enough (RESCUE_PIN_COUNT digits)
		    }
		    else
		    {
			    resultStr = resultStr.Substring(resultStr.Length - RESCUE_PIN_COUNT);
		    }
		    // resultStr is always six characters here, so the input has to be exactly six digits,
		    // leading zeros included.
		    return (resultStr == pinToVerify);
	    }
    }
}
