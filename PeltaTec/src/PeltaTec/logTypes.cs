/*
 * Enumerates four record kinds: pump, date, cycles and error.
 */
using Logger = ElbeVik.ILogger;

namespace PeltaTec
{
	public enum logTypes
	{
		pump_record,
		date_record,
		cycles_record,
		error_record
	}
}
