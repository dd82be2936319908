/*
 * Builds and sizes one tile of a measurement grid. The tile is a WPF Grid whose right column holds
 * a button covered by a panel showing the value's digits and unit. Only when the value carries an
 * error key, its left column holds a second button covered by a panel with an info icon, the error
 * key and the error text. The constructor and the MeasurementValue setter both rebuild every child
 * through SetupMeasurementItem, reusing the two info icons made once in the constructor. Maximize
 * and Equalize switch a flag that widens the error column and triples the effective scale, and
 * every font, margin and icon size is recomputed from that scale. Clicks on either button surface
 * as OnClicked with the tile as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Binding = System.Windows.Data.Binding;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using TextBlock = System.Windows.Controls.TextBlock;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    /// <summary>
    /// The tile places itself in its parent grid through the Row, Col and ColumnSpan attached
    /// values it sets on itself.
    /// </summary>
    internal class GridViewItem : Grid, IDisposable
    {
        /// <summary>
        /// Base sizes in device-independent units, multiplied by the effective BaseScale: at a
        /// factor of 1 the digits are 48 and the units 20, and maximized at the same factor they
        /// are 144 and 60.
        /// </summary>
        private const float digitTextFontSize = 48.0f;
        private const float unitsTextFontSize = 20.0f;
        private const float unitsTextLeftMargin = 5.0f;
        /// <summary>
        /// Pushes the smaller units text downward by BaseScale times 17.75, so at an effective
        /// scale of 2 the top margin is 35.5.
        /// </summary>
        private const float unitsTextTopMargin = 18.0f - 0.25f;

        /// <summary>
        /// Loaded by CreateInformationIcon for both info icons.
        /// </summary>
        private const string infoIconPath = "../../resources/ico_info.png";

        /// <summary>
        /// Error controls are built only when ExistsError is true at a rebuild, so after a rebuild
        /// without an error they are null or still hold the previous build's instances.
        /// </summary>
        private Button errorButton;
        private StackPanel errorPanel;
        private Grid errorPanelHeader;
        private Image errorPanelInfoIcon;
        private TextBlock errorPanelHeaderText;
        private TextBlock errorPanelDetailText;

        /// <summary>
        /// Infos controls are recreated on every rebuild, except the icon, which
        /// SetupInformationIcons creates once and which is moved into each new panel.
        /// </summary>
        private Button infosButton;
        private Grid infosPanel;
        private Image infosPanelInfoIcon;
        private TextBlock infosPanelDigitText;
        private TextBlock infosPanelUnitsText;

        /// <summary>
        /// Survives rebuilds, because SetupMeasurementItem reapplies it through UpdateViewingState.
        /// </summary>
        private bool maximized = false;
        /// <summary>
        /// Unscaled factor as last stored; sizing code reads the BaseScale getter, not this field.
        /// </summary>
        private float baseScale;

        private Domain.Session.MeasurementValue measurementValue;

        public event EventHandler OnClicked;

        public int Row { get; private set; }
        public int Col { get; private set; }
        public int ColumnSpan { get; private set; }

        /// <summary>
        /// Follows the current MeasurementValue, so it changes when a new value is assigned.
        /// </summary>
        public string Key => MeasurementValue.Key;

        public float BaseScale
        {
            // Effective scale is triple the stored factor while maximized, e.g. 0.5 becomes 1.5,
            // giving 72-unit digits.
            private get => maximized ? (baseScale * 3.0f) : (baseScale);
            set
            {
                // Negative and unchanged values are ignored, so setting the same factor does not
                // rescale; a first assignment of 0 after construction is also skipped because the
                // field starts at 0.
                if (value < 0.0f || value.Equals(baseScale)) return;

                baseScale = value;
                OnScaleFactorChanged();
            }
        }

        public Domain.Session.MeasurementValue MeasurementValue
        {
            get => measurementValue;
            set
            {
                // Null is ignored and leaves the tile as it is; any other value, even an equal
                // one, triggers a full rebuild at the stored factor.
                if (value == null) return;

                measurementValue = value;
                SetupMeasurementItem(baseScale);
            }
        }

        /// <summary> create a new measurement item for grid view </summary>
        /// <param name="mValue"> measurement value </param>
        /// <param name="atGridRow"> target row index </param>
        /// <param name="atGridCol"> target column index </param>
        /// <param name="atColSpan"> columns to span over </param>
        /// <param name="scale"> measurement item scale according to grid view dimensions </param>
        public GridViewItem(Domain.Session.MeasurementValue mValue, int atGridRow, int atGridCol, int atColSpan, float scale)
        {
            // Only non-negative grid coordinates are enforced; the column span is taken as given.
            if (mValue == null) throw new ArgumentNullException(nameof(mValue));
            if (atGridRow < 0 || atGridCol < 0) throw new ArgumentException("Negative grid coordinates.");

            measurementValue = mValue;
            Row = atGridRow;
            Col = atGridCol;
            ColumnSpan = atColSpan;

            // The icons must exist before the rebuild, because SetupInfosPanel inserts the infos
            // icon into the new panel.
            SetupInformationIcons();
            SetupMeasurementItem(scale);
        }

        /// <summary> setup measurement item with a size scale </summary>
        /// <param name="scale"> scale </param>
        private void SetupMeasurementItem(float scale)
        {
            // Building precedes insertion because InsertItemComponents only adds the fields that
            // SetupItemComponents has just filled.
            SetupItemComponents();
            InsertItemComponents();

            // When the factor is unchanged, as on every MeasurementValue assignment, this does
            // nothing, so the new text blocks get their sizes only from the Maximize or Equalize
            // call below.
            BaseScale = scale;
            UpdateViewingState(); // keep maximized flag
        }

        /// <summary> setup information icons </summary>
        private void SetupInformationIcons()
        {
            // A 12-unit margin on both sides separates the icon from the digits, which share
            // column 0 of the infos panel.
            Thickness infosPanelInfoIconMargin = new Thickness(12.0, 0.0, 12.0, 0.0);
            infosPanelInfoIcon = CreateInformationIcon(infosPanelInfoIconMargin);

            // Placed in the auto-width first column of the error header, 5 units left of the
            // header text.
            Thickness errorPanelInfoIconMargin = new Thickness(0.0, 0.0, 5.0, 0.0);
            errorPanelInfoIcon = CreateInformationIcon(errorPanelInfoIconMargin);
            errorPanelInfoIcon.SetValue(Grid.RowProperty, 0);
            errorPanelInfoIcon.SetValue(Grid.ColumnProperty, 0);
        }

        /// <summary>
        /// Icons take no hit tests so clicks reach the button beneath; the 14 to 54 limits clamp
        /// what ScaleIcon sets, e.g. an infos icon at effective scale 3 asks for 60 and is drawn at
        /// 54.
        /// </summary>
        private static Image CreateInformationIcon(Thickness margin) =>
        new Image()
        {
            IsHitTestVisible = false,
            Source = new BitmapImage(new Uri(infoIconPath, UriKind.Relative)),
            Margin = margin,
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 14,
            MinHeight = 14,
            MaxHeight = 54,
            MaxWidth = 54
        };

        /// <summary> setup components </summary>
        private void SetupItemComponents()
        {
            // Empties the old panels first: in WPF an element can have only one parent, so adding
            // the shared icons to new panels while old ones still hold them would throw.
            Clear();

            SetupItemGrid();
            infosButton = CreateButton(row: 0, col: 1);
            SetInfosButtonToolTip();

            SetupInfosPanel();

            // Without an error key, no error button or panel is made, and column 0 keeps zero
            // width.
            if (ExistsError() == false) return;
            errorButton = CreateButton(row: 0, col: 0);
            SetupErrorPanel();
        }

        /// <summary> clear measurement item </summary>
        public void Clear()
        {
            ClearItemsPanels();
            ClearItemGrid();
        }

        private void ClearItemsPanels()
        {
            // Null-conditional because no panels exist before the first build, and error panels
            // are never built for error-free values.
            errorPanelHeader?.Children.Clear();
            errorPanel?.Children.Clear();
            infosPanel?.Children.Clear();
        }

        private void ClearItemGrid()
        {
            // Clearing the definitions lets SetupItemGrid add exactly two columns again; Maximize
            // and Equalize index columns 0 and 1 and need both present.
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            Children.Clear();
        }

        /// <summary> setup grid </summary>
        private void SetupItemGrid()
        {
            // A single star row fills the tile; column 0 starts at zero star width, hiding the
            // error side until ShowErrorPanel widens it.
            RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1.0d, GridUnitType.Star)
            });

            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(0.0d, GridUnitType.Star)
            });

            ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1.0d, GridUnitType.Star)
            });

            // These attached values position the tile itself within its parent grid.
            SetValue(Grid.RowProperty, Row);
            SetValue(Grid.ColumnProperty, Col);
            SetValue(Grid.ColumnSpanProperty, ColumnSpan);
        }

        private void SetupInfosPanel()
        {
            infosPanelDigitText = CreateDigitTextBlock(MeasurementValue);
            infosPanelUnitsText = CreateUnitsTextBlock(MeasurementValue);

            // UpdateInfosPanelInformationIcon adds to infosPanel, so the panel must be assigned
            // before that call.
            infosPanel = CreateInfosPanelGrid(HorizontalAlignment.Stretch);
            UpdateInfosPanelInformationIcon();
            infosPanel.Children.Add(infosPanelDigitText);
            infosPanel.Children.Add(infosPanelUnitsText);
        }

        private static Grid CreateInfosPanelGrid(HorizontalAlignment horAlign)
        {
            // Two half-star columns split the panel evenly, so right-aligned digits and
            // left-aligned units meet at its centre.
            var panel = new Grid
            {
                HorizontalAlignment = horAlign,
                VerticalAlignment = VerticalAlignment.Center
            };

            panel.ColumnDefinitions.Add(
            new ColumnDefinition()
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });

            panel.ColumnDefinitions.Add(
            new ColumnDefinition()
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });

            // Row 0, column 1 is the same cell as the infos button; the panel is added after the
            // button and so draws on top of it.
            panel.SetValue(Grid.RowProperty, 0);
            panel.SetValue(Grid.ColumnProperty, 1);

            return panel;
        }

        private static TextBlock CreateDigitTextBlock(Domain.Session.MeasurementValue mValue)
        {
            string digitText;
            // A missing value shows nothing when the measurement is flagged empty and three dashes
            // otherwise; a present value is shown through its own ToString.
            if (mValue.Value.HasValue == false) digitText = mValue.IsEmpty ? string.Empty : "---";
            else digitText = mValue.Value.ToString();

            var digitTextBlock = CreateTextBlock(digitText,
                                   System.Windows.HorizontalAlignment.Right,
                                   false);
            digitTextBlock.SetValue(Grid.ColumnProperty, 0);
            return digitTextBlock;
        }

        private static TextBlock CreateUnitsTextBlock(Domain.Session.MeasurementValue mValue)
        {
            // The unit string is shown exactly as given.
            var unitsText = mValue.Unit;
            var unitsTextBlock = CreateTextBlock(unitsText,
                                   System.Windows.HorizontalAlignment.Left,
                                   false);
            unitsTextBlock.SetValue(Grid.ColumnProperty, 1);
            return unitsTextBlock;
        }

        private void SetupErrorPanel()
        {
            SetupErrorPanelHeader();
            SetupErrorPanelDetailText();

            // A uniform 15-unit margin surrounds the stacked header and detail text;
            // CreateStackPanel puts the panel in column 0.
            var margin = new Thickness(15d);
            errorPanel = CreateStackPanel(Orientation.Vertical, margin);
            errorPanel.Children.Add(errorPanelHeader);
            errorPanel.Children.Add(errorPanelDetailText);
        }

        private void SetupErrorPanelHeader()
        {
            SetupErrorPanelHeaderText();

            // The 5-unit bottom margin separates the header from the detail text.
            var margin = new Thickness(0.0, 0.0, 0.0, 5);
            errorPanelHeader = CreateErrorPanelHeaderGrid(margin);

            errorPanelHeader.Children.Add(errorPanelInfoIcon);
            errorPanelHeader.Children.Add(errorPanelHeaderText);
        }
        private static Grid CreateErrorPanelHeaderGrid(Thickness margin)
        {
            var columnDefinition1 =
            new ColumnDefinition()
            {
                Width = new GridLength(1.0, GridUnitType.Auto) // auto sizing
            };

            var columnDefinition2 =
            new ColumnDefinition()
            {
                Width = new GridLength(1.0, GridUnitType.Star) // fill remaining
            };

            var grid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = margin
            };

            grid.ColumnDefinitions.Add(columnDefinition1);
            grid.ColumnDefinitions.Add(columnDefinition2);

            grid.SetValue(Grid.RowProperty, 0);
            grid.SetValue(Grid.ColumnProperty, 0);

            return grid;
        }

        private void SetupErrorPanelHeaderText()
        {
            const HorizontalAlignment horAlign = HorizontalAlignment.Left;
            const bool enableWrapping = true;

            // Error.Key is both the header text and the flag ExistsError tests, so a tile shows an
            // error header exactly when it has an error panel.
            errorPanelHeaderText = CreateTextBlock(MeasurementValue.Error.Key, horAlign, enableWrapping);
            errorPanelHeaderText.FontWeight = FontWeights.UltraBold;
            errorPanelHeaderText.FontStretch = FontStretches.UltraExpanded;
            errorPanelHeaderText.SetValue(Grid.RowProperty, 0);
            errorPanelHeaderText.SetValue(Grid.ColumnProperty, 1);
        }

        private void SetupErrorPanelDetailText()
        {
            const HorizontalAlignment horAlign = HorizontalAlignment.Left;
            const bool enableWrapping = true;

            // Error.Value becomes the wrapping detail text under the header.
            errorPanelDetailText = CreateTextBlock(MeasurementValue.Error.Value, horAlign, enableWrapping);
            errorPanelDetailText.FontWeight = FontWeights.Normal;
        }

        /// <summary> create a stack panel </summary>
        /// <param name="orientation"> panel orientation </param>
        /// <param name="margin"> panel margin </param>
        /// <returns> panel </returns>
        private static StackPanel CreateStackPanel(Orientation orientation, Thickness margin)
        {
            // Left and centre alignment keep the stack at its natural size instead of stretching
            // it across the column.
            var panel = new StackPanel()
            {
                Orientation = orientation,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = margin
            };

            panel.SetValue(Grid.RowProperty, 0);
            panel.SetValue(Grid.ColumnProperty, 0);
            return panel;
        }

        /// <summary> create a text block </summary>
        /// <param name="text"> text </param>
        /// <param name="horAlign"> horizontal alignment </param>
        /// <param name="wrap"> enable text wrapping </param>
        /// <returns> text block </returns>
        private static TextBlock CreateTextBlock(string text, HorizontalAlignment horAlign, bool wrap) =>
        new TextBlock()
        {
            Foreground = new SolidColorBrush(Color.FromRgb(0, 0, 0)),
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = horAlign,
            IsHitTestVisible = false,
            Text = text,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap
        };

        /// <summary> create a button </summary>
        private Button CreateButton(int row, int col)
        {
            // Both buttons share OnItemClicked, and OnClicked always reports the tile as sender,
            // so telling the buttons apart needs the routed event's source.
            var button = new Button()
            {
                Margin = new Thickness(2d)
            };

            button.Click += OnItemClicked;
            button.SetValue(Grid.RowProperty, row);
            button.SetValue(Grid.ColumnProperty, col);
            // FindResource searches the element tree and application resources and throws if the
            // style key is missing.
            button.Style = (Style)FindResource("dialogButtonStyleSmall");
            // The tag holds the key current at creation; a rebuild gives new buttons the new key.
            button.Tag = MeasurementValue.Key;
            button.IsTabStop = false;

            return button;
        }

        /// <summary> insert measurement item components </summary>
        private void InsertItemComponents()
        {
            // Each panel is added after its button, so the panel draws over the button in the same
            // cell.
            if (ExistsError())
            {
                Children.Add(errorButton);
                Children.Add(errorPanel);
            }

            Children.Add(infosButton);
            Children.Add(infosPanel);
        }

        private void UpdateViewingState()
        {
            // Reapplies the current flag to freshly built controls; both branches end in
            // OnScaleFactorChanged, which sizes the new text.
            if (maximized) Maximize();
            else Equalize();
        }

        /// <summary> maximize display of grid item </summary>
        public void Maximize()
        {
            // The flag is set first because the icon, tooltip and BaseScale getter used next all
            // read it.
            maximized = true;

            ShowError();
            SetInfosButtonToolTip();
            OnScaleFactorChanged();
        }

        private void ShowError()
        {
            // Without an error, maximizing still triples sizes but leaves column 0 at zero width.
            if (ExistsError() == false) return;

            UpdateInfosPanelInformationIcon();
            ShowErrorPanel();
        }

        private void ShowErrorPanel()
        {
            // Star widths split the tile about one third to two thirds, e.g. a width of 100 gives
            // about 33 to the error side and 67 to the values.
            const double errorColumnScale = 0.33;
            const double infosColumnScale = 0.66;

            ColumnDefinitions[0].Width = new GridLength(errorColumnScale, GridUnitType.Star);
            ColumnDefinitions[1].Width = new GridLength(infosColumnScale, GridUnitType.Star);
        }

        /// <summary> equalize display of grid item </summary>
        public void Equalize()
        {
            maximized = false;

            HideError();
            SetInfosButtonToolTip();
            OnScaleFactorChanged();
        }

        private void HideError()
        {
            UpdateInfosPanelInformationIcon();
            HideErrorPanel();
        }

        private void HideErrorPanel()
        {
            // Restores the zero-width error column from SetupItemGrid; it runs even without an
            // error because every build creates both columns.
            ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
            ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
        }

        private void OnScaleFactorChanged()
        {
            ScaleContentViewSizes();
            ScaleInformationIcons();
        }

        private void ScaleContentViewSizes()
        {
            ScaleInfosPanelContent();
            ScaleErrorPanelContent();
        }

        private void ScaleInfosPanelContent()
        {
            // Example: a stored factor of 0.5, not maximized, gives 24-unit digits, 10-unit units
            // and a units margin of 2.5 left and 8.875 top.
            infosPanelDigitText.FontSize = BaseScale * digitTextFontSize;
            infosPanelUnitsText.FontSize = BaseScale * unitsTextFontSize;

            var leftMargin = BaseScale * unitsTextLeftMargin;
            var topMargin = BaseScale * unitsTextTopMargin;
            infosPanelUnitsText.Margin = new Thickness(leftMargin, topMargin, 0.0, 0.0);
        }

        private void ScaleErrorPanelContent()
        {
            // Without an error, the error text blocks may be null or left over from an earlier
            // build, so they are skipped.
            if (ExistsError() == false) return;

            // The header is 7.3 and the detail text 6.2 times the effective scale, e.g. 21.9 and
            // 18.6 at a stored factor of 1 while maximized.
            errorPanelHeaderText.FontSize = BaseScale * 7.3f;
            errorPanelDetailText.FontSize = BaseScale * 6.2f;
        }

        private void ScaleInformationIcons()
        {
            // The infos icon follows the units font size and the error icon follows the detail
            // font size, each then clamped by the icon's 14 to 54 limits.
            ScaleIcon(infosPanelInfoIcon, unitsTextFontSize);
            ScaleIcon(errorPanelInfoIcon, 6.2f);
        }

        private void ScaleIcon(Image icon, float scale)
        {
            // A missing icon or a non-positive base size leaves the icon untouched.
            if (icon == null || scale <= 0) return;

            var newScale = BaseScale * scale;
            icon.Width = newScale;
            icon.Height = newScale;
        }

        private void OnItemClicked(object sender, RoutedEventArgs e)
        {
            // The sender is the tile rather than the button, so handlers can read Key, Row and Col
            // directly.
            OnClicked?.Invoke(this, e);
        }

        private void UpdateInfosPanelInformationIcon()
        {
            // The icon is shared across builds, so it is added only when this panel does not
            // already hold it.
            if (infosPanel.Children.Contains(infosPanelInfoIcon) == false)
                infosPanel.Children.Add(infosPanelInfoIcon);

            infosPanelInfoIcon.Visibility = Visibility.Visible;
            // The icon is visible only while an error exists and the tile is not maximized; Hidden
            // rather than Collapsed keeps its space, so the digits do not shift.
            if (ExistsError() && !maximized) return;

            infosPanelInfoIcon.Visibility = Visibility.Hidden;
        }

        private void SetInfosButtonToolTip()
        {
            // No tooltip is set without an error, and a rebuild starts with a fresh button, so no
            // earlier tooltip carries over.
            if (infosButton == null) return;
            if (ExistsError() == false) return;

            // A maximized tile shows the error panel, so the tooltip is removed; otherwise
            // ErrorText is offered on hover.
            if (maximized) infosButton.ClearValue(ToolTipProperty);
            else
            {
                infosButton.ToolTip = MeasurementValue.ErrorText;
            }
        }

        /// <summary>
        /// A null or empty error key counts as no error, whatever Error.Value holds.
        /// </summary>
        private bool ExistsError() => !string.IsNullOrEmpty(MeasurementValue.Error.Key);

        public void Dispose()
        {
            // Unsubscribing stops the current buttons from calling back into the tile; children
            // and icons stay in place.
            if (infosButton != null)
                infosButton.Click -= OnItemClicked;

            if (errorButton != null)
                errorButton.Click -= OnItemClicked;
        }
    }
}
