using System.Windows;

// Default styles of the custom controls (ToggleSwitch) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
