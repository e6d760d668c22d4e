/*
 * Combines a set of per-project processors into one section handler for the realtime stream. Each
 * project entry starts with a project-user token that must parse as a GUID. After that, every
 * inner processor in turn reads its own part from the same reader, so their enumeration order has
 * to match the order the parts were written. Setup subscribes to every inner processor's event and
 * re-raises it as this processor's event; Dispose removes those subscriptions, so inner events
 * reach outside handlers only between the two calls.
 */
using LorraLix.Logging;

namespace GalroRel.RealtimeSync;

internal class ExternalDataItemProcessor_Projects : IExternalDataItemProcessor
{
    #region Properties
    private readonly IEnumerable<IExternalDataItemProjectProcessor> projectDataProcessors;
    private readonly ILogger logger;

    private readonly object _objectLock;
    #endregion

    #region Constructors
    public ExternalDataItemProcessor_Projects(IEnumerable<IExternalDataItemProjectProcessor> _projectDataProcessors, ILogger _logger)
    {
        this.projectDataProcessors = _projectDataProcessors;
        this.logger = _logger;

        this._objectLock = new object();
    }
    #endregion

    #region IExternalDataItemProcessor properties
    private event EventHandler? RealtimeDataEvent;
    event EventHandler IExternalDataItemProcessor.RealtimeDataEvent
    {
        add
        {
            lock (_objectLock)
            {
                RealtimeDataEvent += value;
            }
        }
        remove
        {
            lock (_objectLock)
            {
                RealtimeDataEvent -= value;
            }
        }
    }
    #endregion

    #region IExternalDataItemProcessor methods
    public void Setup()
    {
        foreach (var processor in projectDataProcessors)
        {
            // Calling Setup twice adds the handler twice, and each inner event is then forwarded
            // twice.
            processor.RealtimeDataEvent += RealtimeDataProcessEvent;
        }
    }
    public void Dispose()
    {
        foreach (var processor in projectDataProcessors)
        {
            processor.RealtimeDataEvent -= RealtimeDataProcessEvent;
        }
    }
    public List<LorraLix.DataAccess.DataRequest> Process(string externalToken, BinaryReader reader)
    {
        try
        {
            List<LorraLix.DataAccess.DataRequest> requests = new List<LorraLix.DataAccess.DataRequest>();

            ushort count = reader.ReadUInt16();
            for (int _index = 0; _index < count; ++_index)
            {
                string projectUserToken = reader.ReadString();
                // A token that is not a GUID aborts the whole batch through the catch below, and
                // the requests already gathered are discarded.
                if (!Guid.TryParse(projectUserToken, out var _)) throw new FormatException("projectUserToken");

                foreach (var projectDataProcessor in projectDataProcessors)
                {
                    var itemRequests = projectDataProcessor.Process(projectUserToken, externalToken, reader);
                    // A null list from an inner processor is treated as a failure rather than as
                    // an empty result.
                    if (itemRequests == null) throw new NullReferenceException("itemRequests");
                    requests.AddRange(itemRequests);
                }
            }

            return requests;
        }
        catch
        {
            try
            {
                this.logger.Log("Error: Realtime data. Unable to process external projects.");
            }
            catch { }

            throw;
        }
    }
    #endregion

    #region Private methods
    private void RealtimeDataProcessEvent(object? sender, EventArgs e)
    {
        // The inner processor is passed on as the sender, not this object.
        RealtimeDataEvent?.Invoke(sender, e);
    }
    #endregion
}
