// Stand-in for the paid Syncfusion WPF controls: maps the XAML namespace
// http://schemas.syncfusion.com/wpf to the stand-in's CLR namespaces that the project's XAML uses.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Syncfusion")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Diagram")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
