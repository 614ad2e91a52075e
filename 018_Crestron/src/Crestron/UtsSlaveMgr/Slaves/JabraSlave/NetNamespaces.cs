// Namespaces JabraCamera.cs imports that hold nothing it uses.
namespace Net.Utils { }
namespace Net.Socket { }
