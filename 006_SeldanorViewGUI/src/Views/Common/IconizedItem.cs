namespace Seldanor.View.GUI.Views.Common
{
    /// <summary>
    /// An entry of a drop-down list: a text between two icons. The icons are image paths relative
    /// to the view ("../../resources/x.png"); an empty path shows no icon.
    /// </summary>
    public class IconizedItem
    {
        public IconizedItem(string leftIcon, string text, string rightIcon, object tag = null)
        {
            LeftIcon = leftIcon;
            Text = text;
            RightIcon = rightIcon;
            Tag = tag;
        }

        public string LeftIcon { get; }

        public string Text { get; }

        public string RightIcon { get; }

        /// <summary>
        /// Free for the owner, e.g. to mark command entries.
        /// </summary>
        public object Tag { get; }

        /// <summary>
        /// Highlights the icon when the mouse is over the entry.
        /// </summary>
        public bool IconHoverEffect { get; set; }
    }
}
