using System.Runtime.CompilerServices;

// The language tool starts the game's paths and language list itself (Constants.Paths is internal)
[assembly: InternalsVisibleTo("Superfighters Deluxe Language Tool")]

// The tests (tests/SFD.Tests.csproj) reach the game's internal classes (Constants, ProgramCheck)
[assembly: InternalsVisibleTo("SFD.Tests")]
