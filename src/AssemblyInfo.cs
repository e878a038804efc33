using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Server")]
[assembly: InternalsVisibleTo("Game.Tests")]
