/*
 * Captures a snapshot of one project's transfer progress: identifying strings, the transfer type
 * and amount, two levels of progress and a critical-error flag. The constructor takes flat stage
 * values and groups them into two SyncDetails. MainProgress covers the overall stages and
 * TaskProgress covers the current sub-stage.
 */
using GalmeFen.Helper;

namespace GalmeFen.Models;
public class TransferStatusModel
{
    public class SyncDetails
    {
        public int MaxValue { get; private set; }
        public int CurrentValue { get; private set; }
        public string Description { get; private set; }

        public SyncDetails(int maxValue, int currentValue, string description)
        {
            MaxValue = maxValue;
            CurrentValue = currentValue;
            Description = description;
        }
        /// <summary>
        /// This is a copy constructor. The members are two ints and a string, which cannot change,
        /// so the copy is independent of its source.
        /// </summary>
        public SyncDetails(SyncDetails srcData)
        {
            MaxValue = srcData.MaxValue;
            CurrentValue = srcData.CurrentValue;
            Description = srcData.Description;
        }
    }

    public string ProjectUserToken { get; private set; }
    public string ProjectName { get; private set; }
    public TransferTypes SyncType { get; private set; }
    public long TransferAmount { get; private set; }
    public SyncDetails MainProgress { get; private set; }
    public SyncDetails TaskProgress { get; private set; }
    public bool IsCriticalError { get; private set; }

    public TransferStatusModel
    (
        string projectUserToken,
        string projectName,
        TransferTypes syncType,
        long transferAmount,
        int stageMax,
        int currentStage,
        string description,
        int subStageMax,
        int subStageCurrent,
        string subStageDescription,
        bool isCriticalError
    )
    {
        ProjectUserToken = projectUserToken;
        ProjectName = projectName;
        SyncType = syncType;
        TransferAmount = transferAmount;
        // For example, stageMax 5 and currentStage 2 give MainProgress 2 of 5; the values are
        // stored without any range check.
        MainProgress = new SyncDetails(stageMax, currentStage, description);
        TaskProgress = new SyncDetails(subStageMax, subStageCurrent, subStageDescription);
        IsCriticalError = isCriticalError;
    }
}
