using System.Windows;
using System.Windows.Controls;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    ///     class used to create the custom expander in XAML
    ///     (when we don't need to specify: Stye = "{StaticResource CustomExpanderStyle}")
    /// </summary>
    public class CustomExpander : Expander
    {
        /// <summary>
        ///     Constructor of class.
        /// </summary>
        public CustomExpander()
        {
            // FindResource throws if "CustomExpanderStyle" cannot be found, so that style must be
            // reachable from this element or the application resources when the constructor runs.
            Style = (Style) FindResource("CustomExpanderStyle");
        }
    }
}
