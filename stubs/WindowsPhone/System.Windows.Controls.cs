// Stand-in for Windows Phone 8: System.Windows.Controls, plain: no templates, no layout pass; changes raise their events as in Silverlight.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            ((FrameworkElement)item).Parent = owner;
            // The parent is overwritten here, while Silverlight throws when the element already
            // has one. Replacing an item through the indexer leaves its Parent unset, and a
            // removed item keeps its Parent.
            base.InsertItem(index, item);
        }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; }

        public Control()
        {
            IsEnabled = true;
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public UIElementCollection Children { get; private set; }

        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.Cast<FrameworkElement>(); }
        }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Canvas : Panel { }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;
        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return child; }
            set
            {
                child = value;
                ((FrameworkElement)child).Parent = this;
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return child == null ? Enumerable.Empty<FrameworkElement>() : new[] { (FrameworkElement)child }; }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                if (content is FrameworkElement)
                    ((FrameworkElement)content).Parent = this;
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return content is FrameworkElement ? new[] { (FrameworkElement)content } : Enumerable.Empty<FrameworkElement>(); }
        }
    }

    public class UserControl : ContentControl { }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }

        // without a width, the source's pixel size
        public override double ActualWidth
        {
            get { return double.IsNaN(Width) && Source is BitmapSource ? ((BitmapSource)Source).PixelWidth : base.ActualWidth; }
        }

        public override double ActualHeight
        {
            get { return double.IsNaN(Height) && Source is BitmapSource ? ((BitmapSource)Source).PixelHeight : base.ActualHeight; }
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public Brush Foreground { get; set; }

        public TextBlock()
        {
            Text = "";
        }
    }

    public class TextBox : Control
    {
        private string text = "";
        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                    return;
                text = value;
                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs());
            }
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void RaiseTap()
        {
            base.RaiseTap();
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class RadioButton : ContentControl
    {
        private bool? isChecked = false;
        public event RoutedEventHandler Checked;

        // checking one unchecks the other radio buttons of its parent
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (value != true)
                    return;
                if (Parent != null)
                {
                    // Only siblings under the same parent form a group here, while Silverlight
                    // also groups by GroupName. The buttons unchecked here raise no event, since
                    // this stub has no Unchecked.
                    foreach (RadioButton other in Parent.LogicalChildren.OfType<RadioButton>().Where(r => r != this))
                        other.IsChecked = false;
                }
                if (Checked != null)
                    Checked(this, new RoutedEventArgs());
            }
        }

        internal override void RaiseTap()
        {
            base.RaiseTap();
            IsChecked = true;
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public List<object> Items { get; private set; }
        public IEnumerable ItemsSource { get; set; }
        public string DisplayMemberPath { get; set; }

        public ItemsControl()
        {
            Items = new List<object>();
        }
    }

    public class ListBox : ItemsControl
    {
        private int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                // The arguments carry no AddedItems or RemovedItems here, unlike Silverlight's
                // SelectionChangedEventArgs.
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex < 0 ? null : (ItemsSource ?? Items).Cast<object>().ElementAt(selectedIndex); }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
