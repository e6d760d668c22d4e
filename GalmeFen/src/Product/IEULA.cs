/*
 * Contract for recording the user's agreement to the licence, asynchronously.
 */
namespace GalmeFen.Product
{
    public interface IEULA
    {
        Task AgreeAsync();
    }
}
