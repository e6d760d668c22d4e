/*
 * Holds one snapshot of server-side progress: the overall status, a stage description, a stage
 * value and its maximum, and a server error message. The setters are private, so the values are
 * fixed once built, and code outside the assembly can only create one by copying another.
 */
namespace ZenvoLix.Transfer.Shared {
    public class ServerStatusData {
        public string OverallStatus {get; private set;}
        public string StageDescription {get; private set;}
        public int StageValue {get; private set;}
        public int StageMaxValue {get; private set;}
        public string ServerErrorMessage {get; private set;}

        internal ServerStatusData(string overallStatus,
                                  string stageDescription,
                                  int stageValue,
                                  int stageMaxValue,
                                  string serverErrorMessage) {
            OverallStatus = overallStatus;
            StageDescription = stageDescription;
            StageValue = stageValue;
            StageMaxValue = stageMaxValue;
            ServerErrorMessage = serverErrorMessage;

        }

        /// <summary>
        /// The copy refers to the same immutable strings as the source. A null srcData throws
        /// NullReferenceException on the first property read.
        /// </summary>
        public ServerStatusData(ServerStatusData srcData) {
            OverallStatus = srcData.OverallStatus;
            StageDescription = srcData.StageDescription;
            StageValue = srcData.StageValue;
            StageMaxValue = srcData.StageMaxValue;
            ServerErrorMessage = srcData.ServerErrorMessage;
        }
    }
}
