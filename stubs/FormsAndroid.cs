// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, not served): Forms.Init,
// the platform services with a main-thread loop, FormsAppCompatActivity, the renderer bases that the Droid
// and gesture renderers derive from, and Screen, which shows the current page: it makes the registered
// renderers for the shown page's elements, prints what the page says, answers alerts and pickers from the
// device file and passes on the touches that the host program is given.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AListView = Android.Widget.ListView;
using AButton = Android.Widget.Button;
using ATextView = Android.Widget.TextView;
using AMotionEvent = Android.Views.MotionEvent;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            LoadPackage();
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            DependencyService.Register<IDeserializer, Platform.Android.PropertiesDeserializer>();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute) });
            IsInitialized = true;
        }

        // Android loads every assembly of the package; here those beside the app are loaded so the Registrar sees them.
        static void LoadPackage()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.LoadFrom(file); } catch (BadImageFormatException) { }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The main thread: actions and timers run in due order on whichever thread calls Run.</summary>
    public static class MainLoop
    {
        static readonly object gate = new object();
        static readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
        static long seq;
        static readonly LoopContext context = new LoopContext();

        public static int ThreadId { get; private set; } = -1;

        public static void Post(Action action, TimeSpan delay = default)
        {
            lock (gate)
                queue.Add((DateTime.UtcNow + delay, seq++, action));
        }

        /// <summary>Runs the loop on this thread for the given time.</summary>
        public static void Run(int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            var previous = SynchronizationContext.Current;
            var previousThreadId = ThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            ThreadId = Environment.CurrentManagedThreadId;
            try
            {
                while (DateTime.UtcNow < end)
                {
                    Action next = null;
                    lock (gate)
                    {
                        var ready = queue.Where(q => q.due <= DateTime.UtcNow).OrderBy(q => q.due).ThenBy(q => q.seq).ToList();
                        if (ready.Count > 0)
                        {
                            queue.Remove(ready[0]);
                            next = ready[0].action;
                        }
                    }
                    if (next == null)
                    {
                        Thread.Sleep(2);
                        continue;
                    }
                    try { next(); }
                    catch (Exception e) { Console.Error.WriteLine("Unhandled on the main thread: " + e); }
                    Screen.Refresh();
                }
            }
            finally
            {
                ThreadId = previousThreadId;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    class LoopTicker : Ticker
    {
        bool enabled;
        protected override void EnableTimer()
        {
            enabled = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(); return enabled; });
        }
        protected override void DisableTimer() => enabled = false;
    }

    public class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != MainLoop.ThreadId;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme here is always Light, whatever the device is set to; Xamarin.Forms on Android
        /// reads the system's night mode instead.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public Ticker CreateTicker() => new LoopTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size == NamedSize.Large ? 22 : size == NamedSize.Medium ? 18 : size == NamedSize.Small ? 14 : size == NamedSize.Micro ? 10 : 16;
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// No stream is ever fetched here: the task always fails with NotSupportedException, where
        /// Xamarin.Forms downloads the URI over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromException<Stream>(new NotSupportedException("no network"));
        /// <summary>
        /// This throws at once, where Xamarin.Forms returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        /// <summary>
        /// The URI is only recorded in Screen.OpenedUris and printed, where Xamarin.Forms starts an
        /// Android view intent for it.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            Screen.OpenedUris.Add(uri);
            Console.WriteLine("OPEN " + uri);
        }
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainLoop.Post(() => { if (callback()) StartTimer(interval, callback); }, interval);
        }
        public void QuitApplication() { }
        /// <summary>
        /// Every view measures 0 by 0 here, while Xamarin.Forms measures the element's native
        /// Android view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>Keeps Application.Properties in the app's files folder, as a DataContractSerializer file.</summary>
    public class PropertiesDeserializer : IDeserializer
    {
        static string PathToStore => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(PathToStore))
                return Task.FromResult<IDictionary<string, object>>(null);
            using (var stream = File.OpenRead(PathToStore))
                return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathToStore));
            using (var stream = File.Create(PathToStore))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is always empty, so none of the system styles that Xamarin.Forms supplies
        /// on Android exist here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        /// <summary>What Android does when it starts the activity: the app's files folder (Personal) exists, then OnCreate.</summary>
        public void PerformCreate(Bundle bundle)
        {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            OnCreate(bundle);
        }

        protected void LoadApplication(Application application) => Screen.Load(this, application);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer() : base(Forms.Context) { }
        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    /// <summary>
    /// These renderers make no native control and ignore their element's property changes. The
    /// Xamarin.Forms ones build and update an Android view for the element.
    /// </summary>
    public class ButtonRenderer : ViewRenderer<Button, AButton> { }
    public class LabelRenderer : ViewRenderer<Label, ATextView> { }
    public class ImageRenderer : ViewRenderer<Image, AView> { }
    public class FrameRenderer : VisualElementRenderer<Frame> { }
    public class PageRenderer : VisualElementRenderer<Page> { }
    public class ProgressBarRenderer : ViewRenderer<ProgressBar, AView> { }
    public class SearchBarRenderer : ViewRenderer<SearchBar, AView> { }
    public class SliderRenderer : ViewRenderer<Slider, AView> { }
    public class StepperRenderer : ViewRenderer<Stepper, AView> { }
    public class SwitchRenderer : ViewRenderer<Switch, AView> { }
    public class TableViewRenderer : ViewRenderer<TableView, AView> { }

    /// <summary>Lays out one native row for each of the list's cells, through the cell's registered renderer.</summary>
    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            if (e.NewElement != null && Control == null)
                SetNativeControl(new AListView(Context));
            LayoutRows();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                LayoutRows();
        }

        void LayoutRows()
        {
            Control?.RemoveAllViews();
            if (Element == null)
                return;
            // Every cell gets its row at once, with no adapter or row recycling as in
            // Xamarin.Forms. A cell type with no registered renderer falls back to the plain
            // CellRenderer.
            foreach (Cell cell in Element.TemplatedItems)
                Control.AddView((Registrar.Registered.GetHandlerForObject<CellRenderer>(cell) ?? new CellRenderer()).GetCell(cell, null, Control, Context));
        }
    }

    public class AHorizontalScrollView : AViewGroup
    {
        public AHorizontalScrollView(Context context) : base(context) { }
    }

    public class ScrollViewRenderer : AViewGroup, IVisualElementRenderer
    {
        public ScrollViewRenderer() : base(Forms.Context) { }
        public VisualElement Element { get; private set; }
        public AView View => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
            // The content's view, inside a horizontal scroller when the ScrollView scrolls sideways.
            var content = new AViewGroup(Context);
            if (element is ScrollView scroll && scroll.Orientation == ScrollOrientation.Horizontal)
            {
                var horizontal = new AHorizontalScrollView(Context);
                horizontal.AddView(content);
                AddView(horizontal);
            }
            else
                AddView(content);
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) { }
    }

    /// <summary>The native view of one cell.</summary>
    public class CellView : AViewGroup
    {
        public CellView(Context context, Cell cell) : base(context) { Cell = cell; }
        public Cell Cell { get; }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context)
        {
            item.PropertyChanged += OnCellPropertyChanged;
            return GetCellCore(item, convertView, parent, context);
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) => new CellView(context, item);
        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args) { }
    }

    /// <summary>
    /// These renderers give the empty CellView of the base renderer above. The Xamarin.Forms ones
    /// build a view that shows the cell's text, image, entry, switch or own View.
    /// </summary>
    public class TextCellRenderer : CellRenderer { }
    public class ImageCellRenderer : TextCellRenderer { }
    public class EntryCellRenderer : CellRenderer { }
    public class SwitchCellRenderer : CellRenderer { }
    public class ViewCellRenderer : CellRenderer { }
}
