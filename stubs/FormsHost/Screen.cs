// Stand-in for a phone's screen: instead of drawing, it lists the page in front as text (title, toolbar, each
// visible element with its AutomationId or x:Name and its text or value, list items, an open alert) and finds
// elements by id, name, visible text or image file for the finger. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>One line of the screen (or a findable thing that is not printed, such as a tappable span).</summary>
    internal sealed class Node
    {
        public Element Element;
        public int Depth;
        public string Id;
        public string Line;
        public bool Printed = true;
        public List<string> Texts = new List<string>();
    }

    /// <summary>Walks the page in front; runs on the main thread only.</summary>
    internal static class Screen
    {
        private const int MaxItemsShown = 30;

        // x:Name → element is kept by NameScope in a private map (XamlC does not always set StyleId).
        private static readonly FieldInfo NameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private static readonly Dictionary<object, string> Names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        private static List<Node> nodes = new List<Node>();

        /// <summary>Where each list row of the last walk sits: (group or -1, row).</summary>
        internal static readonly Dictionary<Cell, Tuple<int, int>> Rows = new Dictionary<Cell, Tuple<int, int>>();

        public static string Render()
        {
            var output = new StringBuilder();
            foreach (Node node in Walk().Where(n => n.Printed)) output.Append(' ', node.Depth * 2).AppendLine(node.Line);
            if (Phone.OpenAlert != null) output.AppendLine(Phone.OpenAlert.ToString());
            return output.ToString().TrimEnd('\n', '\r');
        }

        /// <summary>The first node with id/x:Name <paramref name="x"/>, else showing that text (exact, any case, part); "x[n]" takes the n-th.</summary>
        public static Node Find(string x, out int matches)
        {
            int nth = 1;
            Match m = Regex.Match(x ?? string.Empty, @"^(.*)\[(\d+)\]$");
            if (m.Success)
            {
                x = m.Groups[1].Value;
                nth = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            }

            x = (x ?? string.Empty).Trim();
            List<Node> all = Walk();
            var tests = new Func<Node, bool>[]
            {
                n => n.Id == x,
                n => n.Texts.Any(t => t == x),
                n => n.Texts.Any(t => string.Equals(t, x, StringComparison.OrdinalIgnoreCase)),
                n => x.Length > 0 && n.Texts.Any(t => t.IndexOf(x, StringComparison.OrdinalIgnoreCase) >= 0),
            };
            foreach (Func<Node, bool> test in tests)
            {
                List<Node> found = all.Where(test).ToList();
                matches = found.Count;
                if (found.Count > 0) return nth <= found.Count ? found[nth - 1] : null;
            }

            matches = 0;
            return null;
        }

        public static List<Node> Walk()
        {
            nodes = new List<Node>();
            Names.Clear();
            Rows.Clear();
            List<Page> chain = Phone.FrontChain();
            if (chain.Count == 0) return new List<Node> { new Node { Line = "(no page)" } };
            Page front = chain[chain.Count - 1];
            chain.ForEach(CollectNames);
            var header = new StringBuilder("== ").Append(Phone.App?.NavigationProxy.ModalStack.Count > 0 ? "modal " : string.Empty).Append(front.GetType().Name);
            header.Append(Quote(chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t))));
            NavigationPage nav = chain.OfType<NavigationPage>().LastOrDefault();
            if (nav != null && nav.StackDepth > 1 && NavigationPage.GetHasBackButton(nav.CurrentPage)) header.Append(" [back]");
            FlyoutPage flyout = chain.OfType<FlyoutPage>().LastOrDefault();
            if (flyout != null) header.Append(flyout.IsPresented ? " [menu open]" : " [menu]");
            CarouselPage carousel = chain.OfType<CarouselPage>().LastOrDefault();
            if (carousel != null) header.Append(" [page " + (carousel.Children.IndexOf(carousel.CurrentPage) + 1) + "/" + carousel.Children.Count + "]");
            nodes.Add(new Node { Element = front, Line = header.Append(" ==").ToString() });
            foreach (ToolbarItem item in chain.SelectMany(p => p.ToolbarItems).Distinct())
            {
                string id = string.IsNullOrEmpty(item.AutomationId) ? NameOf(item) : item.AutomationId;
                var node = new Node { Element = item, Id = id, Line = "[toolbar]" + (id != null ? " #" + id : string.Empty) + Quote(item.Text) + Image(item.IconImageSource) + (item.IsEnabled ? string.Empty : " (disabled)") };
                if (!string.IsNullOrEmpty(item.Text)) node.Texts.Add(item.Text.Trim());
                if (item.IconImageSource is FileImageSource icon && !string.IsNullOrEmpty(icon.File)) node.Texts.Add(icon.File);
                nodes.Add(node);
            }

            foreach (Element child in ((IElementController)front).LogicalChildren.ToList()) Visit(child, 0);

            // The titles are findable too (e.g. "wait for the page titled X"), after everything else.
            nodes.Add(new Node { Element = front, Printed = false, Texts = chain.Select(p => p.Title).Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Trim()).ToList() });
            return nodes;
        }

        /// <summary>The text or value an element shows; Show: print it even when it shows nothing.</summary>
        internal static (string Text, string Extra, bool Show) Describe(Element e)
        {
            switch (e)
            {
                case Label l: return ((l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : string.IsNullOrEmpty(l.Text) ? null : l.Text), null, false);
                case Button b: return ((b.Text), string.IsNullOrEmpty(b.Text) ? Image(b.ImageSource) : null, true);
                case ImageButton ib: return (null, Image(ib.Source), true);
                case Entry en: return (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : (en.Text ?? string.Empty), Placeholder(en.Text, en.Placeholder), true);
                case Editor ed: return ((ed.Text ?? string.Empty), Placeholder(ed.Text, ed.Placeholder), true);
                case SearchBar sb: return ((sb.Text ?? string.Empty), Placeholder(sb.Text, sb.Placeholder), true);
                case Picker p: return (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? (p.Items[p.SelectedIndex]) : null, " (" + (string.IsNullOrEmpty(p.Title) ? string.Empty : "title" + Quote(p.Title) + ", ") + p.Items.Count + " items)", true);
                case DatePicker dp: return (dp.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), null, true);
                case TimePicker tp: return (tp.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), null, true);
                case Switch sw: return (null, sw.IsToggled ? " [on]" : " [off]", true);
                case CheckBox cb: return (null, cb.IsChecked ? " [x]" : " [ ]", true);
                case Image img: return (null, Image(img.Source), false);
                case ProgressBar pb: return (null, " [" + Math.Round(pb.Progress * 100).ToString(CultureInfo.InvariantCulture) + "%]", true);
                case ActivityIndicator ai: return (null, ai.IsRunning ? " (busy)" : null, false);
                case TextCell tc: return ((tc.Text), Quote(tc.Detail), false);
                case ListView lv: return (null, " [" + (lv.ItemsSource?.Cast<object>().Count() ?? 0) + " items]", true);
                case ItemsView iv: return (null, " [" + Items(iv).Count + " items]", true);
                default: return (null, null, false);
            }
        }

        private static void Visit(Element e, int depth)
        {
            if (e is VisualElement ve)
            {
                if (!ve.IsVisible || ve.Opacity <= 0) return;
                Phone.Enable(ve);
            }

            CollectNames(e);
            (string text, string extra, bool show) = Describe(e);
            string id = !string.IsNullOrEmpty(e.AutomationId) ? e.AutomationId : !string.IsNullOrEmpty(e.StyleId) ? e.StyleId : NameOf(e);
            IList<IGestureRecognizer> gestures = (e as View)?.GestureRecognizers ?? new IGestureRecognizer[0];
            string touch = (gestures.OfType<TapGestureRecognizer>().Any() ? " (tap)" : string.Empty) + (gestures.OfType<PanGestureRecognizer>().Any() ? " (slide)" : string.Empty);
            if (show || text != null || extra != null || id != null || touch.Length > 0)
            {
                var node = new Node { Element = e, Depth = depth++, Id = id };
                node.Line = e.GetType().Name + (id != null ? " #" + id : string.Empty) + Quote(text) + extra + touch + (show && e is VisualElement v && !v.IsEnabled ? " (disabled)" : string.Empty);
                node.Texts.AddRange(new[] { text, (e as Entry)?.Placeholder, (e as Editor)?.Placeholder, (e as Picker)?.Title, ((e as Image)?.Source as FileImageSource)?.File }.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()));
                nodes.Add(node);
                foreach (Span span in (e as Label)?.FormattedText?.Spans.Where(s => s.GestureRecognizers.Count > 0 && !string.IsNullOrEmpty(s.Text)) ?? new Span[0])
                {
                    nodes.Add(new Node { Element = span, Depth = depth, Printed = false, Texts = { span.Text.Trim() } });
                }
            }

            if (e is ListView list)
            {
                if (list.Header is View header) Visit(header, depth);
                var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
                int shown = 0;
                for (int g = 0; g < (list.IsGroupingEnabled ? items.Count : 1); g++)
                {
                    ITemplatedItemsList<Cell> group = list.IsGroupingEnabled ? items.GetGroup(g) : items;
                    if (list.IsGroupingEnabled && group.HeaderContent != null) Visit(group.HeaderContent, depth);
                    for (int i = 0; i < group.Count; i++)
                    {
                        Rows[group[i]] = Tuple.Create(list.IsGroupingEnabled ? g : -1, i);
                        Item(group[i], group[i], depth, shown++);
                    }
                }

                if (list.Footer is View footer) Visit(footer, depth);
            }
            else if (e is ItemsView itemsView)
            {
                List<object> items = Items(itemsView);
                if (items.Count == 0 && itemsView.EmptyView is View empty) Visit(empty, depth);
                else if (items.Count == 0 && itemsView.EmptyView != null) nodes.Add(new Node { Depth = depth, Line = "(empty)" + Quote(itemsView.EmptyView.ToString()) });
                for (int i = 0; i < items.Count; i++) Item(itemsView, ItemView(itemsView, items[i]), depth, i);
            }
            else if (e is TableView table)
            {
                foreach (Cell row in table.Root.SelectMany(section => section)) Visit(row, depth);
            }
            else if (e is ViewCell cell)
            {
                if (cell.View != null) Visit(cell.View, depth);
            }
            else
            {
                foreach (Element child in ((IElementController)e).LogicalChildren.ToList()) Visit(child, depth);
            }
        }

        /// <summary>A list row "- [n]" with its content below it; past MaxItemsShown rows are findable but not printed.</summary>
        private static void Item(Element row, Element content, int depth, int index)
        {
            nodes.Add(new Node { Element = row, Depth = depth, Line = "- [" + (index + 1) + "]", Printed = index < MaxItemsShown });
            int before = nodes.Count;
            Visit(content, depth + 1);
            if (index >= MaxItemsShown) nodes.Skip(before).ToList().ForEach(n => n.Printed = false);
            if (index == MaxItemsShown) nodes.Add(new Node { Depth = depth, Line = "... more" });
        }

        private static List<object> Items(ItemsView itemsView)
        {
            bool grouped = itemsView is GroupableItemsView g && g.IsGrouped;
            return (itemsView.ItemsSource ?? new object[0]).Cast<object>()
                .SelectMany(item => grouped && item is IEnumerable group && !(item is string) ? group.Cast<object>() : new[] { item })
                .Where(item => item != null).ToList();
        }

        /// <summary>The view of an item of a CollectionView, made once from its ItemTemplate, with the item as BindingContext.</summary>
        private static View ItemView(ItemsView itemsView, object item)
        {
            Dictionary<object, View> views = ItemViews.GetOrCreateValue(itemsView);
            if (!views.TryGetValue(item, out View view))
            {
                DataTemplate template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                object content = template?.CreateContent();
                view = views[item] = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                view.Parent = itemsView;
            }

            return view;
        }

        private static void CollectNames(Element e)
        {
            if (NameScope.GetNameScope(e) is NameScope scope && NameScopeValues?.GetValue(scope) is Dictionary<object, string> values)
            {
                foreach (KeyValuePair<object, string> pair in values) Names[pair.Key] = pair.Value;
            }
        }

        private static string NameOf(Element e) => Names.TryGetValue(e, out string name) ? name : null;

        private static string Placeholder(string text, string placeholder) => string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder) ? " (placeholder" + Quote(placeholder) + ")" : null;

        private static string Image(ImageSource source) => source == null ? null : " <" + ((source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? (source as FontImageSource)?.Glyph ?? "image") + ">";

        private static string Flat(string text) => text?.Replace("\r", string.Empty).Replace("\n", "\\n");

        private static string Quote(string text) => text == null ? null : " \"" + Flat(text) + "\"";
    }
}
