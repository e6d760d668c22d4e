namespace ZenvoLix.Project.Interfaces
{
    /// <summary>
    /// Gives a project identity plus a way to stop that project.
    /// </summary>
    public interface IProjectRemove
    {
        string ProjectID { get; }

        /// <summary>
        /// Kill the project
        /// </summary>
        void ForceStop();
    }
}
