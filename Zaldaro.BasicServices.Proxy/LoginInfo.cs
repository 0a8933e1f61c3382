using System;using System.Collections.Generic;using System.Linq;using System.Text;using Zaldaro.BasicServicesModel;

namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Informações da autenticação do usuário.
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// Identificador da sessão.
        /// </summary>
        public ulong SessionID;

        /// <summary>
        /// Informações detalhadas do usuário.
        /// </summary>
        public UserInfo UserInformation;
    }
}
