// Stand-in for the System.Windows surface of the Windows Phone 7.1 runtime (Silverlight), which
// cannot be had here: the members that StorageAnalyzer and its XAML use, and no more.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public Application()
        {
            Current = this;
            // Only PhoneDisabledBrush is put in Resources here; on the phone
            // Application.Current.Resources also holds the other theme resources, such as
            // PhoneAccentBrush.
            Resources = new ResourceDictionary();
            // The dark theme's brush for disabled content.
            Resources["PhoneDisabledBrush"] = new SolidColorBrush(Color.FromArgb(0x66, 0xFF, 0xFF, 0xFF));
            Host = new SilverlightHost();
            ApplicationLifetimeObjects = new List<object>();
        }

        public ResourceDictionary Resources { get; private set; }
        public SilverlightHost Host { get; private set; }
        public List<object> ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator.OriginalString);
        }

        internal bool OnUnhandledException(Exception exception)
        {
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = exception };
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
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Deployment
    {
        static readonly Deployment current = new Deployment();
        public static Deployment Current { get { return current; } }

        readonly Dispatcher dispatcher = new Dispatcher();
        public Dispatcher Dispatcher { get { return dispatcher; } }
    }

    public static class MessageBox
    {
        // The phone shows it over the page; here it goes to the phone's output.
        public static void Show(string messageBoxText)
        {
            Console.WriteLine("MessageBox: " + messageBoxText);
        }
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DataTemplate
    {
        internal Xml.Linq.XElement Content;
        internal object Root;

        public DependencyObject LoadContent()
        {
            return (DependencyObject)XamlLoader.Create(Content, Root);
        }
    }

    public class DependencyObject
    {
        internal readonly Dictionary<string, Binding> Bindings = new Dictionary<string, Binding>();
        string applying;

        /// <summary>
        /// A value set from code replaces the property's binding; one set by the binding keeps it.
        /// </summary>
        internal void ClearBinding(string property)
        {
            if (applying != property)
                Bindings.Remove(property);
        }

        internal void ApplyBinding(string property, object value)
        {
            applying = property;
            try
            {
                GetType().GetProperty(property).SetValue(this, value);
            }
            finally
            {
                applying = null;
            }
        }
    }

    public class UIElement : DependencyObject
    {
        Visibility visibility;
        public Visibility Visibility
        {
            get { return visibility; }
            set { ClearBinding("Visibility"); visibility = value; }
        }

        public event EventHandler<GestureEventArgs> Tap;

        internal void OnTap()
        {
            if (Tap != null)
                Tap(this, new GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool hasDataContext;
        bool isEnabled = true;

        public FrameworkElement()
        {
            Resources = new ResourceDictionary();
        }

        public string Name { get; set; }
        public ResourceDictionary Resources { get; private set; }
        public FrameworkElement Parent { get; private set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { ClearBinding("IsEnabled"); isEnabled = value; }
        }

        /// <summary>
        /// Inherited from the parent until set here.
        /// </summary>
        public object DataContext
        {
            get { return hasDataContext ? dataContext : Parent == null ? null : Parent.DataContext; }
            set
            {
                dataContext = value;
                hasDataContext = true;
                Refresh();
            }
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Enumerable.Empty<FrameworkElement>(); }
        }

        internal void Adopt(object child)
        {
            FrameworkElement element = child as FrameworkElement;
            if (element != null)
            {
                element.Parent = this;
                element.Refresh();
            }
        }

        /// <summary>
        /// Moves the bindings to a new data context, here and in the children that inherit it.
        /// </summary>
        internal void Refresh()
        {
            foreach (Binding binding in Bindings.Values.ToList())
                binding.Attach();
            foreach (FrameworkElement child in LogicalChildren)
                if (!child.hasDataContext)
                    child.Refresh();
        }

        internal void SetBinding(string property, Binding binding)
        {
            binding.Target = this;
            binding.Property = property;
            Bindings[property] = binding;
            binding.Attach();
        }

        /// <summary>
        /// Searches the whole logical tree here, ListBox item containers included, and returns the
        /// first match depth first; Silverlight's FindName keeps to the namescope and does not
        /// reach into data templates.
        /// </summary>
        public object FindName(string name)
        {
            if (Name == name)
                return this;
            foreach (FrameworkElement child in LogicalChildren)
            {
                object found = child.FindName(name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The queue of the phone's one UI thread.
    /// </summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        internal Thread Thread;

        /// <summary>
        /// Returns nothing here, where Silverlight returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == Thread;
        }

        /// <summary>
        /// Runs at once on the UI thread, else queues for it.
        /// </summary>
        internal void Run(Action a)
        {
            if (CheckAccess())
                a();
            else
                BeginInvoke(a);
        }

        internal int Pending
        {
            get { return queue.Count; }
        }

        internal Action Take()
        {
            return queue.Take();
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// One-way: follows the data context's INotifyPropertyChanged for its path, or "" for all.
    /// </summary>
    public class Binding
    {
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        internal FrameworkElement Target;
        internal string Property;
        object source;

        internal void Attach()
        {
            object context = Target.DataContext;
            if (context != source)
            {
                if (source is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)source).PropertyChanged -= SourceChanged;
                source = context;
                if (source is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)source).PropertyChanged += SourceChanged;
                Update();
            }
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change raised from another thread is queued for the UI thread here; Silverlight
            // throws an invalid cross-thread access when a bound source changes off the UI thread.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == Path)
                Deployment.Current.Dispatcher.Run(Update);
        }

        void Update()
        {
            Binding current;
            if (!Target.Bindings.TryGetValue(Property, out current) || current != this)
            {
                // Replaced by a value set from code.
                if (source is INotifyPropertyChanged)
                    ((INotifyPropertyChanged)source).PropertyChanged -= SourceChanged;
                return;
            }
            if (source == null)
                return;
            Type type = Target.GetType().GetProperty(Property).PropertyType;
            // Path is one property name here, with no dotted paths or indexers, and a name the
            // source lacks throws instead of leaving the target unset as Silverlight does.
            object value = string.IsNullOrEmpty(Path) ? source : source.GetType().GetProperty(Path).GetValue(source);
            if (Converter != null)
                value = Converter.Convert(value, type, null, CultureInfo.CurrentCulture);
            if (type == typeof(string) && value != null)
                value = value.ToString();
            Target.ApplyBinding(Property, value);
        }
    }
}

namespace System.Windows.Media
{
    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color White
        {
            get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); }
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Navigation
{
    using Microsoft.Phone.Controls;

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public bool Handled { get; set; }
        public Uri Uri { get; set; }
    }

    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }
}

// Namespaces that the app's files name in usings, with nothing in them that it calls.
namespace System.Windows.Ink { internal class Namespace { } }
namespace System.Windows.Media.Animation { internal class Namespace { } }
namespace System.Windows.Controls.Primitives { internal class Namespace { } }
namespace System.Windows.Resources { internal class Namespace { } }
namespace Microsoft.Phone.Tasks { internal class Namespace { } }
namespace Microsoft.Phone.Info { internal class Namespace { } }
