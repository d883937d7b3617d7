using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: ComVisible(false)]
[assembly: Guid("06eb9bbd-fe42-4382-8f94-91b6688587b2")]
[assembly: InternalsVisibleTo("PasSpectrometerLibrary.Tests")]
