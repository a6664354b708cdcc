// Stand-in for WPF's PresentationCore, which Mono does not have. It holds only the type of
// SymbolService's cache so that Mono can load the class; it renders nothing, and
// ToBitmapSource still needs the real WPF. It is copied beside KzdLib.dll only where the tests
// and the example run; the library itself compiles against the real reference assemblies.
namespace System.Windows.Media.Imaging
{
    public class BitmapSource
    {
    }
}
