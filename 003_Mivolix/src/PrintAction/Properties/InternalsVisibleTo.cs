using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DocumentCapture.Tests")]
