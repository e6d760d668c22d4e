/*
 * Asks the remote web service to unlink a project and reports whether the service answered OK.
 * Remove and RemoveAsync send an UnlinkProject request carrying the version token, the device
 * token and the project token. They then pass the raw reply string to ProcessProjectRemoveData,
 * which reads its first cell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace GalmeFen.Projects;

using LorraLix.DataProcessing;
using LorraLix.ExternalAccess;
using LorraLix.Models;


internal class ProjectRemoveExternal : IProjectRemoveExternal
{
    private readonly IExternalAccessor externalAccessor;
    private readonly IStringToDataSet stringToDataSet;

    public ProjectRemoveExternal(
        IExternalAccessor _externalAccessor,
        IStringToDataSet _stringToDataSet
    ) {
        this.externalAccessor = _externalAccessor;
        this.stringToDataSet = _stringToDataSet;
    }


    public bool Remove(
        string projectUserToken,
        Settings settings
    ) {
        try {
            // The device token is sent under the key deviceID, and the project token is sent as
            // given, without uppercasing.
            var parameters = new Dictionary<string, string> {
                { "versionToken", settings.VersionToken },
                { "deviceID", settings.DeviceToken },
                { "projectUserToken", projectUserToken },
            };


            string externalData = this.externalAccessor.MakeRequest(
                "UnlinkProject",
                parameters,
                settings.WebserviceConnection
            );

            return this.ProcessProjectRemoveData(
                externalData
            );

        } catch {
            throw;
        }
    }


    public async Task<bool> RemoveAsync(
        string projectUserToken,
        Settings settings
    ) {
        try {
            var parameters = new Dictionary<string, string> {
                { "versionToken", settings.VersionToken },
                { "deviceID", settings.DeviceToken },
                { "projectUserToken", projectUserToken },
            };

            string externalData = await this.externalAccessor.MakeRequestAsync(
                "UnlinkProject",
                parameters,
                settings.WebserviceConnection
            );

            return this.ProcessProjectRemoveData(
                externalData
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Converts the reply to a DataSet before checking it. An empty reply, a DataSet with no
    /// tables, or an empty first table gives false. Otherwise the first cell is uppercased and
    /// compared, so "ok" or "Ok" gives true while "OKAY" or an empty cell gives false.
    /// </summary>
    private bool ProcessProjectRemoveData(
        string externalData
    ) {
        try {
            DataSet dataSet = this.stringToDataSet.Convert(
                externalData
            );

            if(
                string.IsNullOrEmpty(externalData) ||
                dataSet.Tables.Count == 0 ||
                dataSet.Tables[0].Rows.Count == 0
            ) {
                return false;
            }

            return dataSet.Tables[0].Rows[0][0].ToString()?.ToUpper() == "OK";

        } catch {
            throw;
        }
    }
}
