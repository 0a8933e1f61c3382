using System;using System.Collections.Generic;using System.Linq;using System.Text;using Zaldaro.BasicServicesModel;
namespace Zaldaro.BasicServices.Proxy
{
    /// <summary>
    /// Facilita o envio/recebimento de arquivos utilizando o Zaldaro.
    /// </summary>
    public interface IFileTransferProxy
    {
        /// <summary>
        /// Uploads the files.
        /// </summary>
        /// <param name="SessionID">Sessão do Zaldaro.</param>
        /// <param name="Files">Arquivos.</param>
        /// <param name="DestinationInboxes">Caixas dos arquivos.</param>
        void UploadFiles(ulong SessionID, ZaldaroFile[] Files, Inbox[] DestinationInboxes);

        /// <summary>
        /// Lista os arquivos da caixa recebida como parâmetro.
        /// </summary>
        /// <param name="SessionID">Sessão do Zaldaro.</param>
        /// <param name="Inbox">Caixa que se deseja listar os arquivos.</param>
        /// <returns>Arquivos contidos na caixa.</returns>
        ZaldaroFileInfo[] ListFiles(ulong SessionID, Inbox Inbox);

        /// <summary>
        /// Baixa o arquivo identificado pelo FileID.
        /// </summary>
        /// <param name="SessionID">Sessão do Zaldaro.</param>
        /// <param name="FileID">Identificador do arquivo.</param>
        /// <returns>Arquivo baixado.</returns>
        ZaldaroFile DownloadFile(ulong SessionID, ulong FileID);

        /// <summary>
        /// Manda um dump/log via Zaldaro
        /// </summary>
        /// <param name="SessionID">Sessão do Zaldaro.</param>
        /// <param name="file"> Informações para envio </param>
        void UploadTechInfo(UInt64 SessionID, ZaldaroFile file, DumpType dumpType);
    }
}
