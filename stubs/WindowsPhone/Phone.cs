// Stand-in for the Windows Phone device itself: it launches the app, hands it the user's commands and answers, and says what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace WindowsPhone
{
    public class Phone
    {
        internal static Phone Current;
        private readonly string home;
        private readonly TextReader input;
        private readonly TextWriter output;
        private bool closed;
        private PhotoChooserTask chooser;
        internal ContextMenu Menu;

        // home holds Pictures/, Pictures/Saved Pictures/ and the Start screen
        public Phone(string home, TextReader input, TextWriter output)
        {
            this.home = home;
            this.input = input;
            this.output = output;
        }

        internal string Pictures
        {
            get { return Path.Combine(home, "Pictures"); }
        }

        // launches the app as the phone does, at /MainPage.xaml or at a tile's or the photo hub's uri, then reads one command a line
        public void Run(Assembly app, string uri)
        {
            Current = this;
            Directory.CreateDirectory(Path.Combine(Pictures, "Saved Pictures"));
            ShellTile.Load(Path.Combine(home, "Start"));
            IsolatedStorageSettings.Reset();
            Dispatcher.UIThread = new Dispatcher();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.CreateDirectory("Shared/ShellContent");
            Guard(() =>
            {
                Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.RaiseLaunching();
                PhoneApplicationFrame.Current.Navigate(new Uri(uri ?? "/MainPage.xaml", UriKind.Relative));
            });
            string line;
            while (!closed && (line = input.ReadLine()) != null)
                Guard(() => Execute(line.Trim()));
            if (!closed)
                Close();
        }

        internal void Print(string text)
        {
            output.WriteLine(text);
        }

        // an exception that escapes the app goes to UnhandledException; unless handled, the app closes
        private void Guard(Action action)
        {
            try
            {
                action();
                Dispatcher.UIThread.Run();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException ? e.InnerException : e;
                if (!Application.Current.RaiseUnhandledException(inner))
                {
                    closed = true;
                    Print("the app closed (" + inner.GetType().Name + ")");
                }
            }
        }

        // as on the phone, the settings are saved when the app closes
        private void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            closed = true;
            Print("the app closed");
        }

        private void Execute(string line)
        {
            string[] words = line.Split(' ');
            string arg = line.Substring(words[0].Length).Trim();
            var frame = PhoneApplicationFrame.Current;
            switch (words[0])
            {
                case "show":
                    Show();
                    break;
                case "tap":
                    MenuItem item = Menu == null ? null : Menu.Items.Cast<MenuItem>().FirstOrDefault(i => (string)i.Header == arg);
                    Menu = null;
                    if (item != null)
                        item.RaiseTap();
                    else
                        Touch(arg, e => e.RaiseTap());
                    break;
                case "doubletap":
                    Touch(arg, e => e.RaiseDoubleTap());
                    break;
                case "hold":
                    Touch(arg, e => e.RaiseHold());
                    break;
                case "pinch":
                    double scale = Number(words[2]);
                    Touch(words[1], e => e.RaiseManipulation(new Point(scale, scale), new Point(0, 0)));
                    break;
                case "drag":
                    Touch(words[1], e => e.RaiseManipulation(new Point(0, 0), new Point(Number(words[2]), Number(words[3]))));
                    break;
                case "select":
                    Touch(words[1], e => ((ListBox)e).SelectedIndex = int.Parse(words[2]));
                    break;
                case "type":
                    Touch(words[1], e => ((TextBox)e).Text = arg.Substring(words[1].Length).Trim());
                    break;
                case "choose":
                case "cancel":
                    if (chooser == null)
                    {
                        Print("no chooser is open");
                        break;
                    }
                    string picture = Path.Combine(Pictures, arg);
                    if (words[0] == "choose" && !File.Exists(picture))
                    {
                        Print("no picture " + arg);
                        break;
                    }
                    PhotoChooserTask task = chooser;
                    chooser = null;
                    task.RaiseCompleted(words[0] == "cancel" ? new PhotoResult { TaskResult = TaskResult.Cancel }
                        : new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(picture)) });
                    break;
                case "wait":
                    Dispatcher.UIThread.Wait(TimeSpan.FromSeconds(Number(arg)));
                    break;
                case "back":
                    if (frame.CanGoBack)
                        frame.GoBack();
                    else
                        Close();
                    break;
                case "tiles":
                    foreach (ShellTile tile in ShellTile.ActiveTiles)
                        Print(string.Format("tile {0} title=\"{1}\" backtitle=\"{2}\" background={3} backbackground={4}", tile.NavigationUri, tile.Data.Title, tile.Data.BackTitle, tile.Data.BackgroundImage, tile.Data.BackBackgroundImage));
                    break;
                case "quit":
                    Close();
                    break;
                default:
                    Print("unknown command: " + line);
                    break;
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        // a gesture reaches an element of the page unless it, or one that holds it, is disabled or not hit-test visible
        private void Touch(string name, Action<FrameworkElement> gesture)
        {
            var element = ((FrameworkElement)PhoneApplicationFrame.Current.Content).FindName(name) as FrameworkElement;
            if (element == null)
            {
                Print("no element " + name);
                return;
            }
            for (FrameworkElement e = element; e != null; e = e.Parent)
            {
                if ((e is Control && !((Control)e).IsEnabled) || !e.IsHitTestVisible)
                {
                    Print(name + " is refused: " + (e.Name ?? e.GetType().Name) + (e.IsHitTestVisible ? " is disabled" : " is not hit-test visible"));
                    return;
                }
            }
            gesture(element);
        }

        internal MessageBoxResult ShowMessage(string caption, string text, bool cancel)
        {
            Print("message box: " + caption.Trim());
            foreach (string l in text.Split('\n'))
                Print("  " + l.Trim());
            // A box without Cancel returns OK at once without reading any input, unlike a box on
            // the phone, which stays open until the user dismisses it.
            if (!cancel)
                return MessageBoxResult.OK;
            Print("  (ok or cancel)");
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "ok" || line == "cancel")
                    return line == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
                if (line == "show")
                    Show();
                else
                    Print("a message box is open: ok or cancel");
            }
            return MessageBoxResult.Cancel;
        }

        internal void OpenChooser(PhotoChooserTask task)
        {
            chooser = task;
            Print("photo chooser: " + string.Join(", ", Directory.GetFiles(Pictures).Select(Path.GetFileName).OrderBy(f => f)) + " (choose NAME or cancel)");
        }

        #region show

        private void Show()
        {
            var page = (FrameworkElement)PhoneApplicationFrame.Current.Content;
            Print("page " + page.GetType().Name);
            Describe(page, "");
            if (Menu != null)
                Print("context menu: " + string.Join(" | ", Menu.Items.Cast<MenuItem>().Select(i => i.Header)));
        }

        // a line per named element; a user control's own names follow it
        private void Describe(FrameworkElement scope, string prefix)
        {
            foreach (KeyValuePair<string, object> named in scope.NameScope)
            {
                Print(prefix + named.Key + " " + named.Value.GetType().Name + State(named.Value));
                var inner = named.Value as FrameworkElement;
                if (inner != null && inner != scope && inner.NameScope != null)
                    Describe(inner, prefix + named.Key + ".");
            }
        }

        private static string State(object o)
        {
            var s = new List<string>();
            var element = o as UIElement;
            if (element != null)
                s.Add("visible=" + Flag(element.Visibility == Visibility.Visible) + " hit=" + Flag(element.IsHitTestVisible) + " opacity=" + Number(element.Opacity) + State(element.RenderTransform));
            if (o is Control)
                s.Add("enabled=" + Flag(((Control)o).IsEnabled));
            if (o is TextBlock)
                s.Add("text=\"" + ((TextBlock)o).Text + "\"" + Color(" foreground=", ((TextBlock)o).Foreground));
            if (o is TextBox)
                s.Add("text=\"" + ((TextBox)o).Text + "\"");
            if (o is ContentControl && ((ContentControl)o).Content is string)
                s.Add("content=\"" + ((ContentControl)o).Content + "\"");
            if (o is ToggleSwitch)
                s.Add("checked=" + Flag(((ToggleSwitch)o).IsChecked == true));
            if (o is RadioButton)
                s.Add("checked=" + Flag(((RadioButton)o).IsChecked == true));
            if (o is ListBox)
            {
                var list = (ListBox)o;
                IEnumerable<object> items = (list.ItemsSource ?? list.Items).Cast<object>();
                s.Add("selected=" + list.SelectedIndex + " items=\"" + string.Join("|", items.Select(i => list.DisplayMemberPath == null ? i : i.GetType().GetProperty(list.DisplayMemberPath).GetValue(i))) + "\"");
            }
            if (o is Panel || o is Border)
                s.Add(Color("background=", o is Panel ? ((Panel)o).Background : ((Border)o).Background));
            if (o is Image)
            {
                var source = ((Image)o).Source as BitmapSource;
                s.Add("source=" + (source == null || source.PixelWidth == 0 ? "none" : source.PixelWidth + "x" + source.PixelHeight));
            }
            if (o is CompositeTransform)
            {
                var t = (CompositeTransform)o;
                s.Add("scale=" + Number(t.ScaleX) + "," + Number(t.ScaleY) + " translate=" + Number(t.TranslateX) + "," + Number(t.TranslateY) + " rotation=" + Number(t.Rotation));
            }
            return string.Concat(s.Where(p => p != "").Select(p => " " + p));
        }

        private static string Flag(bool value)
        {
            return value ? "true" : "false";
        }

        private static string Number(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string Color(string key, Brush brush)
        {
            var solid = brush as SolidColorBrush;
            return solid == null ? "" : string.Format("{0}#{1:X2}{2:X2}{3:X2}{4:X2}", key, solid.Color.A, solid.Color.R, solid.Color.G, solid.Color.B);
        }

        #endregion
    }
}
