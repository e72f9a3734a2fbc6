using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CalrerelElectricalRevit.Tests")]
