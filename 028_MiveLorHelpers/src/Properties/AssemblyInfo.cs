using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("FlexInfoTool.Tests")]
