// The test assemblies drive the slaves directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("SlaveParts.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Hydrogen.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("LogitechSync.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("HuddlyPipe.Tests")]
