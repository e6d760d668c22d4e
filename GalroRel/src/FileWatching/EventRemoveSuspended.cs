/*
 * Removes, in place, every pending event raised inside the project's watcher suspension window,
 * which is read from zp_Projects. Both bounds fall back to a sentinel value that means "not set".
 * With no start, nothing is removed. With a start but no end, every event at or after the start is
 * removed. With both, events between them are removed, and both ends count as inside.
 */
using System.Data;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    internal class EventRemoveSuspended : IEventRemoveSuspended
    {
        private readonly IDataAccessor _dataAccessor;

        public EventRemoveSuspended(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public void RemoveItems(ProjectData projectData, List<WatcherEvent> events)
        {
            try
            {
                // get watcher suspended times
                string sql = """
                    SELECT
                        SuspendWatcherStart,
                        SuspendWatcherEnd
                    FROM
                        zp_Projects
                    WHERE
                        ProjectID = $projectID
                    ;
                """;
                List<DataParameter> parameters = new()
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID}
                };
                // Exactly one row is required. Zero rows or several rows leave both bounds at the
                // sentinel, so no events are removed.
                DataSet ds = _dataAccessor.Retrieve(new DataRequest(sql, parameters), "");
                DateTime suspendStart;
                DateTime suspendEnd; 
                if (ds is not null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
                {
                    // A database null turns into an empty string here. That fails TryParse and
                    // falls back to the sentinel, the same as an unparsable value. Parsing uses
                    // the current culture.
                    string? dStart = ds.Tables[0].Rows[0]["SuspendWatcherStart"].ToString();
                    // Only year, month and day are checked later, so any stored value on the
                    // sentinel's calendar day counts as unset, whatever its time of day.
                    if (dStart is null) suspendStart = new DateTime(1900, 1, 1);
                    else if (!DateTime.TryParse(dStart, out suspendStart)) suspendStart = new DateTime(1900, 1, 1);

                    string? dEnd = ds.Tables[0].Rows[0]["SuspendWatcherEnd"].ToString();
                    if (dEnd is null) suspendEnd = new DateTime(1900, 1, 1);
                    else if (!DateTime.TryParse(dEnd, out suspendEnd)) suspendEnd = new DateTime(1900, 1, 1); 
                }
                else
                {
                    suspendStart = new DateTime(1900, 1, 1);
                    suspendEnd  = new DateTime(1900, 1, 1);
                }

                // suspended times - allow between dates
                if (suspendStart.Year != 1900 || suspendStart.Month != 1 || suspendStart.Day != 1)
                {
                    // Allow from suspend-from date forever
                    if(suspendEnd.Year == 1900 && suspendEnd.Month == 1 && suspendEnd.Day == 1)
                    {
                        // The comparison uses raw ticks, so DateTimeKind is ignored, and an event
                        // raised exactly at the start tick is removed.
                        events.RemoveAll(thisEvent => thisEvent.DateRaised.Ticks >= suspendStart.Ticks);
                    }
                    // Allow from suspend-from to suspend-to date only
                    else
                    {
                        // Both bounds are inclusive. An end earlier than the start matches no
                        // event, so nothing is removed.
                        events.RemoveAll(thisEvent => thisEvent.DateRaised.Ticks >= suspendStart.Ticks &&
                            thisEvent.DateRaised.Ticks <= suspendEnd.Ticks);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
