// Stand-in for the Windows Firewall COM type library (NetFwTypeLib): only the interfaces and
// members FlexInfoTool calls. The firewall objects themselves come from the HNetCfg.* ProgIDs,
// which exist only on Windows; elsewhere Type.GetTypeFromProgID returns null and the caller
// treats the firewall as not installed.
using System.Collections;

namespace NetFwTypeLib
{
    public interface INetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
    }

    public interface INetFwAuthorizedApplications : IEnumerable
    {
        void Add(INetFwAuthorizedApplication app);
        void Remove(string imageFileName);
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
        bool ExceptionsNotAllowed { get; set; }
        INetFwAuthorizedApplications AuthorizedApplications { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwRule
    {
        string Name { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
