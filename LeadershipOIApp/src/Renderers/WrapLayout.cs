/*
 * Creates one view per item from ItemTemplate and lays the views out in wrapping rows. ComputeRows
 * is the core: it measures each visible child at the given width and starts a new row when the
 * next child would overflow that width or the row already has MaxColumns items. OnMeasure adds
 * those rows up into a size, and LayoutChildren places the children along the same rows.
 * ReloadItems rebuilds all children whenever ItemsSource, ItemTemplate or the watched collection
 * changes, while the spacing and row settings only invalidate the layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace LeadershipOIApp.Renderers
{
    /// <summary>
    /// Defines the <see cref="WrapLayout" />. It shows one view per item of ItemsSource, made from
    /// ItemTemplate, left to right, starting a new row when the width or MaxColumns is used up.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(WrapLayout), null, propertyChanged: OnItemsChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(WrapLayout), null, propertyChanged: OnItemsChanged);

        /// <summary>
        /// Only the current source is subscribed; the reference is kept so that it can be
        /// unsubscribed when replaced.
        /// </summary>
        INotifyCollectionChanged observedCollection;
        int maxColumns;
        double spacing;
        double rowSpacing;
        bool hasUnevenCells;

        public event EventHandler<object> ItemTapped;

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

        /// <summary>
        /// Most items in one row; 0 means no limit.
        /// </summary>
        public int MaxColumns
        {
            get { return maxColumns; }
            set { maxColumns = value; InvalidateLayout(); }
        }

        /// <summary>
        /// Space between the items of a row.
        /// </summary>
        public double Spacing
        {
            get { return spacing; }
            set { spacing = value; InvalidateLayout(); }
        }

        public double RowSpacing
        {
            get { return rowSpacing; }
            set { rowSpacing = value; InvalidateLayout(); }
        }

        /// <summary>
        /// When true each row is as high as its tallest item; otherwise every row is as high as
        /// the tallest item of all.
        /// </summary>
        public bool HasUnevenCells
        {
            get { return hasUnevenCells; }
            set { hasUnevenCells = value; InvalidateLayout(); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var rows = ComputeRows(widthConstraint);
            double width = 0;
            double height = 0;

            foreach (var row in rows)
            {
                width = Math.Max(width, row.Width);
                height += row.Height;
            }

            // Spacing goes between rows only. For example, 3 rows 40 high with RowSpacing 8
            // measure 120 + 16 = 136.
            if (rows.Count > 1)
            {
                height += RowSpacing * (rows.Count - 1);
            }

            return new SizeRequest(new Size(width, height));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double top = y;

            // Rows are computed again here with the final width, so they can differ from those
            // measured in OnMeasure.
            foreach (var row in ComputeRows(width))
            {
                double left = x;
                for (int index = 0; index < row.Views.Count; index++)
                {
                    // Each child gets its own measured width but the full height of its row.
                    LayoutChildIntoBoundingRegion(row.Views[index], new Rectangle(left, top, row.Sizes[index].Width, row.Height));
                    // Spacing is added after every item; after the last one it goes unused.
                    left += row.Sizes[index].Width + Spacing;
                }
                top += row.Height + RowSpacing;
            }
        }

        static void OnItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrapLayout)bindable).ReloadItems();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReloadItems();
        }

        void ReloadItems()
        {
            if (observedCollection != null)
            {
                observedCollection.CollectionChanged -= OnCollectionChanged;
                observedCollection = null;
            }

            Children.Clear();

            // With either one missing, the layout stays empty and nothing is watched.
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            observedCollection = ItemsSource as INotifyCollectionChanged;
            if (observedCollection != null)
            {
                observedCollection.CollectionChanged += OnCollectionChanged;
            }

            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                // Same rule as GridView: the template gives a View or a ViewCell whose View is
                // used.
                var view = content as View ?? ((ViewCell)content).View;
                view.BindingContext = item;

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += (sender, e) => ItemTapped?.Invoke(this, item);
                view.GestureRecognizers.Add(tapGesture);

                Children.Add(view);
            }
        }

        List<Row> ComputeRows(double width)
        {
            var rows = new List<Row>();
            Row row = null;

            // Hidden children are skipped and take no space.
            foreach (var child in Children.Where(c => c.IsVisible))
            {
                // Measured with unlimited height, so each child reports its natural height for
                // this width.
                var size = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;

                // Example: width 300 with Spacing 10 and a row already 200 wide; a child 100 wide
                // needs 310, so it starts a new row. A child wider than the whole width ends up
                // alone in its row.
                if (row == null
                    || (MaxColumns > 0 && row.Views.Count >= MaxColumns)
                    || row.Width + Spacing + size.Width > width)
                {
                    row = new Row();
                    rows.Add(row);
                }

                row.Add(child, size, Spacing);
            }

            if (!HasUnevenCells && rows.Count > 0)
            {
                // Every row takes the tallest row's height, so all rows are even.
                double tallest = rows.Max(r => r.Height);
                foreach (var each in rows)
                {
                    each.Height = tallest;
                }
            }

            return rows;
        }

        /// <summary>
        /// One line of the layout: its views, their measured sizes, and the running width and
        /// height.
        /// </summary>
        class Row
        {
            public readonly List<View> Views = new List<View>();
            public readonly List<Size> Sizes = new List<Size>();
            public double Width;
            public double Height;

            public void Add(View view, Size size, double spacing)
            {
                // Spacing is counted only between items: children 50 and 70 wide with spacing 10
                // give a width of 130.
                Width += (Views.Count > 0 ? spacing : 0) + size.Width;
                Height = Math.Max(Height, size.Height);
                Views.Add(view);
                Sizes.Add(size);
            }
        }
    }
}
