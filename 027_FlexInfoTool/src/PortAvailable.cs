// GlobalVars imports this namespace; nothing from it is used yet.
namespace MiveLor.Helpers.PortAvailable
{
}

// UploaderSettings imports this namespace; nothing from it is used yet.
namespace FlexInfoTool.Helpers
{
}
