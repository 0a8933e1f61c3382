/*
 * Plain company record with settable strings; CompanyInfoEx adds a storage quota.
 */
namespace Zaldaro.BasicServicesModel
{
    public class CompanyInfo
    {
        public string Address { get; set; }
        public string BillingAddress { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string ShippingAddress { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
    }

    public class CompanyInfoEx : CompanyInfo
    {
        /// <summary>
        /// Unsigned 64-bit, with no unit stated by this class.
        /// </summary>
        public ulong StorageTotalQuota { get; set; }
    }
}
