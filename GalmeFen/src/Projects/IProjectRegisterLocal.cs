/*
 * Contract for storing a registration result locally and reporting success as a bool.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectRegisterLocal
    {
         bool Register(ProjectCreateModel projectCreateModel);
         Task<bool> RegisterAsync(ProjectCreateModel projectCreateModel);
    }
}
