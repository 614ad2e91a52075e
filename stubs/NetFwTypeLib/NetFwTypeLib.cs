// Stand-in for the Windows Firewall COM type library (NetFwTypeLib): only the interfaces and
// members FlexInfoTool calls. The firewall objects themselves come from the HNetCfg.* ProgIDs,
// which exist only on Windows; elsewhere Type.GetTypeFromProgID returns null and the caller
// treats the firewall as not installed. The interfaces are declared as the type library's dual
// COM interfaces (its IIDs, its member order up to the last member called), so the casts work
// against the real objects on Windows.
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace NetFwTypeLib
{
    [ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
    }

    [ComImport, Guid("644EFD52-CCF9-486C-97A2-39F352570B30"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwAuthorizedApplications : IEnumerable
    {
        int Count { get; }
        void Add(INetFwAuthorizedApplication app);
        void Remove(string imageFileName);
        INetFwAuthorizedApplication Item(string imageFileName);
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwProfile
    {
        int Type { get; }
        bool FirewallEnabled { get; set; }
        bool ExceptionsNotAllowed { get; set; }
        bool NotificationsDisabled { get; set; }
        bool UnicastResponsesToMulticastBroadcastDisabled { get; set; }
        object RemoteAdminSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
        object IcmpSettings { [return: MarshalAs(UnmanagedType.Interface)] get; }
        object GloballyOpenPorts { [return: MarshalAs(UnmanagedType.Interface)] get; }
        object Services { [return: MarshalAs(UnmanagedType.Interface)] get; }
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRule
    {
        string Name { get; set; }
    }

    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRules : IEnumerable
    {
        int Count { get; }
        void Add(INetFwRule rule);
        void Remove(string name);
        INetFwRule Item(string name);
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    // The profile-type parameter is the type library's NET_FW_PROFILE_TYPE2 (a bit mask).
    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        bool get_FirewallEnabled(int profileType);
        void set_FirewallEnabled(int profileType, bool enabled);
        object get_ExcludedInterfaces(int profileType);
        void set_ExcludedInterfaces(int profileType, object interfaces);
        bool get_BlockAllInboundTraffic(int profileType);
        void set_BlockAllInboundTraffic(int profileType, bool block);
        bool get_NotificationsDisabled(int profileType);
        void set_NotificationsDisabled(int profileType, bool disabled);
        bool get_UnicastResponsesToMulticastBroadcastDisabled(int profileType);
        void set_UnicastResponsesToMulticastBroadcastDisabled(int profileType, bool disabled);
        INetFwRules Rules { get; }
    }
}
