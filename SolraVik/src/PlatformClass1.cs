/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace SolraVik
{

    public class PlatformClass1
    {

        public PlatformClass1() { }

    }


}
