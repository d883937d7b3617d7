using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PasSpectrometerLibrary.Tests")]
