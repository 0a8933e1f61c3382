/*
 * Small enums with explicit underlying types; CompanyInfoType starts at 1, so its default of 0 has
 * no name.
 */
namespace Zaldaro.BasicServicesModel
{
    public enum ServiceType : byte { eStNone, eStField, eStOffice, eStEnterprise }

    public enum SDKMode : ushort { eSDKModeFull, eSDKModeRelayOnly }

    public enum DumpType : byte { eLogsDump, eMemoryDump }

    public enum CompanyInfoType : byte { CompanyInfo_v1 = 1, CompanyInfo_v2 = 2 }
}
