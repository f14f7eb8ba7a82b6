/*
 * Views are built by ReloadData. It unsubscribes the collections it watched before, clears the
 * views, subscribes to ItemsSource (and to each group when grouping) if they raise
 * CollectionChanged, builds one Grid per list of items, and then calls Arrange. Arrange assigns
 * each view a row and a column from ColumnCount, which depends on the current Width, so
 * OnSizeAllocated arranges again when that count changes. A change to the source, either template,
 * grouping or header height rebuilds every view; a change to MinItemWidth or RowHeight only
 * rearranges the existing ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="GridView" />. It shows one view per item, made from ItemTemplate, in
    /// rows of as many columns of MinItemWidth as fit its width. With IsGroupingEnabled each item
    /// of ItemsSource is a group, shown under a header made from GroupHeaderTemplate.
    /// </summary>
    public class GridView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(GridView), null, propertyChanged: OnDataChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(GridView), null, propertyChanged: OnDataChanged);

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(GridView), null, propertyChanged: OnDataChanged);

        /// <summary>
        /// No change callback: the command is read only at tap time, so replacing it needs no
        /// rebuild.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(GridView), null);

        /// <summary>
        /// Defaults to 100; a change only rearranges, because the views themselves do not depend on
        /// it.
        /// </summary>
        public static readonly BindableProperty MinItemWidthProperty =
            BindableProperty.Create(nameof(MinItemWidth), typeof(double), typeof(GridView), 100.0, propertyChanged: OnArrangementChanged);

        /// <summary>
        /// Holds group headers and item grids in display order, directly under the ScrollView.
        /// </summary>
        readonly StackLayout stack;
        /// <summary>
        /// One grid per list of items: a single grid without grouping, one per enumerable group
        /// with grouping. Arrange walks this list.
        /// </summary>
        readonly List<Grid> itemGrids = new List<Grid>();
        /// <summary>
        /// Kept so that the next ReloadData can unsubscribe from every collection it subscribed to.
        /// </summary>
        readonly List<INotifyCollectionChanged> observedCollections = new List<INotifyCollectionChanged>();
        bool isGroupingEnabled;
        double headerHeight;
        int rowHeight;
        /// <summary>
        /// Column count used by the last Arrange; OnSizeAllocated compares against it to avoid
        /// needless rearranging.
        /// </summary>
        int columns;

        public event EventHandler<object> GridItemTapped;

        public GridView()
        {
            stack = new StackLayout { Spacing = 0 };
            // The ScrollView lets rows beyond the visible height scroll.
            Content = new ScrollView { Content = stack };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return (DataTemplate)this.GetValue(GroupHeaderTemplateProperty); }
            set { this.SetValue(GroupHeaderTemplateProperty, value); }
        }

        public ICommand TappedCommand
        {
            get { return (ICommand)this.GetValue(TappedCommandProperty); }
            set { this.SetValue(TappedCommandProperty, value); }
        }

        public double MinItemWidth
        {
            get { return (double)this.GetValue(MinItemWidthProperty); }
            set { this.SetValue(MinItemWidthProperty, value); }
        }

        /// <summary>
        /// Rows are RowHeight high when it is set; otherwise each row is as high as its tallest
        /// item, so rows are uneven either way when RowHeight is 0.
        /// </summary>
        public bool HasUnevenRows { get; set; }

        public bool IsGroupingEnabled
        {
            get { return isGroupingEnabled; }
            set
            {
                isGroupingEnabled = value;
                // Rebuilds at once, even before ItemsSource is set; ReloadData then just clears
                // and returns.
                ReloadData();
            }
        }

        public double HeaderHeight
        {
            get { return headerHeight; }
            set
            {
                headerHeight = value;
                ReloadData();
            }
        }

        public int RowHeight
        {
            get { return rowHeight; }
            set
            {
                rowHeight = value;
                Arrange();
            }
        }

        /// <summary>
        /// Builds the views again from ItemsSource and the templates.
        /// </summary>
        public void ReloadData()
        {
            // Unsubscribing before clearing stops old collections from triggering reloads of the
            // new data.
            foreach (var collection in observedCollections)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }
            observedCollections.Clear();
            itemGrids.Clear();
            stack.Children.Clear();

            if (ItemsSource == null)
            {
                return;
            }

            // The outer source is watched even when grouping, so adding or removing a group also
            // reloads.
            Observe(ItemsSource);

            if (IsGroupingEnabled)
            {
                foreach (var group in ItemsSource)
                {
                    // Without a GroupHeaderTemplate, groups follow one another with no header
                    // between them.
                    if (GroupHeaderTemplate != null)
                    {
                        var header = CreateView(GroupHeaderTemplate, group);
                        // A HeaderHeight of 0 or less leaves the header at its own measured
                        // height.
                        if (HeaderHeight > 0)
                        {
                            header.HeightRequest = HeaderHeight;
                        }
                        stack.Children.Add(header);
                    }

                    // A group that is not enumerable gets only its header, and no grid.
                    var items = group as IEnumerable;
                    if (items != null)
                    {
                        Observe(items);
                        AddItems(items);
                    }
                }
            }
            else
            {
                AddItems(ItemsSource);
            }

            columns = 0;
            // Gives the freshly built grids their rows and columns.
            Arrange();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Example: with MinItemWidth 100, growing from 350 to 380 wide keeps 3 columns and
            // does nothing, while 400 wide gives 4 and rearranges.
            if (ColumnCount() != columns)
            {
                Arrange();
            }
        }

        static void OnDataChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GridView)bindable).ReloadData();
        }

        static void OnArrangementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((GridView)bindable).Arrange();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReloadData();
        }

        void Observe(IEnumerable collection)
        {
            var observable = collection as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += OnCollectionChanged;
                observedCollections.Add(observable);
            }
        }

        void AddItems(IEnumerable items)
        {
            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };

            // Without an ItemTemplate an empty grid is still added, so itemGrids keeps one entry
            // per list of items.
            if (ItemTemplate != null)
            {
                foreach (var item in items)
                {
                    var view = CreateView(ItemTemplate, item);
                    var tapGesture = new TapGestureRecognizer();
                    // The foreach variable is fresh on each pass, so each tap reports its own
                    // item.
                    tapGesture.Tapped += (sender, e) => OnItemTapped(item);
                    view.GestureRecognizers.Add(tapGesture);
                    grid.Children.Add(view);
                }
            }

            itemGrids.Add(grid);
            stack.Children.Add(grid);
        }

        View CreateView(DataTemplate template, object item)
        {
            var content = template.CreateContent();
            // The template may give a View or a ViewCell such as GridViewXamlCell, whose View is
            // used; any other content fails the cast.
            var view = content as View ?? ((ViewCell)content).View;
            view.BindingContext = item;
            return view;
        }

        void OnItemTapped(object item)
        {
            // The command runs first if it accepts the item; GridItemTapped fires either way.
            if (TappedCommand != null && TappedCommand.CanExecute(item))
            {
                TappedCommand.Execute(item);
            }

            GridItemTapped?.Invoke(this, item);
        }

        int ColumnCount()
        {
            // Width is not positive before the first layout, so one column is used until a size is
            // known.
            if (Width <= 0 || MinItemWidth <= 0)
            {
                return 1;
            }

            // Example: Width 350 with MinItemWidth 100 gives 3. Width 80 truncates to 0, which
            // Math.Max raises to 1.
            return Math.Max(1, (int)(Width / MinItemWidth));
        }

        /// <summary>
        /// Places the item views in rows of ColumnCount() columns of equal width.
        /// </summary>
        void Arrange()
        {
            columns = ColumnCount();

            foreach (var grid in itemGrids)
            {
                grid.ColumnDefinitions.Clear();
                grid.RowDefinitions.Clear();

                for (int column = 0; column < columns; column++)
                {
                    // Star columns share the width equally, so items may end up wider than
                    // MinItemWidth; for example, 350 split into 3 gives about 116.7 each.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }

                // Ceiling division: 7 items in 3 columns give (7 + 2) / 3 = 3 rows, and the last
                // row holds one item.
                int rows = (grid.Children.Count + columns - 1) / columns;
                for (int row = 0; row < rows; row++)
                {
                    // A positive RowHeight fixes every row; otherwise each Auto row takes its
                    // tallest item's height.
                    grid.RowDefinitions.Add(new RowDefinition { Height = RowHeight > 0 ? new GridLength(RowHeight) : GridLength.Auto });
                }

                for (int index = 0; index < grid.Children.Count; index++)
                {
                    // Row-major order: index 4 with 3 columns goes to column 1 of row 1.
                    Grid.SetColumn(grid.Children[index], index % columns);
                    Grid.SetRow(grid.Children[index], index / columns);
                }
            }
        }
    }
}
