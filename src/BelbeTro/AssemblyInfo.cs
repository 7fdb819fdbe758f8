using System.Runtime.CompilerServices;

// The tests reach the game's internal classes (most classes here have no access modifier).
[assembly: InternalsVisibleTo("BelbeTro.Tests")]
