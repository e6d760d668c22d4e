using System;
using System.Data;
using System.Web;
using LorraLix.DataProcessing;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to convert the server data message into a ServerStatusData object.
    /// </summary>
    class ServerStatusConverter : IServerStatusConverter
    {
        private IStringToDataSet stringToDataSet;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_stringToDataSet">The global IStringToDataSet object.</param>
        public ServerStatusConverter(IStringToDataSet _stringToDataSet)
        {
            stringToDataSet = _stringToDataSet;
        }

        /// <summary>
        /// Convert the string into a ServerStatusData object.
        /// </summary>
        /// <param name="input">The value to convert.</param>
        /// <returns>The ServerStatusData object, null if new information has not yet been processed.</returns>
        public ServerStatusData? Convert(string input)
        {
            // Any parse failure returns null instead of throwing, so callers treat bad input the
            // same as "no new status yet".
            try
            {
                // convert
                DataSet recordset = stringToDataSet.Convert(input);

                // we need values, if none, it means nothing has been updated yet. exit
                if (recordset.Tables.Count == 0 || recordset.Tables[0].Rows.Count == 0)
                {
                    return null;
                }

                // get and parse all values
                string? overallStatus = recordset.Tables[0].Rows[0]["TransferStatus"].ToString();
                if (overallStatus == null)
                {
                    return null;
                }
                string? stageDescription = recordset.Tables[0].Rows[0]["Description"].ToString();
                if (stageDescription == null)
                {
                    return null;
                }
                // A missing or non-numeric Value falls back to 0.
                if (!int.TryParse(recordset.Tables[0].Rows[0]["Value"].ToString(), out int stageValue))
                {
                    stageValue = 0;
                }
                // MaxValue falls back to 1 rather than 0, so a progress ratio Value/MaxValue never
                // divides by zero, e.g. 0/1.
                if (!int.TryParse(recordset.Tables[0].Rows[0]["MaxValue"].ToString(), out int stageMaxValue))
                {
                    stageMaxValue = 1;
                }
                string? serverErrorMessage = recordset.Tables[0].Rows[0]["ServerErrorMessage"].ToString();
                if (serverErrorMessage == null)
                {
                    return null;
                }

                // generate and return a new object
                ServerStatusData serverData = new ServerStatusData(overallStatus, stageDescription, stageValue, stageMaxValue, serverErrorMessage);
                return serverData;
            }
            catch
            {
                // Also covers missing columns, which throw in the DataRow indexer.
                return null;
            }
        }
    }
}
