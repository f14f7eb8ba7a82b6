// Stand-in for a phone running a Xamarin.Forms app (the platform head's Forms.Init and LoadApplication, the
// page renderers' life cycle, native alerts, and the user's finger). It draws nothing: Screen lists the page in
// front as text, and the methods below act as touches do, each on the main thread, then wait until it is quiet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>A native dialog the app opened: DisplayAlert ("alert"), DisplayActionSheet ("sheet") or DisplayPromptAsync ("prompt").</summary>
    public sealed class Alert
    {
        internal Action<object> Complete;
        public string Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; } = new string[0];

        /// <summary>The text typed into a prompt.</summary>
        public string Text { get; set; }
        public bool IsOpen { get; internal set; } = true;

        /// <summary>The button that answered it.</summary>
        public string Answer { get; internal set; }
        public IEnumerable<string> AllButtons => this.Buttons.Concat(new[] { this.Destruction, this.Accept, this.Cancel }).Where(b => !string.IsNullOrEmpty(b));

        public override string ToString() => "!! " + this.Kind + (string.IsNullOrEmpty(this.Title) ? string.Empty : " \"" + this.Title + "\"")
            + (string.IsNullOrEmpty(this.Message) ? string.Empty : " \"" + this.Message.Replace("\n", "\\n") + "\"")
            + (this.Kind == "prompt" ? " text=\"" + this.Text + "\"" : string.Empty) + string.Concat(this.AllButtons.Select(b => " [" + b + "]"));
    }

    /// <summary>The phone: start an app on it, look at its screen and touch it.</summary>
    public static partial class Phone
    {
        public static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);
        private static readonly Rectangle FlyoutBounds = new Rectangle(0, 0, 300, ScreenBounds.Height);
        private static readonly object InitLock = new object();
        private static readonly List<Page> Appeared = new List<Page>();
        private static readonly List<Alert> Shown = new List<Alert>();
        private static readonly List<Alert> Open = new List<Alert>();
        private static readonly List<Exception> errors = new List<Exception>();
        private static readonly List<Uri> openedUris = new List<Uri>();
        private static MainThread main;
        private static Page lastMainPage;
        private static bool treeDirty;
        private static VisualElement focused;
        private static int gestureId;
        private static string note;

        /// <summary>Device.RuntimePlatform; "Android" since the app's XAML gives OnPlatform values for Android and iOS only. Set before Init.</summary>
        public static string RuntimePlatform { get; set; } = Device.Android;

        /// <summary>How long the main thread must have been quiet to count as idle.</summary>
        public static TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(150);

        /// <summary>How long it must have been quiet while an async handler (async void) still awaits something, e.g. the network, and no alert is open.</summary>
        public static TimeSpan PendingSettle { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>The longest a command waits for the main thread to become idle.</summary>
        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>False (default): a modal page (the app shows its popups as modal pages) leaves the pages below it appeared, as a
        /// popup or an over-full-screen presentation does; true: they get Disappearing/Appearing around it, as a full-screen modal on Android.</summary>
        public static bool ModalHidesPagesBelow { get; set; }

        /// <summary>Where the phone reports crashes on the main thread and opened URIs (standard error by default).</summary>
        public static TextWriter Log { get; set; } = Console.Error;
        public static event Action<Exception> UnhandledException;
        public static event Action<Alert> AlertShown;
        public static MainThread Main => main;
        public static Application App { get; private set; }
        public static bool HasQuit { get; private set; }
        public static IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToList(); } }
        public static IReadOnlyList<Uri> OpenedUris { get { lock (openedUris) return openedUris.ToList(); } }

        /// <summary>Every dialog shown since the process started, answered or not.</summary>
        public static IReadOnlyList<Alert> Alerts { get { lock (Open) return Shown.ToList(); } }

        /// <summary>The dialog in front, or null.</summary>
        public static Alert OpenAlert { get { lock (Open) return Open.LastOrDefault(); } }

        /// <summary>The page in front (the leaf of the modal/navigation/flyout chain).</summary>
        public static Page CurrentPage => Ready().Invoke(() => FrontChain().LastOrDefault());

        /// <summary>Installs the platform services (once per process).</summary>
        public static void Init()
        {
            lock (InitLock)
            {
                if (main != null) return;
                var thread = new MainThread { Error = ReportError, AfterWork = Refresh };
                Device.PlatformServices = new PlatformServices(thread);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(InitLock, Page.AlertSignalName, (page, a) =>
                    Show(new Alert { Kind = "alert", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel, Complete = r => a.SetResult((bool)r) }));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(InitLock, Page.ActionSheetSignalName, (page, a) =>
                    Show(new Alert { Kind = "sheet", Title = a.Title, Cancel = a.Cancel, Destruction = a.Destruction, Buttons = (a.Buttons ?? new string[0]).Where(b => b != null).ToList(), Complete = r => a.SetResult((string)r) }));
                MessagingCenter.Subscribe<Page, PromptArguments>(InitLock, Page.PromptSignalName, (page, a) =>
                    Show(new Alert { Kind = "prompt", Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel, Text = a.InitialValue ?? string.Empty, Complete = r => a.SetResult((string)r) }));
                main = thread;
            }
        }

        /// <summary>Creates the app on the main thread, follows its pages as a phone does, sends OnStart and waits until idle.</summary>
        public static Application Start(Func<Application> createApp)
        {
            Init();
            Application app = main.Invoke(() =>
            {
                Close();
                HasQuit = false;
                App = createApp();
                lastMainPage = App.MainPage;
                App.DescendantAdded += OnTreeChanged;
                App.ModalPushed += OnTreeChanged;
                treeDirty = true;
                App.SendStart();
                return App;
            });
            WaitIdle();
            return app;
        }

        /// <summary>Closes the app (as Application.Quit or the user leaving it): its pages disappear, the console ends.</summary>
        public static void Quit() => main?.Invoke(() => { Close(); return HasQuit = true; });

        /// <summary>Waits until the main thread is quiet: nothing queued, nothing run for Settle (PendingSettle while an async handler still awaits); false after IdleTimeout.</summary>
        public static bool WaitIdle() => Ready().WaitIdle(() => main.PendingOperations > 0 && OpenAlert == null ? PendingSettle : Settle, IdleTimeout);

        /// <summary>Polls the condition on the main thread until it holds (true) or the timeout passes (false).</summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!Ready().Invoke(condition))
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }

            WaitIdle();
            return true;
        }

        /// <summary>Waits until something on the screen answers to <paramref name="x"/>.</summary>
        public static bool WaitFor(string x, TimeSpan timeout) => WaitFor(() => Screen.Find(x, out _) != null, timeout);

        /// <summary>The screen as text (after waiting until idle).</summary>
        public static string Render()
        {
            WaitIdle();
            return Ready().Invoke(Screen.Render);
        }

        /// <summary>The element answering to an AutomationId, x:Name or visible text ("x[2]" = the second match), or null.</summary>
        public static Element Find(string x) => Ready().Invoke(() => Screen.Find(x, out _)?.Element);

        public static bool Exists(string x) => Ready().Invoke(() => Screen.Find(x, out _) != null);

        /// <summary>Taps a toolbar item, button, switch, text field, list row, collection item or the nearest element with a tap gesture; with an alert open, its button.</summary>
        public static void Tap(string x) => Do(() =>
        {
            if (OpenAlert != null) Press(OpenAlert, x);
            else TapElement(Need(x).Element, x);
        });

        /// <summary>Types into an Entry/Editor/SearchBar (focus, text, completed, unfocus), or into an open prompt.</summary>
        public static void Type(string x, string text) => Do(() =>
        {
            if (OpenAlert != null)
            {
                if (OpenAlert.Kind != "prompt") throw Fail("an alert is open: answer it first");
                OpenAlert.Text = text;
                return;
            }

            if (!(Need(x).Element is InputView input)) throw Fail("\"" + x + "\" is not a text field");
            if (!input.IsEnabled || input.IsReadOnly) throw Fail("\"" + x + "\" does not take text");
            Focus(input);
            input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            if (input is Entry entry) ((IEntryController)entry).SendCompleted();
            if (input is Editor editor) ((IEditorController)editor).SendCompleted();
            if (input is SearchBar search) ((ISearchBarController)search).OnSearchButtonPressed();
            Unfocus();
        });

        /// <summary>Selects the Picker item shown as <paramref name="item"/>; with an action sheet open, that button.</summary>
        public static void Pick(string x, string item) => Do(() =>
        {
            if (OpenAlert != null)
            {
                Press(OpenAlert, item);
                return;
            }

            Picker picker = Need(x).Element as Picker ?? throw Fail("\"" + x + "\" is not a picker");
            int index = Match(picker.Items, item);
            if (index < 0) throw Fail("\"" + x + "\" has no item \"" + item + "\"");
            Focus(picker);
            picker.SelectedIndex = index;
            Unfocus();
        });

        /// <summary>Sets a DatePicker to a date written yyyy-MM-dd.</summary>
        public static void Date(string x, string date) => Do(() =>
        {
            DatePicker picker = Need(x).Element as DatePicker ?? throw Fail("\"" + x + "\" is not a date picker");
            Focus(picker);
            picker.Date = DateTime.ParseExact(date.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            Unfocus();
        });

        /// <summary>Sets a TimePicker to a time written hh:mm.</summary>
        public static void Time(string x, string time) => Do(() =>
        {
            TimePicker picker = Need(x).Element as TimePicker ?? throw Fail("\"" + x + "\" is not a time picker");
            Focus(picker);
            picker.Time = TimeSpan.Parse(time.Trim(), CultureInfo.InvariantCulture);
            Unfocus();
        });

        /// <summary>Drags the nearest pan-gesture element (in, or around, x; anywhere when x is empty) right across its parent; else turns a carousel page.</summary>
        public static void Slide(string x) => Do(() =>
        {
            Unfocus();
            View pan = null;
            for (Element e = string.IsNullOrWhiteSpace(x) ? FrontChain().LastOrDefault() : Need(x).Element; e != null && pan == null; e = e.Parent is Application ? null : e.Parent)
            {
                pan = FindPan(e);
            }

            if (pan == null)
            {
                CarouselPage carousel = FrontChain().OfType<CarouselPage>().LastOrDefault();
                int next = carousel == null ? -1 : carousel.Children.IndexOf(carousel.CurrentPage) + 1;
                if (carousel == null || next >= carousel.Children.Count) throw Fail("nothing slides there");
                carousel.CurrentPage = carousel.Children[next];
                return;
            }

            IPanGestureController pans = pan.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            double width = pan.Parent is VisualElement parent && parent.Width > 0 ? parent.Width : pan.Width > 0 ? pan.Width : ScreenBounds.Width;
            int id = ++gestureId;
            pans.SendPanStarted(pan, id);
            for (int step = 1; step <= 5; step++) pans.SendPan(pan, width * step / 5, 0, id);
            pans.SendPanCompleted(pan, id);
        });

        /// <summary>The back key: cancels an alert, else closes the open menu, else asks the page in front (a modal pops, a navigation page pops).</summary>
        public static void Back() => Do(() =>
        {
            FlyoutPage flyout = FrontChain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented);
            Unfocus();
            if (OpenAlert != null) CancelAlert(OpenAlert);
            else if (flyout != null) flyout.IsPresented = false;
            else if (App != null && !Root(App).SendBackButtonPressed()) note = "(back: nothing to go back to; a phone would send the app to the background)";
        });

        /// <summary>The menu (hamburger) button: opens or closes the flyout.</summary>
        public static void Menu() => Do(() =>
        {
            FlyoutPage flyout = FrontChain().OfType<FlyoutPage>().LastOrDefault() ?? throw Fail("this screen has no menu");
            Unfocus();
            flyout.IsPresented = !flyout.IsPresented;
        });

        /// <summary>Accepts the open alert or prompt (a one-button alert: its only button).</summary>
        public static void Ok() => Do(() =>
        {
            Alert alert = OpenAlert ?? throw Fail("no alert is open");
            if (alert.Kind == "sheet") throw Fail("pick one of: " + string.Join(", ", alert.AllButtons));
            if (alert.Kind == "prompt") Answer(alert, alert.Accept, alert.Text);
            else Answer(alert, alert.Accept ?? alert.Cancel, alert.Accept != null);
        });

        public static void Cancel() => Do(() => CancelAlert(OpenAlert ?? throw Fail("no alert is open")));

        internal static void OpenUri(Uri uri)
        {
            lock (openedUris) openedUris.Add(uri);
            Log.WriteLine("[phone] open " + uri);
        }

        /// <summary>Marks an element as shown by the platform (so it measures, and a page's alerts reach the phone).</summary>
        internal static void Enable(VisualElement element)
        {
            if (element.IsPlatformEnabled) return;
            element.FocusChangeRequested += OnFocusChangeRequested;
            if (element is NavigationPage navigation) ((INavigationPageController)navigation).PopRequested += (sender, args) => args.Task = Transition();
            element.IsPlatformEnabled = true;
        }

        /// <summary>As a navigation renderer does, a popped page leaves the stack once its transition ends (here: the next turn of the main thread), not at once.</summary>
        private static async System.Threading.Tasks.Task<bool> Transition()
        {
            await System.Threading.Tasks.Task.Yield();
            return true;
        }

        /// <summary>Pages from the top of the modal stack (or MainPage) down to the one in front.</summary>
        internal static List<Page> FrontChain()
        {
            var chain = new List<Page>();
            for (Page page = App == null ? null : Root(App); page != null; page = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (page as IPageContainer<Page>)?.CurrentPage)
            {
                chain.Add(page);
            }

            return chain;
        }

        private static MainThread Ready() => main ?? throw Fail("Call Phone.Init() or Phone.Start() first.");

        private static Exception Fail(string message) => new InvalidOperationException(message);

        private static void Do(Action action)
        {
            try { Ready().Invoke(() => { action(); return 0; }); }
            finally { WaitIdle(); }
        }

        private static Node Need(string x)
        {
            Node node = Screen.Find(x, out int matches);
            if (node == null) throw Fail(matches > 0 ? "only " + matches + " things show \"" + x + "\"" : "nothing on the screen is \"" + x + "\"");
            if (matches > 1 && !x.EndsWith("]", StringComparison.Ordinal)) note = "(" + matches + " matches for \"" + x + "\": took the first; \"" + x + "[2]\" is the next)";
            return node;
        }

        private static void TapElement(Element element, string x)
        {
            Unfocus();
            if (element is MenuItem item)
            {
                if (!item.IsEnabled) throw Fail("\"" + x + "\" is disabled");
                ((IMenuItemController)item).Activate();
                return;
            }

            if (element is Span span)
            {
                foreach (TapGestureRecognizer tap in span.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(span.Parent?.Parent as View);
                return;
            }

            for (Element e = element; e != null && !(e is Page); e = e.Parent)
            {
                e = Cover(e) ?? e;
                if (e is VisualElement v && !v.IsEnabled && (e is Button || e is ImageButton || e is InputView || e is Switch)) throw Fail("\"" + x + "\" is disabled");
                TapGestureRecognizer[] taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToArray() ?? new TapGestureRecognizer[0];
                switch (e)
                {
                    case Button button:
                        ((IButtonController)button).SendPressed();
                        ((IButtonController)button).SendReleased();
                        ((IButtonController)button).SendClicked();
                        return;
                    case ImageButton imageButton:
                        imageButton.SendPressed();
                        imageButton.SendReleased();
                        imageButton.SendClicked();
                        return;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return;
                    case CheckBox box:
                        box.IsChecked = !box.IsChecked;
                        return;
                    case InputView input:
                        Focus(input);
                        return;
                    case View view when taps.Length > 0:
                        foreach (TapGestureRecognizer tap in taps.Where(t => t.NumberOfTapsRequired <= 1).DefaultIfEmpty(taps[0])) tap.SendTapped(view);
                        return;
                    case Cell cell when cell.Parent is ListView list:
                        Tuple<int, int> row = Screen.Rows.TryGetValue(cell, out Tuple<int, int> known) ? known : Tuple.Create(-1, list.TemplatedItems.IndexOf(cell));
                        if (row.Item1 >= 0) list.NotifyRowTapped(row.Item1, row.Item2, cell);
                        else list.NotifyRowTapped(row.Item2, cell);
                        return;
                    case Cell cell when cell.Parent is TableView table:
                        ((ITableViewController)table).Model.RowSelected(cell);
                        return;
                    case View view when view.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None:
                        if (items.SelectionMode == SelectionMode.Single) items.SelectedItem = view.BindingContext;
                        else if (!items.SelectedItems.Remove(view.BindingContext)) items.SelectedItems.Add(view.BindingContext);
                        return;
                }
            }

            throw Fail("nothing happens when \"" + x + "\" is tapped");
        }

        /// <summary>A visible, enabled later sibling with a tap gesture over the middle of a view that has none: on a phone the finger lands on it.</summary>
        private static View Cover(Element e)
        {
            if (!(e is View view) || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || view.Width <= 0 || !(view.Parent is Layout<View> layout)) return null;
            Point middle = view.Bounds.Center;
            return layout.Children.Skip(layout.Children.IndexOf(view) + 1).LastOrDefault(c => c.IsVisible && c.IsEnabled && c.Bounds.Contains(middle) && c.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        private static View FindPan(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) return null;
            if (e is View view && view.GestureRecognizers.OfType<PanGestureRecognizer>().Any()) return view;
            return ((IElementController)e).LogicalChildren.Select(FindPan).FirstOrDefault(v => v != null);
        }

        /// <summary>The index of the item equal to <paramref name="wanted"/> (exact, any case, then a part of it), or -1.</summary>
        private static int Match(IList<string> items, string wanted)
        {
            wanted = (wanted ?? string.Empty).Trim();
            var tests = new Func<string, bool>[]
            {
                s => s == wanted,
                s => string.Equals(s?.Trim(), wanted, StringComparison.OrdinalIgnoreCase),
                s => wanted.Length > 0 && s != null && s.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            foreach (Func<string, bool> test in tests)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (test(items[i])) return i;
                }
            }

            return -1;
        }

        private static void Show(Alert alert)
        {
            lock (Open)
            {
                Shown.Add(alert);
                Open.Add(alert);
            }

            AlertShown?.Invoke(alert);
        }

        private static void Press(Alert alert, string button)
        {
            List<string> buttons = alert.AllButtons.ToList();
            int index = Match(buttons, button);
            if (index < 0) throw Fail("an alert is open; its buttons: " + string.Join(", ", buttons));
            if (buttons[index] == alert.Accept && alert.Kind != "sheet") Answer(alert, alert.Accept, alert.Kind == "alert" ? (object)true : alert.Text);
            else if (buttons[index] == alert.Cancel) CancelAlert(alert);
            else Answer(alert, buttons[index], buttons[index]);
        }

        private static void CancelAlert(Alert alert) => Answer(alert, alert.Cancel, alert.Kind == "alert" ? (object)false : alert.Kind == "sheet" ? alert.Cancel : null);

        private static void Answer(Alert alert, string button, object result)
        {
            lock (Open)
            {
                Open.Remove(alert);
                alert.IsOpen = false;
                alert.Answer = button;
            }

            alert.Complete(result);
        }

        private static void Focus(VisualElement element)
        {
            if (focused == element) return;
            Unfocus();
            focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        private static void Unfocus()
        {
            VisualElement element = focused;
            focused = null;
            if (element != null) ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        private static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            if (args.Focus) Focus((VisualElement)sender);
            else if (focused == sender) Unfocus();
            args.Result = true;
        }

        private static void OnTreeChanged(object sender, EventArgs e) => treeDirty = true;

        private static Page Root(Application app) => app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;

        /// <summary>After each piece of main-thread work: enable new elements, lay out the pages in front, and send
        /// Appearing/Disappearing to the pages that came to or left the front (MainPage, modal stack, flyout Detail, navigation stack).</summary>
        private static void Refresh()
        {
            Application app = App;
            for (int round = 0; app != null && App == app && round < 10; round++)
            {
                if (app.MainPage != lastMainPage)
                {
                    // A new MainPage replaces the whole screen, modal pages too, as on Android.
                    lastMainPage = app.MainPage;
                    for (int i = app.NavigationProxy.ModalStack.Count; i > 0; i--) app.NavigationProxy.PopModalAsync(false);
                    treeDirty = true;
                }

                if (treeDirty)
                {
                    treeDirty = false;
                    foreach (Page root in new[] { app.MainPage }.Concat(app.NavigationProxy.ModalStack).Where(p => p != null).ToList()) EnableTree(root);
                }

                var front = new List<Page>();
                foreach (Page root in ModalHidesPagesBelow ? new[] { Root(app) } : new[] { app.MainPage }.Concat(app.NavigationProxy.ModalStack)) Expand(root, front);
                front.ForEach(LayOut);
                if (front.SequenceEqual(Appeared)) return;
                List<Page> gone = Appeared.Where(p => !front.Contains(p)).Reverse().ToList();
                List<Page> come = front.Where(p => !Appeared.Contains(p)).ToList();
                Appeared.Clear();
                Appeared.AddRange(front);
                gone.ForEach(p => p.SendDisappearing());
                come.ForEach(p => { Log.WriteLine($"[phone] {p.GetType().Name} \"{p.Title}\" appears"); p.SendAppearing(); });
            }
        }

        /// <summary>The pages on screen under a page: a flyout page's Flyout and Detail, a navigation/multi page's current page.</summary>
        private static void Expand(Page page, List<Page> pages)
        {
            if (page == null) return;
            pages.Add(page);
            if (page is FlyoutPage flyout) Expand(flyout.Flyout, pages);
            Expand(page is FlyoutPage f ? f.Detail : (page as IPageContainer<Page>)?.CurrentPage, pages);
        }

        private static void LayOut(Page page)
        {
            if (page is FlyoutPage flyout)
            {
                ((IFlyoutPageController)flyout).FlyoutBounds = FlyoutBounds;
                ((IFlyoutPageController)flyout).DetailBounds = ScreenBounds;
            }

            Rectangle bounds = page.Parent is FlyoutPage parent && parent.Flyout == page ? FlyoutBounds : ScreenBounds;
            if (page.Bounds != bounds) page.Layout(bounds);
        }

        private static void EnableTree(Element element)
        {
            if (element is VisualElement visual) Enable(visual);
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList()) EnableTree(child);
        }

        /// <summary>Leaves the current app: its pages disappear and its open alerts are dropped.</summary>
        private static void Close()
        {
            if (App == null) return;
            App.DescendantAdded -= OnTreeChanged;
            App.ModalPushed -= OnTreeChanged;
            App = null;
            focused = null;
            Enumerable.Reverse(Appeared).ToList().ForEach(p => p.SendDisappearing());
            Appeared.Clear();
            lock (Open) Open.Clear();
        }

        private static void ReportError(Exception e)
        {
            lock (errors) errors.Add(e);
            Log.WriteLine("[phone] unhandled exception on the main thread: " + e);
            UnhandledException?.Invoke(e);
        }
    }
}
