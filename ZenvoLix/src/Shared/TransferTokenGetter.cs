/*
 * Looks up the stored TransferToken for a SyncID in zp_Sync_Projects and returns it only if it
 * parses as a Guid. A missing row, an empty result or a non-Guid value each give null, so callers
 * can treat null as meaning there is no usable token.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Shared {
    internal class TransferTokenGetter : ITransferTokenGetter {
        private readonly IDataAccessor dataAccessor;
        public TransferTokenGetter(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Returns the provided sync's transferToken
        /// </summary>
        /// <param name="transferData"></param>
        /// <returns></returns>
        public string? GetTransferToken(TransferDataModel transferData) {
            try {
                // Rows with a NULL token are filtered out in SQL, so any row found here holds some
                // value.
                string commandText = @"
                    SELECT
                        TransferToken
                    FROM
                        zp_Sync_Projects
                    WHERE
                        SyncID = $syncID
                        AND TransferToken IS NOT NULL
                    ;";
                List<DataParameter> parameters = [new () { Key = "$syncID", Value = transferData.SyncID }];
                DataSet? dataSet = dataAccessor.Retrieve(new(commandText, parameters));
                if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0) {
                    return null;
                }

                // Validate that we have a valid transferToken (matches Guid format)
                string? potentialToken = dataSet.Tables[0].Rows[0]["TransferToken"].ToString();
                Guid g;
                // Guid.TryParse accepts several layouts, for example with or without hyphens or
                // braces. The string is returned as stored, not normalised.
                if (!Guid.TryParse(potentialToken, out g)) {
                    return null;
                }

                // Return the value
                return potentialToken;
            } catch {
                throw;
            }
        }
    }
}
