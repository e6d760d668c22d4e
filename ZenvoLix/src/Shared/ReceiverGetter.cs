using System;
using System.Data;
using System.IO;
using LorraLix.DataAccess;
using ZenvoLix.Transfer.Models;
using System.Collections.Generic;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to manage the project receivers.
    /// </summary>
    class ReceiverGetter : IReceiverGetter
    {
        private IDataAccessor dataAccessor;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_dataAccessor">The global IDataAccessor object.</param>
        public ReceiverGetter(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Obtain the list of users with access to this project and generate a 
        /// string based on it that will be sent to the backend.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public string GetReceivers(TransferDataModel transferData)
        {
            // Returns a Base64 string of a binary list, or an empty string when there are no users
            // or the sync row lacks UpdateAccess.
            try
            {
                // get the users
                string query =
                    """

                    SELECT
                        Email,
                        ShareType
                    FROM
                        zp_Projects_Users
                    WHERE
                        ProjectID = $projectID
                        AND EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ClientToken = $clientToken
                                    AND UpdateAccess = 1
                            )
                    ;
                    """;

                List<DataParameter> parameters =
                [
                    new DataParameter { Key = "$projectID", Value = transferData.ProjectID },
                    new DataParameter { Key = "$clientToken", Value = transferData.ClientToken }
                ];

                DataSet? recordset = dataAccessor.Retrieve(new DataRequest(query, parameters));
                if (recordset == null || recordset.Tables.Count == 0 || recordset.Tables[0].Rows.Count == 0)
                {
                    return "";
                }

                // generate the string
                using (MemoryStream memory = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(memory))
                    {
                        // Layout: a UInt16 row count, then per row a length-prefixed UTF-8 email
                        // and a 4-byte ShareType. Counts above 65535 wrap.
                        writer.Write((UInt16)(recordset.Tables[0].Rows.Count));
                        foreach (DataRow row in recordset.Tables[0].Rows)
                        {
                            writer.Write(row["Email"].ToString() ?? "");
                            // A null or non-numeric ShareType makes int.Parse throw, which
                            // propagates to the caller.
                            writer.Write((int)(int.Parse(row["ShareType"].ToString() ?? "")));
                        }
                    }

                    // ToArray is read after the writer is disposed, which is allowed because
                    // MemoryStream.ToArray works on a closed stream.
                    return Convert.ToBase64String(memory.ToArray());
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
