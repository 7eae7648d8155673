// Stand-in for Windows Phone 8: System.Windows (application, elements, resources, bindings, message box), plain CLR properties.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; private set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary(null);
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        // true when a handler has handled it
        internal bool RaiseUnhandledException(Exception exception)
        {
            var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
            if (UnhandledException != null)
                UnhandledException(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class SilverlightHost
    {
        public Settings Settings { get; private set; }

        public SilverlightHost()
        {
            Settings = new Settings();
        }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UIThread; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; }
        public bool IsHitTestVisible { get; set; }
        public Transform RenderTransform { get; set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<GestureEventArgs> Hold;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;

        public UIElement()
        {
            Opacity = 1;
            IsHitTestVisible = true;
        }

        /// <summary>
        /// Arrange and UpdateLayout do nothing here, and with no layout ActualWidth and
        /// ActualHeight come from Width and Height alone.
        /// </summary>
        public void Arrange(Rect finalRect) { }

        public void UpdateLayout() { }

        #region gestures the phone hands on

        /// <summary>
        /// The gesture reaches only this element's handlers, while on the phone Tap and the other
        /// gestures also bubble up to the parents.
        /// </summary>
        internal virtual void RaiseTap()
        {
            if (Tap != null)
                Tap(this, new GestureEventArgs());
        }

        internal void RaiseDoubleTap()
        {
            if (DoubleTap != null)
                DoubleTap(this, new GestureEventArgs());
        }

        internal void RaiseHold()
        {
            if (Hold != null)
                Hold(this, new GestureEventArgs());
        }

        /// <summary>
        /// One manipulation here is a Started event and a single Delta with the given values.
        /// ManipulationCompleted, which the phone raises at the end, does not exist in this stub.
        /// </summary>
        internal void RaiseManipulation(Point scale, Point translation)
        {
            if (ManipulationStarted != null)
                ManipulationStarted(this, new ManipulationStartedEventArgs());
            if (ManipulationDelta != null)
                ManipulationDelta(this, new ManipulationDeltaEventArgs { DeltaManipulation = new Input.ManipulationDelta { Scale = scale, Translation = translation } });
        }

        #endregion
    }

    public class FrameworkElement : UIElement
    {
        private ResourceDictionary resources;
        private object dataContext;
        private bool loaded;
        internal Dictionary<string, object> NameScope;
        internal readonly List<Binding> Bindings = new List<Binding>();

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public XmlLanguage Language { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public event RoutedEventHandler Loaded;

        public FrameworkElement()
        {
            Width = Height = double.NaN;
        }

        public virtual double ActualWidth
        {
            get { return double.IsNaN(Width) ? 0 : Width; }
        }

        public virtual double ActualHeight
        {
            get { return double.IsNaN(Height) ? 0 : Height; }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary(this)); }
        }

        public object DataContext
        {
            get { return dataContext; }
            set
            {
                dataContext = value;
                foreach (FrameworkElement element in Descendants())
                {
                    foreach (Binding binding in element.Bindings)
                        binding.Update();
                }
            }
        }

        public object FindName(string name)
        {
            object found;
            if (NameScope != null && NameScope.TryGetValue(name, out found))
                return found;
            return Parent == null ? null : Parent.FindName(name);
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        internal IEnumerable<FrameworkElement> Descendants()
        {
            yield return this;
            foreach (FrameworkElement child in LogicalChildren)
            {
                foreach (FrameworkElement element in child.Descendants())
                    yield return element;
            }
        }

        internal object OwnResource(object key)
        {
            object value = null;
            if (resources != null)
                resources.Items.TryGetValue(key, out value);
            return value;
        }

        // raised once, after the frame has shown the page
        internal void RaiseLoaded()
        {
            // Later calls return here, while Silverlight raises Loaded again whenever the element
            // re-enters the visual tree, as when a page is navigated back to.
            if (loaded)
                return;
            loaded = true;
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs());
        }
    }

    // {Binding Path}: the target property follows the path on the inherited DataContext
    internal class Binding
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly string path;
        private object source;

        internal Binding(FrameworkElement target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = path;
        }

        internal void Update()
        {
            object context = null;
            for (FrameworkElement e = target; e != null && context == null; e = e.Parent)
                context = e.DataContext;
            if (context != source)
            {
                if (source is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)source).PropertyChanged -= SourceChanged;
                source = context;
                if (source is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)source).PropertyChanged += SourceChanged;
            }
            // This binding is one-way and uses reflection, so a path the source has no property
            // for throws here, whereas Silverlight lets a failed binding pass without an
            // exception.
            if (source != null)
                property.SetValue(target, source.GetType().GetProperty(path).GetValue(source));
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path)
                Update();
        }
    }

    public class ResourceDictionary
    {
        // the phone's dark theme
        private static readonly Dictionary<object, object> Theme = new Dictionary<object, object>
        {
            { "PhoneLightThemeVisibility", Visibility.Collapsed },
            { "PhoneForegroundColor", Colors.White },
            { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
            { "PhoneBackgroundBrush", new SolidColorBrush(Colors.Black) },
            { "PhoneSubtleBrush", new SolidColorBrush(new Color(0x99, 0xFF, 0xFF, 0xFF)) },
            { "PhoneAccentBrush", new SolidColorBrush(new Color(0xFF, 0x1B, 0xA1, 0xE2)) },
        };
        internal readonly Dictionary<object, object> Items = new Dictionary<object, object>();
        private readonly FrameworkElement owner;

        internal ResourceDictionary(FrameworkElement owner)
        {
            this.owner = owner;
        }

        public void Add(object key, object value)
        {
            Items.Add(key, value);
        }

        // own resources, the ancestors', the application's, then the theme's
        public object this[object key]
        {
            // Silverlight's indexer looks in its own dictionary only, while this one also falls
            // back to the ancestors, the application and the theme, and gives null where all of
            // them miss.
            get
            {
                object value;
                if (Items.TryGetValue(key, out value))
                    return value;
                for (FrameworkElement e = owner == null ? null : owner.Parent; e != null; e = e.Parent)
                {
                    if ((value = e.OwnResource(key)) != null)
                        return value;
                }
                if (owner != null && Application.Current != null && Application.Current.Resources.Items.TryGetValue(key, out value))
                    return value;
                Theme.TryGetValue(key, out value);
                return value;
            }
            set { Items[key] = value; }
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch,
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }
    }

    public struct Rect
    {
        public double X, Y, Width, Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;

        public Thickness(double uniformLength)
        {
            Left = Top = Right = Bottom = uniformLength;
        }
    }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum MessageBoxButton
    {
        OK,
        OKCancel,
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return WindowsPhone.Phone.Current.ShowMessage(caption, messageBoxText, button == MessageBoxButton.OKCancel);
        }
    }
}

