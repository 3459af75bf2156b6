// Lets the tests reach the program's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Programs.Tests")]
