/*
 * Groups a schedule, an employee and a list of ScheduleSyncItem entries, with no behaviour.
 */
using SCImpExpNET;

internal class ScheduleSync
{
	CSCSchedule schd;
	CSCEmployee emp;
	System.Collections.Generic.List<ScheduleSyncItem> Items;
}
