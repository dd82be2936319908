/*
 * A header that shows a title and an arrow image; a left-button release on the arrow switches
 * between collapse and expand states. Each switch rotates the arrow, changes its tooltip and calls
 * the Resize callback with Down when expanding and Up when collapsing. The current state is not
 * stored separately; it is read from which of the two stored transforms is on the arrow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.Views.Common
{
    /// <summary>
    /// Interaction logic for ResizableHeader.xaml
    /// </summary>
    public partial class ResizableHeader
    {
        #region Delegates

        /// <summary>
        /// When this is null, clicks only flip the arrow and its tooltip.
        /// </summary>
        public Action<DirectionEnum> Resize;

        #endregion

        #region Enumerations

        public enum DirectionEnum
        {
            Up,
            Down
        }

        #endregion

        #region Fields

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof (string), typeof (ResizableHeader),
                                        new PropertyMetadata(null, TitleChangedCallBack));

        /// <summary>
        /// Two fixed instances let the current state be identified by comparing them with the
        /// arrow's RenderTransform.
        /// </summary>
        private readonly RotateTransform transformCollapse;
        private readonly RotateTransform transformExpand;

        #endregion

        public string Title
        {
            get { return (string) GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ResizableHeader()
        {
            InitializeComponent();

            transformExpand = new RotateTransform(0);
            transformCollapse = new RotateTransform(180);

            // A centred origin makes the 180-degree rotation flip the arrow in place.
            arrowImage.RenderTransformOrigin = new Point(0.5, 0.5);
            // The control starts in the collapse state, so the first click expands it and sends
            // Down.
            arrowImage.RenderTransform = transformCollapse;
            arrowImage.ToolTip = Strings.ResizeableHeader_PanelCollapse_Tip;
        }

        private void ImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The arrow's transform is always one of the two stored instances, so this picks the
            // branch by which one is attached.
            if (Equals(arrowImage.RenderTransform, transformCollapse))
            {
                arrowImage.RenderTransform = transformExpand;
                arrowImage.ToolTip = Strings.ResizeableHeader_PanelExpand_Tip;
                if (Resize != null)
                    Resize(DirectionEnum.Down);
            }
            else
            {
                arrowImage.RenderTransform = transformCollapse;
                arrowImage.ToolTip = Strings.ResizeableHeader_PanelCollapse_Tip;
                if (Resize != null)
                    Resize(DirectionEnum.Up);
            }
        }

        private static void TitleChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            var sender = property as ResizableHeader;
            if (sender != null)
                sender.title.Text = args.NewValue != null ? args.NewValue.ToString() : string.Empty;
        }
    }
}