namespace System.Windows.Markup
{
    public sealed class XmlLanguage
    {
        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            // The tag is ignored here, so the returned language carries none of it, unlike
            // Silverlight's, whose IetfLanguageTag keeps it.
            return new XmlLanguage();
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; private set; }

        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }

    public class ManipulationStartedEventArgs : RoutedEventArgs { }

    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
    }

    public class ManipulationDelta
    {
        public Point Scale { get; internal set; }
        public Point Translation { get; internal set; }
    }
}

namespace System.Windows.Threading
{
    // the one UI thread: queued calls run after each input, timers tick while the phone waits
    public class Dispatcher
    {
        internal static Dispatcher UIThread = new Dispatcher();
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal TimeSpan Now;

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        internal void Run()
        {
            while (queue.Count > 0)
                queue.Dequeue()();
        }

        internal void Wait(TimeSpan span)
        {
            TimeSpan end = Now + span;
            DispatcherTimer next;
            // Time here is the dispatcher's own Now, which moves only when the phone waits. Each
            // due timer ticks in order, and the calls it queues run before the next timer, where
            // Silverlight's timers follow the wall clock.
            while ((next = Timers.OrderBy(t => t.Due).FirstOrDefault()) != null && next.Due <= end)
            {
                Now = next.Due;
                next.Due = Now + next.Interval;
                next.RaiseTick();
                Run();
            }
            Now = end;
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.UIThread.Now + Interval;
            if (!Dispatcher.UIThread.Timers.Contains(this))
                Dispatcher.UIThread.Timers.Add(this);
        }

        public void Stop()
        {
            Dispatcher.UIThread.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode
    {
        New,
        Back,
    }

    public class NavigationEventArgs : EventArgs
    {
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }

        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }
    }

    public class NavigationFailedEventArgs : EventArgs { }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; private set; }

        internal NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }
    }
}
