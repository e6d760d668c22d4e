/*
 * Outcome of an update run, returned by the update processor.
 */
namespace SolraVik.Models
{
    
    public enum UpdateResult
    {
        Success,
        Fail,
        OldVersion
    }

}
