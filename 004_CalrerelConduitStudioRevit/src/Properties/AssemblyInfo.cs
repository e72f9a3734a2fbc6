using System.Runtime.CompilerServices;

// The tests call the add-in's internal classes as the add-in itself does.
[assembly: InternalsVisibleTo("Calrerel.ConduitStudio.Revit.Tests")]
