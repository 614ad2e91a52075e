// The message namespaces that GetMessage and HydrogenConnectionStatus import; their types live in
// Crestron.CynolorMessage.
namespace Crestron.Net.Messages
{
}

namespace Crestron.Net.Messages.Direct
{
}
