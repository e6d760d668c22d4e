/*
 * Turns a project's send-emails setting on or off by updating its zp_Projects row, matched on the
 * upper-cased project user token. The sync and async methods build the same one-statement request
 * list and pass it to the data accessor, and neither returns a result.
 */
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    internal class ProjectUpdateEmailStatusLocal : IProjectUpdateEmailStatusLocal
    {
        IDataAccessor _dataAccessor;

        public ProjectUpdateEmailStatusLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public void SetSendEmails(string projectUserToken, bool sendEmails)
        {
            try
            {
                // No row count is checked, so a token that matches no project passes without any
                // sign.
                _dataAccessor.Execute(GetUserEmailUpdate(projectUserToken, sendEmails));
            }
            catch
            {
                throw;
            }
        }

        public async Task SetSendEmailsAsync(string projectUserToken, bool sendEmails)
        {
            try
            {
                await _dataAccessor.ExecuteAsync(GetUserEmailUpdate(projectUserToken, sendEmails));
            }
            catch
            {
                throw;
            }
        }

        private List<DataRequest> GetUserEmailUpdate(string projectUserToken, bool sendEmails)
        {
            try
            {
                var sql = @"
                    UPDATE
                        zp_Projects
                    SET
                        SendEmails = $sendEmails
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

                List<DataParameter> parameters =
                [
                    new DataParameter
                    {
                        // The flag is stored as the text "1" or "0". ProjectRetrieveLocal reads
                        // SendEmails back as true only for "1".
                        Key = "$sendEmails",
                        Value = sendEmails ? "1" : "0"
                    },
                    new DataParameter
                    {
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToString().ToUpper()
                    }
                ];

                return [new(sql, parameters)];
            }
            catch
            {
                throw;
            }
        }
    }
}
