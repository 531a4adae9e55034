using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("A2DLabeler.Tests")]
