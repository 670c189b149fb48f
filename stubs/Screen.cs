// Stand-in for the phone's screen on the Android platform stand-in: it shows the current page (top popup,
// modal or navigation page), makes the registered renderers for its elements, prints what the page says,
// answers alerts and time pickers from the device file, and takes the touches the host program is given.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Xamarin.Forms.Internals;
using AMotionEvent = Android.Views.MotionEvent;
using AMotionEventActions = Android.Views.MotionEventActions;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        static readonly Dictionary<Element, IVisualElementRenderer> renderers = new Dictionary<Element, IVisualElementRenderer>();
        static readonly HashSet<VisualElement> pickers = new HashSet<VisualElement>();
        static Page shown;

        public static Context Context { get; private set; }
        public static Application App { get; private set; }
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static void Load(Context context, Application application)
        {
            Context = context;
            App = application;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(Screen), Page.AlertSignalName);
            // The real Xamarin.Forms Android platform answers this alert signal by showing a
            // dialog and waiting for a tap. Here no dialog appears. The answer is no when the
            // alert has no Accept button. Otherwise it is the device file's alertAnswer flag, or
            // yes when that flag is absent. The choice is printed, and the result is set later on
            // the main loop.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Screen), Page.AlertSignalName, (page, alert) =>
            {
                var answer = alert.Accept != null && (Devices.DeviceFile.Flag("alertAnswer") ?? true);
                Console.WriteLine("ALERT " + alert.Title + ": " + alert.Message + " -> " + (answer ? alert.Accept : alert.Cancel));
                MainLoop.Post(() => alert.SetResult(answer));
            });
            shown = null;
            application.SendStart();
            Refresh();
        }

        /// <summary>The page on the screen.</summary>
        public static Page Shown
        {
            get
            {
                var popups = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                    return popups.Last();
                var main = App?.MainPage;
                if (main == null)
                    return null;
                if (main.Navigation.ModalStack.Count > 0)
                    main = main.Navigation.ModalStack.Last();
                while (true)
                {
                    if (main is MasterDetailPage md)
                        main = md.IsPresented ? md.Master : md.Detail;
                    else if (main is NavigationPage nav)
                        main = nav.CurrentPage;
                    else
                        return main;
                }
            }
        }

        static IEnumerable<Element> Tree(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var e in Tree(child))
                    yield return e;
        }

        /// <summary>Sends Appearing and Disappearing when the shown page changes and keeps a renderer for each of its elements that has one registered.</summary>
        public static void Refresh()
        {
            var page = Shown;
            if (page != shown)
            {
                var old = shown;
                shown = page;
                old?.SendDisappearing();
                page?.SendAppearing();
            }
            var elements = page == null ? new List<Element>() : Tree(page).ToList();
            foreach (var gone in renderers.Keys.Except(elements).ToList())
            {
                renderers[gone].Dispose();
                renderers.Remove(gone);
            }
            foreach (var element in elements.OfType<VisualElement>())
            {
                element.IsPlatformEnabled = true;
                if (element is TimePicker && pickers.Add(element))
                    ((IVisualElementController)element).FocusChangeRequested += OnFocusRequested;
                if (renderers.ContainsKey(element))
                    continue;
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element);
                if (renderer == null)
                    continue;
                renderers[element] = renderer;
                renderer.SetElement(element);
            }
        }

        /// <summary>
        /// The real time picker renderer opens a dialog when the picker takes focus; this handler
        /// opens nothing. It grants focus only when the device file holds a pickerTime. It then
        /// prints that text, parses it as a TimeSpan and sets it as the picker's time on the main
        /// loop.
        /// </summary>
        static void OnFocusRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var picked = Devices.DeviceFile.Text("pickerTime");
            args.Result = args.Focus && picked != null;
            if (!args.Result)
                return;
            Console.WriteLine("TIME PICKER -> " + picked);
            MainLoop.Post(() => ((TimePicker)sender).Time = TimeSpan.Parse(picked));
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var r) ? r : null;

        static bool Visible(Element e) => !(e is VisualElement v) || v.IsVisible && (e.Parent == null || Visible(e.Parent));

        static string TextOf(object o) => o?.GetType().GetProperty("Text")?.GetValue(o) as string;

        static IEnumerable<string> Rows(ListView list) =>
            list.TemplatedItems.Cast<Cell>().Select(cell => cell is ViewCell vc
                ? string.Join(" ", Tree(vc.View).Where(Visible).Select(TextOf).Where(t => !string.IsNullOrEmpty(t)))
                : TextOf(cell));

        /// <summary>What the shown page says, a line an element.</summary>
        public static string Describe()
        {
            var page = Shown;
            if (page == null)
                return "(no page)";
            var lines = new List<string> { "== " + (page.Title ?? page.GetType().Name) };
            if (page.ToolbarItems.Count > 0)
                lines.Add(string.Join(" ", page.ToolbarItems.Select(t => "[" + t.Text + "]")));
            foreach (var e in Tree(page).Where(Visible))
            {
                switch (e)
                {
                    case Label l when !string.IsNullOrEmpty(l.Text): lines.Add(l.Text); break;
                    case Button b when !string.IsNullOrEmpty(b.Text): lines.Add("[" + b.Text + "]"); break;
                    case Entry en: lines.Add((en.Placeholder ?? "entry") + ": " + en.Text); break;
                    case Switch s: lines.Add("switch " + (s.IsToggled ? "on" : "off")); break;
                    case Picker p: lines.Add("picker: " + p.SelectedItem); break;
                    case Image i when i.Source is FileImageSource f: lines.Add("image: " + System.IO.Path.GetFileName(f.File)); break;
                    case Maps.Map m: lines.AddRange(m.Pins.Select(pin => "pin " + pin.Label + " " + pin.Position.Latitude + "," + pin.Position.Longitude)); break;
                    case ListView list: lines.AddRange(Rows(list).Select(r => "- " + r)); break;
                }
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>The shown page's element named so (x:Name), else the first one whose text it is.</summary>
        public static Element Find(string key)
        {
            var page = Shown;
            var named = NameScope.GetNameScope(page) != null ? page.FindByName(key) as Element : null;
            return named ?? Tree(page).Where(Visible).FirstOrDefault(e => TextOf(e) == key)
                ?? throw new ArgumentException("Nothing on the screen is called " + key);
        }

        /// <summary>A tap: on a toolbar item, a list row, a button, or whatever a button lies over.</summary>
        public static void Tap(string key)
        {
            var page = Shown;
            var item = page.ToolbarItems.FirstOrDefault(t => t.Text == key);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            foreach (var list in Tree(page).OfType<ListView>().Where(Visible))
            {
                var index = Rows(list).ToList().IndexOf(key);
                if (index >= 0)
                {
                    ((IListViewController)list).NotifyRowTapped(index, (Cell)list.TemplatedItems[index]);
                    return;
                }
            }
            for (var e = Find(key); e != null; e = e.Parent)
            {
                var button = e as Button ?? (e as Layout)?.Children.OfType<Button>().LastOrDefault();
                if (button != null)
                {
                    ((IButtonController)button).SendClicked();
                    return;
                }
            }
            throw new ArgumentException(key + " cannot be tapped");
        }

        /// <summary>Opens the menu of a master-detail page.</summary>
        public static void Menu() => ((MasterDetailPage)App.MainPage).IsPresented = true;

        public static void Back()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            else
                Shown.Navigation.PopAsync();
        }

        public static void Type(string key, string text) => ((InputView)Find(key)).Text = text;

        public static void Toggle(string key, bool on) => ((Switch)Find(key)).IsToggled = on;

        /// <summary>Picks an item of a picker through its renderer's native spinner.</summary>
        public static void Pick(string key, string text)
        {
            var picker = (Picker)Find(key);
            var spinner = (GetRenderer(picker) as ViewRenderer<Picker, global::Android.Widget.Spinner>)?.Control
                ?? throw new InvalidOperationException("The picker has no spinner");
            spinner.SetSelection(spinner.Adapter.Items.IndexOf(text));
        }

        /// <summary>A finger held on the element (on a list, on that row) for the given time, then lifted.</summary>
        public static void Press(string key, int milliseconds, int row = 0)
        {
            var view = GetRenderer((VisualElement)Find(key))?.View ?? throw new InvalidOperationException(key + " has no renderer");
            float y = row * global::Android.Widget.ListView.RowHeight + global::Android.Widget.ListView.RowHeight / 2;
            var down = Environment.TickCount64;
            view.DispatchTouchEvent(AMotionEvent.Obtain(down, down, AMotionEventActions.Down, 10, y));
            MainLoop.Run(milliseconds);
            view.DispatchTouchEvent(AMotionEvent.Obtain(down, Environment.TickCount64, AMotionEventActions.Up, 10, y));
        }

        /// <summary>A broadcast from the Bluetooth stack about the device with that address.</summary>
        public static void Bluetooth(string action, string address) =>
            Context.SendBroadcast(new Intent(action).PutExtra(global::Android.Bluetooth.BluetoothDevice.ExtraDevice, new global::Android.Bluetooth.BluetoothDevice { Address = address }));
    }
}
