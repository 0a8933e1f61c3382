using System.Reflection;

using Zaldaro.BasicServices.BinaryProtocol.Messages;


namespace Zaldaro.BasicServices.BinaryProtocol
{
    public static class Initializer
    {
        /// <summary>
        /// This method initialize the ZaldaroMessageObjectFactory with the message types of this assembly.
        /// </summary>
        public static void Initialize()
        {
            // GetExecutingAssembly returns this protocol assembly, not the caller's, whichever
            // assembly calls Initialize.
            ZaldaroMessageObjectFactory.AddTypesFrom(System.Reflection.Assembly.GetExecutingAssembly());
        }

    }
}
