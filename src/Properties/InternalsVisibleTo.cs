using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DentalDB.Tests")]
