/*
 * Records that a patch has been applied by writing its version number and version token into the
 * zp_Settings table under the setting names VNO and VTOKEN. Both updates are built as
 * parameterised requests and passed to the data accessor together in one call. Database errors are
 * rethrown, and a completed call always returns true.
 */
using LorraLix.DataAccess;
using SolraVik.Models;


namespace SolraVik.Updater.Process
{

    internal interface IPatchFinaliser
    {
        Task<bool> FinaliseAsync(PatchDetails patchDetails);

    }

    internal class PatchFinaliser : IPatchFinaliser
    {
        private readonly IDataAccessor _dataAccessor;


        public PatchFinaliser(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }


        public async Task<bool> FinaliseAsync(PatchDetails patchDetails)
        {
            try
            {
                var _sqlList = new List<DataRequest>();

                // Both requests use this one statement and differ only in their $name and $value
                // parameters. If a setting row does not exist, nothing is changed, because UPDATE
                // never inserts rows.
                string _updateSetting = @"
                    UPDATE
                        zp_Settings
                    SET
                        SettingValue = $value
                    WHERE
                        SettingName = $name
                    ;";

                // patch version number
                var _parametersVersionNumber = new List<DataParameter>(2)
                {
                    new DataParameter(){Key = "$name" ,Value = "VNO"},
                    new DataParameter(){Key = "$value" ,Value = patchDetails.VersionNumber}
                };
                // The version number request is queued before the token request.
                _sqlList.Add(new DataRequest(_updateSetting, _parametersVersionNumber, null));

                // patch version token
                var _parametersVersionToken = new List<DataParameter>(2)
                {
                    new DataParameter(){Key = "$name" ,Value = "VTOKEN"},
                    new DataParameter(){Key = "$value" ,Value = patchDetails.VersionToken}
                };
                _sqlList.Add(new DataRequest(_updateSetting, _parametersVersionToken, null));



                await _dataAccessor.ExecuteAsync(_sqlList, "");
            }
            catch
            {
                throw;
            }

            return true;
        }

    }

}
