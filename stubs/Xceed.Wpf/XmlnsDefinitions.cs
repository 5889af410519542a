// Stand-in for Xceed AvalonDock: maps AvalonDock's XAML namespace onto this stand-in's namespaces, so
// xmlns:xcad="http://schemas.xceed.com/wpf/xaml/avalondock" finds DockingManager and the layout classes.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/avalondock", "xcad")]
