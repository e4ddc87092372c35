// Stands in for Xamarin.Forms.Xaml: the XamlCompilation attribute and the loader behind a XAML page's
// InitializeComponent. LoadFromXaml(view, typeof(Page)) reads the manifest resource named
// "<full name of the page type>.xaml" from the page's assembly and builds it on the view: elements of the
// Forms namespace and of clr-namespace: namespaces, x:Name (for FindByName), property elements
// (ContentPage.BindingContext), content properties, attribute values (text, numbers, bools, enums) and
// {Binding Path}.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Compile
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Module | AttributeTargets.Assembly)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        private const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            string resourceName = callingType.FullName + ".xaml";
            XDocument document;
            using (Stream stream = callingType.Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No XAML resource " + resourceName + " in " + callingType.Assembly.GetName().Name);
                }
                document = XDocument.Load(stream);
            }
            Element root = (Element)(object)view;
            Fill(root, root, document.Root, callingType.Assembly);
            return view;
        }

        private static void Fill(Element root, object target, XElement element, Assembly localAssembly)
        {
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (attribute.Name.LocalName == "Name")
                    {
                        root.NameScope[attribute.Value] = target;
                    }
                    continue;
                }
                SetAttribute(target, attribute.Name.LocalName, attribute.Value);
            }

            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot >= 0)
                {
                    object value = Create(root, child.Elements().Single(), localAssembly);
                    GetProperty(target, child.Name.LocalName.Substring(dot + 1)).SetValue(target, value);
                }
                else
                {
                    object value = Create(root, child, localAssembly);
                    ContentPropertyAttribute contentProperty = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                    PropertyInfo property = GetProperty(target, contentProperty?.Name ?? "Content");
                    if (property.GetValue(target) is IList list && !property.CanWrite)
                    {
                        list.Add(value);
                    }
                    else
                    {
                        property.SetValue(target, value);
                    }
                }
            }
        }

        private static object Create(Element root, XElement element, Assembly localAssembly)
        {
            object created = Activator.CreateInstance(ResolveType(element.Name, localAssembly));
            Fill(root, created, element, localAssembly);
            return created;
        }

        private static Type ResolveType(XName name, Assembly localAssembly)
        {
            string ns = name.NamespaceName;
            Type type = null;
            if (ns == FormsNamespace)
            {
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
            }
            else if (ns.StartsWith("clr-namespace:"))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                string typeName = parts[0] + "." + name.LocalName;
                string assemblyPart = parts.FirstOrDefault(p => p.StartsWith("assembly="));
                type = assemblyPart == null
                    ? localAssembly.GetType(typeName)
                    : Type.GetType(typeName + ", " + assemblyPart.Substring("assembly=".Length), false)
                        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            }
            return type ?? throw new InvalidOperationException("XAML: type " + name + " not found");
        }

        private static PropertyInfo GetProperty(object target, string name)
        {
            // A missing property here, or a missing type in ResolveType, throws
            // InvalidOperationException in this stub, whereas the Xamarin.Forms XAML loader throws
            // XamlParseException with the line and position.
            return target.GetType().GetProperty(name) ?? throw new InvalidOperationException("XAML: " + target.GetType().Name + " has no property " + name);
        }

        private static void SetAttribute(object target, string name, string text)
        {
            PropertyInfo property = GetProperty(target, name);
            string trimmed = text.Trim();
            // Only a path is taken from the binding, so "{Binding Name, Mode=TwoWay}" gives the
            // path "Name, Mode=TwoWay", whereas Xamarin.Forms reads Mode, Converter and the other
            // arguments. Other markup extensions, such as {StaticResource}, are not read and go to
            // the conversion below as plain text.
            if (trimmed.StartsWith("{Binding") && trimmed.EndsWith("}"))
            {
                string path = trimmed.Substring("{Binding".Length, trimmed.Length - "{Binding".Length - 1).Trim();
                if (path.StartsWith("Path="))
                {
                    path = path.Substring("Path=".Length).Trim();
                }
                ((Element)target).SetBinding(property, path);
                return;
            }
            // Values are converted only as enums or through Convert.ChangeType, so a value such as
            // BackgroundColor="Red" or Margin="10" throws here, whereas Xamarin.Forms converts
            // these through the TypeConverter of the property's type.
            object value = property.PropertyType.IsEnum
                ? Enum.Parse(property.PropertyType, text)
                : Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
            property.SetValue(target, value);
        }
    }
}
