using System.Reflection;
using Zaldaro.BasicServices.BinaryProtocol.Messages;

namespace Zaldaro.SurveyServices.BinaryProtocol
{
    /// <summary>
    /// Used to load the Zaldaro.SurveyServices.BinaryProtocol assembly, which will add the Zaldaro Survey Services Messages into the Message Factory
    /// </summary>
    public static class Initializer
    {
        /// <summary>
        /// Call before any survey message is decoded; until then the shared factory cannot build
        /// these types. GetExecutingAssembly means this assembly, whichever one calls in.
        /// </summary>
        public static void Initialize()
        {
            ZaldaroMessageObjectFactory.AddTypesFrom(Assembly.GetExecutingAssembly());
        }
    }
}
