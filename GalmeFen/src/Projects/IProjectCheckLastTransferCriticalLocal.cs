/*
 * Contract that returns the critical-error details of a project's last transfer from local data.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectCheckLastTransferCriticalLocal
    {
        ProjectCriticalErrorModel LastTransferCriticalData(string projectUserToken);
        Task<ProjectCriticalErrorModel> LastTransferCriticalDataAsync(string projectUserToken);
    }
}
