// The tests reach LnkFileParser, which is internal (the assembly info is not generated here).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GameLibrary.Tests")]
