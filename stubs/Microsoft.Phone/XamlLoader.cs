// Stand-in for the XAML loading of the Windows Phone 7.1 runtime, which cannot be had here: builds
// the elements of the presentation and clr-namespace xmlns, sets attributes as property values,
// events, {Binding} and {StaticResource}, and puts children into Children, Content or Items.
// Layout-only attributes and property elements that the stand-in controls lack are left out.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows
{
    internal static class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Component = ";component/";

        static XElement Read(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path.TrimStart('/')))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML at " + path);
                return XElement.Load(stream);
            }
        }

        /// <summary>
        /// Fills a component from its XAML, "/Assembly;component/Path.xaml".
        /// </summary>
        internal static void Load(object component, string uri)
        {
            int at = uri.IndexOf(Component);
            string name = uri.Substring(1, at - 1);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == name);
            Fill(component, Read(assembly, uri.Substring(at + Component.Length)), component);
        }

        /// <summary>
        /// Creates the page of a navigation URI, "/Path.xaml", as its x:Class names it.
        /// </summary>
        internal static object CreatePage(Assembly assembly, string uri)
        {
            XElement xaml = Read(assembly, uri);
            return Activator.CreateInstance(assembly.GetType((string)xaml.Attribute(Xaml + "Class"), true));
        }

        internal static object Create(XElement element, object root)
        {
            return Build(element, root, o => { });
        }

        static object Build(XElement element, object root, Action<object> attach)
        {
            object o = Activator.CreateInstance(TypeOf(element.Name, root));
            attach(o);
            DataTemplate template = o as DataTemplate;
            if (template != null)
            {
                template.Content = element.Elements().First();
                template.Root = root;
            }
            else
                Fill(o, element, root);
            return o;
        }

        static Type TypeOf(XName name, object root)
        {
            string ns = name.NamespaceName;
            if (ns == Presentation)
                return typeof(XamlLoader).Assembly.GetTypes().First(t => t.IsPublic && t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            // clr-namespace:NAMESPACE[;assembly=ASSEMBLY]
            string[] parts = ns.Substring("clr-namespace:".Length).Split(";assembly=");
            Assembly assembly = parts.Length == 1 ? root.GetType().Assembly : AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[1]);
            return assembly.GetType(parts[0] + "." + name.LocalName, true);
        }

        static void Fill(object o, XElement element, object root)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                string name = attribute.Name.LocalName;
                // Attached properties such as Grid.Row are skipped in this stub, while
                // Silverlight's XAML loader sets them on the element.
                if (attribute.IsNamespaceDeclaration || name.Contains('.'))
                    continue;
                if (attribute.Name.Namespace == Xaml)
                {
                    if (name == "Name")
                        ((FrameworkElement)o).Name = attribute.Value;
                    continue;
                }
                EventInfo e = o.GetType().GetEvent(name);
                if (e != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(o, handler.CreateDelegate(e.EventHandlerType, root));
                    continue;
                }
                PropertyInfo property = o.GetType().GetProperty(name);
                // An attribute that names no writable property is skipped here, where
                // Silverlight's loader fails with a XamlParseException.
                if (property == null || !property.CanWrite)
                    continue;
                object value = Value(attribute.Value, property.PropertyType, o);
                if (value is Binding)
                    ((FrameworkElement)o).SetBinding(name, (Binding)value);
                else
                    property.SetValue(o, value);
            }

            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    Build(child, root, c => AddChild(o, c));
                    continue;
                }
                PropertyInfo property = o.GetType().GetProperty(child.Name.LocalName.Substring(dot + 1));
                // A property element for a property the class lacks is skipped here, where
                // Silverlight throws a XamlParseException.
                if (property == null)
                    continue;
                object target = property.GetValue(o);
                foreach (XElement item in child.Elements())
                {
                    string key = (string)item.Attribute(Xaml + "Key");
                    Build(item, root, c =>
                    {
                        if (target is ResourceDictionary)
                            ((ResourceDictionary)target)[key] = c;
                        else if (target is IList)
                            ((IList)target).Add(c);
                        else
                            property.SetValue(o, c);
                    });
                }
            }
        }

        static void AddChild(object parent, object child)
        {
            if (parent is Panel)
                ((Panel)parent).Children.Add(child);
            else if (parent is Pivot)
                ((Pivot)parent).Items.Add(child);
            else
                ((ContentControl)parent).Content = child;
        }

        static object Value(string text, Type type, object at)
        {
            if (text.StartsWith("{"))
                return Extension(text.Substring(1, text.Length - 2).Trim(), at);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(object))
                return text;
            // Text becomes a value through Convert.ChangeType rather than Silverlight's type
            // converters, so only enums, Uri, object and the types Convert.ChangeType handles can
            // be set from an attribute.
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// {StaticResource KEY}, or {Binding [Path=]PATH[, Converter={StaticResource KEY}]}.
        /// </summary>
        static object Extension(string body, object at)
        {
            int space = body.IndexOf(' ');
            string kind = space < 0 ? body : body.Substring(0, space);
            string rest = space < 0 ? "" : body.Substring(space + 1);
            if (kind == "StaticResource")
                return Resource(rest.Trim(), at);

            Binding binding = new Binding();
            int depth = 0, start = 0;
            List<string> arguments = new List<string>();
            for (int i = 0; i <= rest.Length; i++)
            {
                if (i == rest.Length || (rest[i] == ',' && depth == 0))
                {
                    arguments.Add(rest.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (rest[i] == '{')
                    depth++;
                else if (rest[i] == '}')
                    depth--;
            }
            // Only Path and Converter are taken from a binding here; Silverlight's Binding markup
            // extension also accepts Mode, ElementName, Source, ConverterParameter and others.
            foreach (string argument in arguments.Where(a => a.Length > 0))
            {
                int equals = argument.IndexOf('=');
                if (equals < 0)
                    binding.Path = argument;
                else if (argument.StartsWith("Converter"))
                    binding.Converter = (IValueConverter)Value(argument.Substring(equals + 1).Trim(), typeof(object), at);
                else
                    binding.Path = argument.Substring(equals + 1).Trim();
            }
            return binding;
        }

        static object Resource(string key, object at)
        {
            for (FrameworkElement e = at as FrameworkElement; e != null; e = e.Parent)
                if (e.Resources.ContainsKey(key))
                    return e.Resources[key];
            return Application.Current.Resources[key];
        }
    }
}
