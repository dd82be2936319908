// Stand-in for WPF's PresentationCore, for test runs under Mono only (Mono has no WPF): the types
// the domain's session and instrument classes name in their members and fields, so those classes
// load. Programs and tests on Windows load the framework's own assembly.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
    }
}
