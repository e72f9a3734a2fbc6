// Stand-in for the paid Syncfusion WPF controls: maps the XAML namespace
// http://schemas.syncfusion.com/wpf to the stand-in's CLR namespaces.
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Syncfusion")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Diagram")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Diagram.Layout")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Diagram.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.ScrollAxis")]
[assembly: XmlnsPrefix("http://schemas.syncfusion.com/wpf", "syncfusion")]
