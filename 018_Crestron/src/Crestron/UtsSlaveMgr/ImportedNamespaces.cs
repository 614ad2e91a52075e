// Namespaces that files of this program import without using anything from them.
namespace Crestron.CrestronIO { }
namespace Crestron.Net.Utils.Win32.Structures { }
namespace EISC { }
namespace JabraSDK { }
