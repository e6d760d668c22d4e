/*
 * Runs project removal in a background loop. Setup starts a background thread that repeatedly
 * fetches the projects marked for removal, passes each one to the remove processor, then pauses
 * before the next pass. Dispose clears the run flag and waits for the thread to end. An error on
 * one project is logged and the loop moves on to the next project; an error while fetching is
 * logged and tried again on the next pass.
 */
using LorraLix.Logging;
using LorraLix.Threading;

namespace GalroRel.RemoveProject;

internal class RemoveProjectManager : IRemoveProjectManager
{
    #region Properties
    private readonly IRemoveProjectRetriever removeProjectRetriever;
    private readonly IRemoveProjectProcessor removeProjectProcessor;
    private readonly IThreadSleeper threadSleeper;
    private readonly ILogger logger;

    private Thread? _removeProjectThread;
    private bool _doProcess;
    /// <summary>
    /// Number of short sleeps between passes. The pause is split so that a stop request is noticed
    /// within one step instead of after the whole pause.
    /// </summary>
    private const int SleepSteps = 100;
    #endregion

    #region constructors
    public RemoveProjectManager(IRemoveProjectRetriever _removeProjectRetriever, IRemoveProjectProcessor _removeProjectProcessor, IThreadSleeper _threadSleeper, ILogger _logger)
    {
        removeProjectRetriever = _removeProjectRetriever;
        removeProjectProcessor = _removeProjectProcessor;
        threadSleeper = _threadSleeper;
        logger = _logger;
        _doProcess = true;
    }
    #endregion

    #region Public methods
    public void Setup()
    {
        _doProcess = true;

        this._removeProjectThread = new Thread(Process);
        // As a background thread, it does not keep the process alive on exit if Dispose is never
        // called.
        this._removeProjectThread.IsBackground = true;
        this._removeProjectThread.Start();
    }
    #endregion

    #region Private methods
    private void Process()
    {
        while (_doProcess)
        {
            try
            {
                List<ProjectRemoveModel> projectsModel = this.removeProjectRetriever.Retrieve();
                foreach (ProjectRemoveModel project in projectsModel)
                {
                    try
                    {
                        this.removeProjectProcessor.RemoveProject(project);
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            this.logger.Log("Error processing remove project data. " + e.Message + "; " + e.StackTrace);
                        }
                        catch { }
                    }
                    // Checked after each project so that a stop ends the pass early; a removal
                    // already in progress finishes first.
                    if (!_doProcess) return;
                }
            }
            catch (Exception e)
            {
                try
                {
                    this.logger.Log("Error processing remove project data. " + e.Message + "; " + e.StackTrace);
                }
                catch { }
            }

            // The pause is 100 calls of Sleep(10), with the flag checked after each call.
            for (int index = 0; index < SleepSteps; ++index)
            {
                this.threadSleeper.Sleep(10);
                if (!_doProcess) break;
            }
        }
    }
    #endregion

    #region IRemoveProjectManager methods
    public void Dispose()
    {
        _doProcess = false;
        // Join blocks until the loop exits, which can take as long as the RemoveProject call in
        // progress.
        if (this._removeProjectThread != null && this._removeProjectThread.IsAlive) this._removeProjectThread.Join();
    }
    #endregion
}
