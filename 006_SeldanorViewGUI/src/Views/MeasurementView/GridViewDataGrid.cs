using Seldanor.View.Domain.Session;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    public sealed class GridViewDataGrid : Grid
    {
        #region Orientation and Sizing Constants

        private enum Orientation
        {
            Landscape,
            Portrait
        }

        private enum Scale
        {
            XxSmall,
            XSmall,
            Small,
            MediumSmall,
            Medium,
            Large
        }

        private const int largeLandscapeDiagonalLimit = 1500;
        private const int mediumLandscapeDiagonalLimit = 1200;
        private const int smallLandscapeDiagonalLimit = 900;
        private const int xsmallLandscapeDiagonalLimit = 750;

        private const int largeLandscapeHeightLimit = 330;
        private const int mediumLandscapeHeightLimit = 230;
        private const int smallLandscapeHeightLimit = 150;
        private const int xsmallLandscapeHeightLimit = 130;

        private const int mediumPortraitWidthLimit = 815;
        private const int smallPortraitWidthLimit = 675;
        private const int xsmallPortraitWidthLimit = 500;

        private const int mediumPortraitHeightLimit = 165;
        private const int smallPortraitHeightLimit = 150;
        private const int xsmallPortraitHeightLimit = 115;

        #endregion Orientation and Sizing Constants

        #region Dependency Properties

        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            "Content", typeof(List<MeasurementValue>), typeof(GridViewDataGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty PanelLayoutProperty = DependencyProperty.Register(
            "PanelLayout", typeof(PanelLayout), typeof(GridViewDataGrid), new PropertyMetadata(null, PanelLayoutChangedCallback));

        #endregion Dependency Properties

        #region Fields

        private bool active;
        private int totalRows;
        private int totalCols;
        private bool maximized;
        private bool layoutChanged;
        private GridViewItem selectedView;
        private Scale currentScale;
        private List<MeasurementValue> currentMeasurementValues;
        private List<MeasurementValue> lastMeasurementValues;
        private List<MeasurementValue> workingMeasurementValues;

        private readonly Dictionary<Scale, float> scaleFactors = new Dictionary<Scale, float>
        {
            { Scale.XxSmall, 0.35f },
            { Scale.XSmall, 0.50f },
            { Scale.Small, 0.75f },
            { Scale.MediumSmall, 1.00f },
            { Scale.Medium, 1.15f },
            { Scale.Large, 1.65f }
        };

        #endregion Fields

        #region Properties
        public bool Active
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
                OnGridViewActivationChanged();
            }
        }

        /// <summary>
        /// List with all Measurement Values being updated by the FieldBus.
        /// </summary>
        public List<MeasurementValue> Content
        {
            get { return (List<MeasurementValue>)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Both this callback and OnMeasurementLayoutChanged fire on a layout change; this one
        /// rebuilds the grid when active and content exists.
        /// </summary>
        private static void PanelLayoutChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridViewDataGrid)d;
            grid.SetWorkingMeasurementValues();
            grid.OnGridViewActivationChanged();
        }

        /// <summary>
        /// A # by # style grid selection of panels that will be shown on
        /// the GridView while in Measurement-view mode.
        /// </summary>
        public PanelLayout PanelLayout
        {
            get { return (PanelLayout)GetValue(PanelLayoutProperty); }
            set { SetValue(PanelLayoutProperty, value); }
        }

        #endregion Properties

        #region Methods

        public GridViewDataGrid()
        {
            AttachChangeListeners();
        }

        /// <summary>
        /// When the binding object is updated, the object
        /// will set off an event with OnMeasurementChanged as a
        /// handler.
        /// </summary>
        private void AttachChangeListeners()
        {
            DependencyPropertyDescriptor dpdContent = DependencyPropertyDescriptor.FromProperty(ContentProperty, typeof(GridViewDataGrid));
            dpdContent.AddValueChanged(this, OnMeasurementContentChanged);

            DependencyPropertyDescriptor dpdPanelLayout = DependencyPropertyDescriptor.FromProperty(PanelLayoutProperty, typeof(GridViewDataGrid));
            dpdPanelLayout.AddValueChanged(this, OnMeasurementLayoutChanged);
        }

        private bool MeasurementParametersChanged()
        {
            if (Content == null) return false;
            // The first content after creation has nothing to compare with, so the grid is always
            // rebuilt once.
            if (lastMeasurementValues == null) return true;
            if (lastMeasurementValues.Count != Content.Count) return true;
            // Only checks that every new key existed before; with equal counts this detects a
            // changed key set, but duplicate keys could mask a change.
            if (!Content.TrueForAll(x => lastMeasurementValues.Any(y => y.Key == x.Key))) return true;
            return false;
        }

        private void OnMeasurementLayoutChanged(object sender, EventArgs e)
        {
            // Set before the rebuild check in SetContentsOnViewItems, which runs on the next
            // content change rather than here.
            layoutChanged = true;
            SetWorkingMeasurementValues();
            if (!Active) return;
            // Only restores a maximized panel here; rebuilding for the new layout happens through
            // PanelLayoutChangedCallback and the next content update.
            Equalize();
        }

        /// <summary>
        /// When the bound title has been updated the
        /// corresponding View will also be updated.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnMeasurementContentChanged(object sender, EventArgs e)
        {
            if (Content != null)
            {
                // Keeps the previous list so MeasurementParametersChanged can compare key sets;
                // both fields then reference the bound lists, not copies.
                lastMeasurementValues = currentMeasurementValues;
                currentMeasurementValues = Content;
                SetWorkingMeasurementValues();
            }
            if(Active) ClearOrUpdateItemViews();
            // Cleared after every content update, so a layout change only forces one full rebuild
            // on the next content update.
            layoutChanged = false;
        }

        private void SetWorkingMeasurementValues()
        {
            if (Content == null) return;

            // Gives the panel layout priority. Shown or notification items follows the panel layout.
            if (PanelLayout == null) return;
            // Copies Content so adding placeholders never alters the bound list; the copy is
            // rebuilt on every content or layout change.
            workingMeasurementValues = new List<MeasurementValue>(Content);
            foreach (string key in PanelLayout.Keys)
            {
                if (GetMeasurementValue(key) == null)
                {
                    // Keys in the layout with no reading get a placeholder value with empty
                    // strings and the final flag set, so every layout slot still gets a panel;
                    // these render as blank panels and cannot be maximized.
                    workingMeasurementValues.Add(new MeasurementValue(string.Empty, key, string.Empty, null, null, new KeyValuePair<string, string>(string.Empty, string.Empty), new Metadata(), true));
                }
            }
        }

        private void OnMeasurementViewSizeChanged(Size size)
        {
            if (!Active) return;

            var newScale = CalculateScale(size);
            if (!HasDifferentValidRatio(newScale, size)) return;

            currentScale = newScale;
            ScaleChildrenViews();
        }


        private void OnGridViewActivationChanged()
        {
            if (!Active || Content == null) return;

            RefreshMeasurementGridView(true);
        }

        private void OnMeasurementItemClicked(object sender, EventArgs e)
        {
            var itemViewSender = sender as GridViewItem;
            
            // Does not allow for empty values to be maximized
            if (itemViewSender == null) return;
            if (itemViewSender.MeasurementValue.IsEmpty) return;

            selectedView = itemViewSender;
            ToggleViewingState();
        }

        private bool HasDifferentValidRatio(Scale newScale, Size size)
        {
            // An unchanged scale never rescales children, which avoids rebuilding font sizes on
            // every resize event.
            if (newScale.Equals(currentScale)) return false;

            // Doesn't update size if it has already been updated
            var hasProportionalRatio = HasProportionalRatio(size);
            var sizeIsShrinking = scaleFactors[newScale] < scaleFactors[currentScale];
            var sizeIsGrowing = scaleFactors[newScale] > scaleFactors[currentScale];

            // Ensures no ratio gets too large or too small
            return hasProportionalRatio || sizeIsShrinking || sizeIsGrowing;
        }

        public void SetSize(Size size)
        {
            OnMeasurementViewSizeChanged(size);
        }

        #region Neccessary Computation

        private static Scale CalculateScale(Size size)
        {
            // Truncated to int before comparison, so a 1500.9 diagonal counts as 1500 and does not
            // exceed the large limit.
            var diagonal = (int) GetHypotenuse(size);
            
            if (GetOrientation() == Orientation.Landscape)
            {
                // Bands are checked from largest diagonal down, and a height too small for one
                // band falls through to the next, smaller band. For example, 1600x120 has a
                // diagonal of about 1604 but height 120 fails every large-band test and ends at
                // XxSmall.
                if (diagonal > largeLandscapeDiagonalLimit)
                {
                    if (size.Height > largeLandscapeHeightLimit) return Scale.Large;
                    if (size.Height > mediumLandscapeHeightLimit) return Scale.Medium;
                    if (size.Height > smallLandscapeHeightLimit) return Scale.Small;
                    if (size.Height > xsmallLandscapeHeightLimit) return Scale.XSmall;
                }
                if (diagonal > mediumLandscapeDiagonalLimit)
                {
                    // These literal heights differ from the named limits and apply only to
                    // diagonals between 1201 and 1500.
                    if (size.Height > 561) return Scale.Large;
                    if (size.Height > 264.5) return Scale.Medium;
                    if (size.Height > smallLandscapeHeightLimit) return Scale.Small;
                    if (size.Height > xsmallLandscapeHeightLimit) return Scale.XSmall;
                }
                if (diagonal > smallLandscapeDiagonalLimit)
                {
                    if (size.Height > 414) return Scale.Medium;
                    if (size.Height > 153) return Scale.Small;
                    if (size.Height > xsmallLandscapeHeightLimit) return Scale.XSmall;
                }
                if (diagonal > xsmallLandscapeDiagonalLimit)
                {
                    if (size.Height > smallLandscapeHeightLimit) return Scale.Small;
                    if (size.Height > xsmallLandscapeHeightLimit) return Scale.XSmall;
                }
                return Scale.XxSmall;
            }
            else
            {
                // Portrait mode never returns Medium or Large; MediumSmall, with factor 1.00, is
                // the highest.
                if (size.Width > mediumPortraitWidthLimit && size.Height > mediumPortraitHeightLimit) return Scale.MediumSmall;
                if (size.Width > smallPortraitWidthLimit && size.Height > smallPortraitHeightLimit) return Scale.Small;
                if (size.Width > xsmallPortraitWidthLimit && size.Height > xsmallPortraitHeightLimit) return Scale.XSmall;
                return Scale.XxSmall;
            }
        }

        private static Orientation GetOrientation()
        {
            // With no main window yet, landscape is assumed.
            var window = Application.Current.MainWindow;
            if (window != null)
            {
                // Uses the screen hosting the main window, not this control's size, so orientation
                // follows the monitor.
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
                if (screen.Bounds.Height > screen.Bounds.Width) return Orientation.Portrait;
            }
            return Orientation.Landscape;
        }

        /// <summary>
        /// Uses the Pythagorean Theorem in order to compute the
        /// hypotenuse of the triangle that's created by the two
        /// dimensions of the view's size.
        /// </summary>
        private static double GetHypotenuse(Size size)
        {
            return Math.Sqrt(Math.Pow(size.Width, 2) + Math.Pow(size.Height, 2));
        }

        /// <summary>
        /// Width/Height ratio should be between 2:1 and 4.1:1
        /// </summary>
        /// <param name="size">Width and Height of the current container.</param>
        /// <returns>True if the current ratio is between some accepted margin.</returns>
        private static bool HasProportionalRatio(Size size)
        {
            // A zero height gives an infinite or NaN ratio, and both fail the range test.
            var ratio = size.Width / size.Height;
            return ratio >= 2 && ratio <= 4.1;
        }

        #endregion Neccessary Computation

        #region Utilities

        /// <summary>
        /// Depending if there's data in the Content Property, the views
        /// will be either restocked with new information or cleared to an
        /// initial loading state.  In case there is data, a layout reset
        /// is check on account of changes in the content property.
        /// </summary>
        private void ClearOrUpdateItemViews()
        {
            // With no content the existing panels are only blanked; their click handlers stay
            // attached.
            if (Content == null) ClearMeasurementItems(false);
            else SetContentsOnViewItems();
        }


        /// <summary>
        /// On main content changed if either the parameters or the layout has changed,
        /// the grid will be reset from scratch, otherwise, its contents will be updated.
        /// </summary>
        private void SetContentsOnViewItems()
        {
            if (layoutChanged || MeasurementParametersChanged())
                RefreshMeasurementGridView(true);
            else UpdateGridChildrenContents();
        }

        private void ToggleViewingState()
        {
            if (maximized) Equalize();
            else Maximize();
        }

        /// <summary>
        /// Maximizes the selected view's size by stretching the row and
        /// column in which it's located to occupy all available spaces.
        /// </summary>
        private void Maximize()
        {
            if (selectedView == null) return;

            MaximizeHeight(selectedView.Row);
            MaximizeWidth(selectedView.Col);
            selectedView.Maximize();
            maximized = true;
        }

        /// <summary>
        /// For every indexed defined row, if it doesn't belong to the selected row, it sizes
        /// down to occupy no height precedent; focusing the entire height to a single Row.
        /// </summary>
        /// <param name="selectedRow">
        /// Belonging to the item being maximized.
        /// </param>
        private void MaximizeHeight(int selectedRow)
        {
            // Assumes totalRows matches RowDefinitions.Count, which holds after SetupGridView; a
            // selected row outside range would collapse every row.
            for (var row = 0; row < totalRows; row++)
                RowDefinitions[row].Height = row.Equals(selectedRow) ?
                    new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        /// <summary>
        /// For every indexed defined column, focuses on the column that contains
        /// the view being maximized, sizing the rest down to no width(0).
        /// </summary>
        /// <param name="selectedCol">
        /// Belonging to the item being Maximized.
        /// </param>
        private void MaximizeWidth(int selectedCol)
        {
            for (var column = 0; column < totalCols; column++)
                ColumnDefinitions[column].Width = column.Equals(selectedCol) ?
                    new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }

        /// <summary>
        /// Brings back every element's size to its default normal layout; equal parts in the grid,
        /// with the exception that, if there is only one available spot for a view to be stretched,
        /// it won't call for this method.
        /// </summary>
        private void Equalize()
        {
            // With a single reading and a single panel, the panel stays maximized, matching
            // MaximizeIfOnlyOneItemExists.
            if (selectedView == null) return;
            if (Content == null) return;
            if (Content.Count == 1 && Children.Count == 1) return;

            selectedView.Equalize();
            EqualizeHeights();
            EqualizeWidths();

            selectedView = null;
            maximized = false;
        }

        private void EqualizeHeights()
        {
            for (var row = 0; row < totalRows; row++)
                RowDefinitions[row].Height = new GridLength(1, GridUnitType.Star);
        }

        private void EqualizeWidths()
        {
            for (var column = 0; column < totalCols; column++)
                ColumnDefinitions[column].Width = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Steps needed for refreshing this gridview: first, cleaning; then, updating specs,
        /// last, re-create Grids specs and children for content.
        /// </summary>
        private void RefreshMeasurementGridView(bool releaseEvents)
        {
            // Order matters: items are cleared and unsubscribed before Children is emptied, and
            // totalRows/totalCols are set before definitions are created.
            ResetGridView(releaseEvents);
            UpdateGridSpecs();
            SetupGridView();
            SetupChildren();

            MaximizeIfOnlyOneItemExists();
        }

        /// <summary>
        /// In case this tab has been used before, it needs to remove all
        /// the remains of the previous deployments. Children are
        /// cleared, Grid specs are reset and children are detached.
        /// </summary>
        private void ResetGridView(bool releaseEvents)
        {
            ClearMeasurementItems(releaseEvents);
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            Children.Clear();
            selectedView = null;
            // Marked -1 so no loop over definitions runs until UpdateGridSpecs sets real counts.
            totalRows = -1;
            totalCols = -1;
        }

        /// <summary>
        /// Removes text content in preparation for new deployments and
        /// releases event listener.
        /// </summary>
        private void ClearMeasurementItems(bool releaseEvents)
        {
            foreach (var view in Children)
            {
                // Assumes every child is a GridViewItem; any other child type throws here.
                GridViewItem item = (GridViewItem)view;
                if (releaseEvents)
                {
                    // Detaching prevents discarded panels from keeping this grid's handler alive
                    // and firing on old items.
                    item.OnClicked -= OnMeasurementItemClicked;
                }
                item.Clear();
            }
        }

        /// <summary>
        /// Updates grid specs with respect to the selected grid type.
        /// </summary>
        private void UpdateGridSpecs()
        {
            // Without a layout the grid defaults to 3 by 3, but SetupChildren then adds no panels.
            totalCols = PanelLayout != null ? PanelLayout.ColumnsPerRow : 3;
            totalRows = PanelLayout != null ? PanelLayout.NumberOfRows : 3;
        }

        /// <summary>
        /// For each row and column defined by its type, this
        /// method will create definitions for each in the child.
        /// </summary>
        private void SetupGridView()
        {
            for (var row = 0; row < totalRows; row++) RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            for (var column = 0; column < totalCols; column++) ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// Creates and adds a measurement view child for every panel layout key.
        /// </summary>
        private void SetupChildren()
        {
            if (PanelLayout == null) return;

            var itemsCount = PanelLayout.Keys.Count;
            for (var index = 0; index < itemsCount; index++)
            {
                SetupChildAt(index);
            }
        }

        /// <summary>
        /// Sets up a measurement value's child's table location and settings
        /// in context with its parent grids parameters and and sets it as a child;
        /// adds an OnClick subscriber.
        /// </summary>
        /// <param name="index">Measurement Value index.</param>
        private void SetupChildAt(int index)
        {
            var measurementValueId = PanelLayout.Keys[index];
            var measurementValue = GetMeasurementValue(measurementValueId);
            // Only reached when the working list was never built; otherwise placeholders guarantee
            // a value for each key.
            if (measurementValue == null) return;
            
            var gridRow = PanelLayout.GetGridRow(index);
            var gridCol = PanelLayout.GetGridCol(index);
            var colSpan = PanelLayout.ColumnSpan(index);

            // New panels take the current scale factor, so panels made before any SetSize use the
            // default scale, XxSmall.
            var item = new GridViewItem(measurementValue,gridRow, gridCol, colSpan, scaleFactors[currentScale]);
            item.OnClicked += OnMeasurementItemClicked;
            Children.Add(item);
        }

        private MeasurementValue GetMeasurementValue(string itemKey)
        {
            // Returns the first match only, so a duplicate key in the working list is shadowed by
            // the earlier entry, and real readings always precede the appended placeholders.
            foreach (var value in workingMeasurementValues)
                if (value.IsBelongingToPanelLayoutKey(itemKey))
                    return value;

            return null;
        }
        
        /// <summary>
        /// Only one item is allowed to be rendered in full
        /// - so as to avoid collapsing views.
        /// </summary>
        private void MaximizeIfOnlyOneItemExists()
        {
            // Content counts real readings only; with one reading and one panel, that panel fills
            // the grid.
            if (Content.Count != 1) return;
            if (Children.Count != 1) return;

            var measurementView = (GridViewItem)Children[0];
            // The cast throws rather than yielding null, so the null check never applies.
            measurementView?.Maximize();
        }

        /// <summary>
        /// When the size has changed, all child measurement views
        /// are deemed to change scale levels.
        /// </summary>
        private void ScaleChildrenViews()
        {
            var scaleFactor = scaleFactors[currentScale];
            foreach (var view in Children)
            {
                var child = (GridViewItem)view;
                child.BaseScale = scaleFactor;
            }
        }

        /// <summary>
        /// When a measurement value gets updated, it's child measurement
        /// view is updated as well.
        /// </summary>
        private void UpdateGridChildrenContents()
        {
            if (Content == null) return;
            foreach (var view in Children)
            {
                var child = (GridViewItem)view;
                var value = GetMeasurementValue(child.Key);
                // May assign null if a key has no working value; panels are matched by key, not by
                // position.
                child.MeasurementValue = value;
            }
        }

        #endregion Utilities

        #endregion Methods
    }
}
