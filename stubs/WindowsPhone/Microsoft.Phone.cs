// Stand-in for Windows Phone 8: Microsoft.Phone (pages, frame, toolkit controls, shell, launchers, licence), the XNA media library and location.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Current;
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        // the page is the x:Class of the app's XAML at that path; the query becomes its NavigationContext
        public bool Navigate(Uri source)
        {
            // Navigation here is finished before Navigate returns, with Navigated and the page's
            // OnNavigatedTo already raised. On the phone it is asynchronous, and a page that
            // cannot be found raises NavigationFailed, which this stub never raises.
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            var app = Application.Current.GetType().Assembly;
            string cls;
            using (Stream xaml = app.GetManifestResourceStream(parts[0].TrimStart('/')))
                cls = (string)XElement.Load(xaml).Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(cls));
            page.NavigationContext = new NavigationContext(parts.Length < 2 ? new Dictionary<string, string>() : parts[1].Split('&')
                .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length < 2 ? "" : Uri.UnescapeDataString(p[1])));
            var old = Content as PhoneApplicationPage;
            if (old != null)
            {
                old.OnNavigatedFrom(new NavigationEventArgs(page, source, NavigationMode.New));
                backStack.Push(old);
            }
            Show(page, source, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            var old = (PhoneApplicationPage)Content;
            PhoneApplicationPage page = backStack.Pop();
            old.OnNavigatedFrom(new NavigationEventArgs(page, null, NavigationMode.Back));
            Show(page, null, NavigationMode.Back);
        }

        private void Show(PhoneApplicationPage page, Uri source, NavigationMode mode)
        {
            Content = page;
            page.NavigationService = new NavigationService(this);
            var e = new NavigationEventArgs(page, source, mode);
            if (Navigated != null)
                Navigated(this, e);
            page.OnNavigatedTo(e);
            foreach (FrameworkElement element in page.Descendants().ToList())
                element.RaiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    public class ToggleSwitch : ContentControl
    {
        private bool? isChecked = false;
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                // A null value raises Unchecked here, while the toolkit's ToggleSwitch raises
                // Indeterminate for it.
                EventHandler<RoutedEventArgs> handler = value == true ? Checked : Unchecked;
                if (handler != null)
                    handler(this, new RoutedEventArgs());
            }
        }

        internal override void RaiseTap()
        {
            base.RaiseTap();
            IsChecked = IsChecked != true;
        }
    }

    public class ContextMenu : ItemsControl
    {
        public Rect RegionOfInterest { get; set; }

        // an open menu is the phone's until one of its items is tapped
        public bool IsOpen
        {
            get { return WindowsPhone.Phone.Current.Menu == this; }
            set { WindowsPhone.Phone.Current.Menu = value ? this : null; }
        }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub, which has internal raisers only
        /// for Launching and Closing.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public PhoneApplicationService()
        {
            Current = this;
        }

        internal void RaiseLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void RaiseClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }

    public class LaunchingEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled,
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public Uri BackgroundImage { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    // the Start screen: the app's primary tile and the secondary tiles it pinned, kept in the phone's folder
    public sealed class ShellTile
    {
        private static List<ShellTile> tiles;
        private static string file;
        public Uri NavigationUri { get; private set; }
        internal StandardTileData Data;

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return tiles; }
        }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            // A second tile with the same NavigationUri is simply added here, where the phone
            // throws InvalidOperationException. Tile data that is not StandardTileData fails the
            // cast, though the phone takes its other tile data types.
            tiles.Add(new ShellTile { NavigationUri = navigationUri, Data = (StandardTileData)initialData });
            Save();
        }

        public void Update(ShellTileData data)
        {
            // The whole data is replaced here, while the phone's Update leaves unchanged each
            // property that is null in data.
            Data = (StandardTileData)data;
            Save();
        }

        internal static void Load(string path)
        {
            file = path;
            tiles = new List<ShellTile> { new ShellTile { NavigationUri = new Uri("/", UriKind.Relative), Data = new StandardTileData() } };
            if (!File.Exists(file))
                return;
            foreach (string[] f in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(f => f[0] != "/"))
            {
                tiles.Add(new ShellTile { NavigationUri = new Uri(f[0], UriKind.Relative), Data = new StandardTileData
                {
                    Title = f[1], BackTitle = f[2], BackgroundImage = new Uri(f[3], UriKind.RelativeOrAbsolute), BackBackgroundImage = new Uri(f[4], UriKind.RelativeOrAbsolute)
                } });
            }
        }

        private static void Save()
        {
            File.WriteAllLines(file, tiles.Select(t => t.ToString()));
        }

        public override string ToString()
        {
            return string.Join("\t", NavigationUri, Data.Title, Data.BackTitle, Data.BackgroundImage, Data.BackBackgroundImage);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    // the launchers: the phone says what it opens
    public class EmailComposeTask
    {
        /// <summary>
        /// This launcher and each one below only print what they would open through the phone, so
        /// the app is not left as it is when a real launcher opens.
        /// </summary>
        public void Show() { WindowsPhone.Phone.Current.Print("opens e-mail"); }
    }

    public class SmsComposeTask
    {
        public void Show() { WindowsPhone.Phone.Current.Print("opens SMS"); }
    }

    public class ShareStatusTask
    {
        public void Show() { WindowsPhone.Phone.Current.Print("opens share status"); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show() { WindowsPhone.Phone.Current.Print("opens the web browser " + Uri); }
    }

    public class BingMapsTask
    {
        public System.Device.Location.GeoCoordinate Center { get; set; }
        public double ZoomLevel { get; set; }

        public void Show() { WindowsPhone.Phone.Current.Print(string.Format(System.Globalization.CultureInfo.InvariantCulture, "opens maps at {0}, {1} zoom {2}", Center.Latitude, Center.Longitude, ZoomLevel)); }
    }

    public class MarketplaceHubTask
    {
        public void Show() { WindowsPhone.Phone.Current.Print("opens the marketplace hub"); }
    }

    public class MarketplaceDetailTask
    {
        public void Show() { WindowsPhone.Phone.Current.Print("opens the marketplace detail"); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { WindowsPhone.Phone.Current.Print("opens the marketplace review"); }
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }

        public void Show() { WindowsPhone.Phone.Current.Print("opens the marketplace search \"" + SearchTerms + "\""); }
    }

    public enum ConnectionSettingsType
    {
        WiFi,
        Bluetooth,
        Cellular,
        AirplaneMode,
    }

    public class ConnectionSettingsTask
    {
        public ConnectionSettingsType ConnectionSettingsType { get; set; }

        public void Show() { WindowsPhone.Phone.Current.Print("opens the connection settings " + ConnectionSettingsType); }
    }

    public enum TaskResult
    {
        None,
        OK,
        Cancel,
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    // the phone's chooser completes it with a picture of its Pictures folder, or cancels it
    public class PhotoChooserTask
    {
        public bool ShowCamera { get; set; }
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            WindowsPhone.Phone.Current.OpenChooser(this);
        }

        internal void RaiseCompleted(PhotoResult result)
        {
            if (Completed != null)
                Completed(this, result);
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // the app is not bought on this phone; only a test's own call sets Bought
    public sealed class LicenseInformation
    {
        internal static bool Bought;

        public bool IsTrial()
        {
            return !Bought;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    // the phone's Pictures folder
    public sealed class MediaLibrary : IDisposable
    {
        public Picture GetPictureFromToken(string token)
        {
            return new Picture(Path.Combine(WindowsPhone.Phone.Current.Pictures, token));
        }

        public Picture SavePicture(string name, byte[] imageBuffer)
        {
            string path = Path.Combine(WindowsPhone.Phone.Current.Pictures, "Saved Pictures", name.TrimStart('/'));
            File.WriteAllBytes(path, imageBuffer);
            return new Picture(path);
        }

        public void Dispose() { }
    }

    public sealed class Picture
    {
        private readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(path));
        }
    }
}

namespace System.Device.Location
{
    public class GeoCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
