/*
 * Records agreement to the licence terms by storing the current UTC time in the settings table
 * under the name EULA. An insert and an update go to the data accessor as one batch of two
 * requests. The insert adds the row, and the update rewrites the time on any row already named
 * EULA.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorraLix.DataAccess;

namespace GalmeFen.Product;

internal class EULA : IEULA
{
    #region Constructor

    public EULA(IDataAccessor _dataAccessor)
    {
        dataAccessor = _dataAccessor;
    }

    #endregion

    #region Variables

    private readonly IDataAccessor dataAccessor;

    #endregion

    #region Functions

    public async Task AgreeAsync()
    {
        try
        {
            var requests = new List<DataRequest>();

            var query1 = @"
                    INSERT INTO zp_Settings (SettingName, SettingValue)
                    VALUES
                        (
                            'EULA',
                            $createDate
                        )
                    ;";

            var parameters1 = new List<DataParameter>(1)
            {
                new()
                {
                    // The timestamp uses a fixed year-month-day layout with milliseconds, so
                    // stored values in this layout order correctly as text.
                    Key = "$createDate",
                    Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                }
            };

            requests.Add(new DataRequest(query1, parameters1));

            var query2 = @"
                    UPDATE
                        zp_Settings
                    SET
                        SettingValue = $createDate
                    WHERE
                        SettingName = 'EULA'
                    ;";

            // Reuses the same parameter list, so both statements write exactly the same timestamp.
            requests.Add(new DataRequest(query2, parameters1));

            // The catch below rethrows, so any failure of the batch reaches the caller unchanged.
            await dataAccessor.ExecuteAsync(requests, "");
        }
        catch (Exception)
        {
            throw;
        }
    }

    #endregion
}
