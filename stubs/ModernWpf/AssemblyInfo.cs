// Stand-in for ModernWpfUI (the package is not served here): maps its namespaces to the XAML namespace the client uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls")]
[assembly: XmlnsDefinition("http://schemas.modernwpf.com/2019", "ModernWpf.Controls.Primitives")]
[assembly: XmlnsPrefix("http://schemas.modernwpf.com/2019", "ui")]
