using System.Runtime.CompilerServices;
using Zaldaro.BasicServices.Proxy.Socket;

namespace ZaldaroBackend.Tests
{
    static class Protocol
    {
        /// <summary>
        /// Registers the basic and survey messages once per process, as the proxy's static constructors do
        /// (the factory throws on a second registration).
        /// </summary>
        public static void EnsureInitialized()
        {
            // RunClassConstructor runs each static constructor at most once per process, so
            // calling this from every test registers nothing twice.
            RuntimeHelpers.RunClassConstructor(typeof(ZaldaroSocketServiceProxy).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(SurveySocketServiceProxy).TypeHandle);
        }
    }
}
