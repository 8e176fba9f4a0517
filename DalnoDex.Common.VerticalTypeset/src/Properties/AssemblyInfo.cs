using System.Windows;

// The custom controls' default styles (VerticalGlyph, HorizontalGlyph, the text blocks and TabletBox) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
