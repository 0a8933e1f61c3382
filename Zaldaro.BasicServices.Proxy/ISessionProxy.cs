using System;using System.Collections.Generic;using System.Linq;using System.Text;using Zaldaro.BasicServicesModel;
namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Facilita a comunicação da sessão do usuário ao Zaldaro.
    /// </summary>
    public interface ISessionProxy
    {
        /// <summary>
        /// Este evento dispara sempre que ocorrer um evento de sessão.
        /// Utilize a variavél Notification para identificar o tipo do evento.
        /// Tipos de eventos possíveis:
        ///
        /// UserStatusNotification
        /// O status de sessão de um usuário modificado.
        /// </summary>
        event SessionNotificationDelegate OnSessionNotification;

        /// <summary>
        /// Este método autentica a sessão no Zaldaro.
        /// 
        /// Caso a sessão seja autênticada com sucesso a execução seguirá normalmente,
        /// caso contrário uma FaultException será lançada.
        /// </summary>
        /// <param name="Username">Login do usuário.</param>
        /// <param name="Password">Senha do usuário.</param>
        /// <param name="RequestedServiceType">Tipo de serviço do Zaldaro. Verifique a definição dos tipos na descrição de cada
        /// um dos tipos.</param>
        /// <param name="DisconnectExistingSession">
        /// Caso a sessão do usuário já esteja online e este campo esteja setado com true,
        /// uma nova conexão será criada e a sessão antiga posteriormente será fechada.
        /// </param>
        /// <returns>Informações detalhadas do usuário.</returns>
        LoginInfo PerformLogin(string Username, string Password, ServiceType RequestedServiceType, bool DisconnectExistingSession);

        /// <summary>
        /// Este método desconecta dos serviços do Zaldaro.
        /// </summary>
        /// <param name="SessionID">Identificador da sessão.</param>
        void PerformLogout(ulong SessionID);

        /// <summary>
        /// Envia uma chamada a cada 30seg para manter a sessão online.
        /// </summary>
        /// <param name="SessionID">Sessão do usuário.</param>
        void SendSessionHeartbeat(ulong SessionID);

        /// <summary>
        /// Este método retorna as informações detalhadas dos usuários online no mesmo domínio.
        /// </summary>
        /// <param name="SessionID">Sessão do usuário.</param>
        UserInfo[] GetUsersInfo(ulong SessionID);

        /// <summary>
        /// Este método retorna os dados da empresa que está sendo utilizada no momento, como os parametros de conexão, dados referente a empresa em que o cliente está utilizando.
        /// </summary>
        /// <param name="SessionID">Sessão do usuário</param>
        CompanyInfo GetCompanyInformation(ulong SessionID);

        /// <summary>
        /// Este método retorna os dados da empresa que está sendo utilizada no momento, como os parametros de conexão, dados referente a empresa em que o cliente está utilizando.
        /// </summary>
        /// <param name="SessionID">Sessão do usuário</param>
        CompanyInfoEx GetCompanyInformationEx(ulong SessionID);

        /// <summary>
        /// Este método retorna informações referentes ao armazenamento descrevendo o espaço total alocado para o cliente e o total já usado do mesmo
        /// </summary>
        /// <param name="SessionID">Sessão do cliente</param>
        void GetStorageInformation(ulong SessionID, out ulong TotalQuota, out ulong UsedQuota);

        /// <summary>
        /// Este método retorna informações referentes os modulos disponiveis para a empresa em que ele esta utilizando.
        /// </summary>
        /// <param name="SessionID">Sessão do cliente</param>
        /// <param name="ip">IP Do cliente</param>
        SDKMode GetSDKMode(UInt64 SessionID, String ip);
    }
}
