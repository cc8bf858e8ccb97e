/*
 * Defines an empty EngineGlobals class with a single no-argument constructor.
 */
namespace EvmeRo
{
    public class EngineGlobals
    {
        public EngineGlobals()
        {
        }
    }
}
