/*
 * Settable record describing a listed file: id, name, extension, type, description, and transfer
 * and insertion dates, each with a UTC-named counterpart.
 */
using System;

namespace Zaldaro.BasicServicesModel
{
    public class ZaldaroFileInfo
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string Extension { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public DateTime TransferDate { get; set; }
        public DateTime InsertionDate { get; set; }
        public DateTime UTCTransferDate { get; set; }
        public DateTime UTCInsertionDate { get; set; }
    }
}
