/*
 * Declares an empty public class whose constructor does nothing.
 */
namespace GalroRel;

public class PlatformClass1
{
    public PlatformClass1()
    {
        
    }
}
