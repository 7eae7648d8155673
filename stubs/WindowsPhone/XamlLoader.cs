// Stand-in for Windows Phone 8: the XAML parser behind Application.LoadComponent, building a page's embedded XAML on its root by reflection.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Builds a page's embedded XAML onto its root by reflection, a much narrower parser than the
    /// one behind Windows Phone's Application.LoadComponent.
    /// </summary>
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // /Assembly;component/File.xaml: the component's embedded File.xaml
        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            using (Stream xaml = component.GetType().Assembly.GetManifestResourceStream(path.Substring(path.IndexOf(";component/") + 11)))
            {
                if (component is FrameworkElement)
                    ((FrameworkElement)component).NameScope = new Collections.Generic.Dictionary<string, object>();
                Fill(component, XElement.Load(xaml), component);
            }
        }

        private static Type TypeOf(XName name)
        {
            if (name.NamespaceName == Presentation)
                return typeof(XamlLoader).Assembly.GetTypes().First(t => t.IsPublic && t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            string type = name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type)).First(t => t != null);
        }

        private static void Fill(object obj, XElement element, object root)
        {
            var scope = root as FrameworkElement;
            foreach (XAttribute a in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name")
                {
                    if (obj is FrameworkElement)
                        ((FrameworkElement)obj).Name = a.Value;
                    scope.NameScope[a.Value] = obj;
                }
                if (a.Name.Namespace == X)
                    continue;
                // Storyboard.TargetName and the like: the element's own property of that name
                string name = a.Name.LocalName.Substring(a.Name.LocalName.IndexOf('.') + 1);
                EventInfo e = obj.GetType().GetEvent(name);
                if (e != null)
                {
                    e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, root, root.GetType().GetMethod(a.Value, Members)));
                    continue;
                }
                PropertyInfo p = obj.GetType().GetProperty(name, Members);
                string[] markup = a.Value.StartsWith("{") ? a.Value.Trim('{', '}').Split(' ') : null;
                if (markup != null && markup[0] == "Binding")
                    ((FrameworkElement)obj).Bindings.Add(new Binding((FrameworkElement)obj, p, markup[1]));
                else if (markup != null && markup[0] == "StaticResource")
                    p.SetValue(obj, obj is FrameworkElement ? ((FrameworkElement)obj).Resources[markup[1]] : Application.Current.Resources[markup[1]]);
                else
                    p.SetValue(obj, Convert(a.Value, p.PropertyType));
            }
            if (obj is Storyboard)
                ((Storyboard)obj).NameScope = scope;
            foreach (XElement child in element.Elements())
            {
                // a property element (Type.Property), or the content
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    foreach (XElement item in child.Elements())
                        Add(obj, child.Name.LocalName.Substring(dot + 1), item, root);
                }
                else
                {
                    Add(obj, obj.GetType().GetCustomAttribute<ContentPropertyAttribute>(true).Name, child, root);
                }
            }
        }

        // resources are filled first (their key may be their name), other children are joined to their parent first
        private static void Add(object obj, string property, XElement element, object root)
        {
            PropertyInfo p = obj.GetType().GetProperty(property);
            object child = Activator.CreateInstance(TypeOf(element.Name));
            object value = p.GetValue(obj);
            if (value is ResourceDictionary)
            {
                Fill(child, element, root);
                ((ResourceDictionary)value).Add((string)element.Attribute(X + "Key") ?? (string)element.Attribute(X + "Name"), child);
                return;
            }
            if (value is IList)
                ((IList)value).Add(child);
            else
                p.SetValue(obj, child);
            Fill(child, element, root);
        }

        private static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type == typeof(Brush))
                return new SolidColorBrush(ColorOf(value));
            if (type == typeof(Color))
                return ColorOf(value);
            // Only one uniform number is read here, while Windows Phone also accepts two or four
            // comma-separated values such as 1,2,3,4.
            if (type == typeof(Thickness))
                return new Thickness(double.Parse(value, CultureInfo.InvariantCulture));
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            if (type == typeof(object))
                return value;
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // a colour's name or #AARRGGBB
        private static Color ColorOf(string value)
        {
            if (!value.StartsWith("#"))
                return (Color)typeof(Colors).GetProperty(value).GetValue(null);
            // Only the eight-digit #AARRGGBB form is meant here, while Windows Phone also reads
            // #RRGGBB and treats it as opaque.
            uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber);
            return new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
