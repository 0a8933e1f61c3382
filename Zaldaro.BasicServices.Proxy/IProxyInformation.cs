using System;using System.Collections.Generic;using System.Linq;using System.Text;
namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Provê informações relevantes sobre proxys.
    /// </summary>
    public interface IProxyInformation
    {
        /// <summary>
        /// Recupera o tipo do proxy. Ex. SSL, TCP, etc.
        /// </summary>
        string GetProxyType();

        /// <summary>
        /// Recupera o nome do servidor onde o serviço está rodando.
        /// </summary>
        string GetServerName();
    }
}
