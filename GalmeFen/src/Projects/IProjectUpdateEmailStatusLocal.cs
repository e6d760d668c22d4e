/*
 * Contract for turning email sending on or off for a project.
 */
namespace GalmeFen.Projects
{
    public interface IProjectUpdateEmailStatusLocal
    {
        void SetSendEmails(string projectUserToken, bool sendEmails);
        Task SetSendEmailsAsync(string projectUserToken, bool sendEmails);
    }
}
