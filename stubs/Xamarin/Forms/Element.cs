// Stands in for Xamarin.Forms' element tree: Element (Parent, BindingContext inherited from the parent,
// bindings kept up to date through INotifyPropertyChanged), View, Grid, the ContentProperty attribute and
// the x:Name scope that the XAML loader (Xaml.cs) fills and FindByName reads.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public class Element
    {
        private Element parent;
        private object bindingContext;
        private readonly List<Binding> bindings = new List<Binding>();

        internal readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();

        public Element Parent
        {
            get { return parent; }
            set { parent = value; ApplyBindings(); }
        }

        public object BindingContext
        {
            get { return bindingContext ?? parent?.BindingContext; }
            set { bindingContext = value; ApplyBindings(); }
        }

        protected virtual IEnumerable<Element> LogicalChildren
        {
            get { return Enumerable.Empty<Element>(); }
        }

        internal void SetBinding(PropertyInfo property, string path)
        {
            Binding binding = new Binding(this, property, path);
            bindings.Add(binding);
            binding.Apply(BindingContext);
        }

        private void ApplyBindings()
        {
            foreach (Binding binding in bindings)
            {
                binding.Apply(BindingContext);
            }
            foreach (Element child in LogicalChildren.ToList())
            {
                if (child != null && child.bindingContext == null)
                {
                    child.ApplyBindings();
                }
            }
        }

        // {Binding Path}: the target property follows the source's property while the source is the binding context.
        private class Binding
        {
            private readonly Element target;
            private readonly PropertyInfo property;
            private readonly string path;
            private object source;

            public Binding(Element target, PropertyInfo property, string path)
            {
                this.target = target;
                this.property = property;
                this.path = path;
            }

            public void Apply(object context)
            {
                if (!ReferenceEquals(source, context))
                {
                    if (source is INotifyPropertyChanged oldSource)
                    {
                        oldSource.PropertyChanged -= OnSourcePropertyChanged;
                    }
                    source = context;
                    if (source is INotifyPropertyChanged newSource)
                    {
                        newSource.PropertyChanged += OnSourcePropertyChanged;
                    }
                }
                // Only a single property name is looked up here, so a dotted or indexed path finds
                // nothing and leaves the target unchanged, while Xamarin.Forms bindings follow
                // dotted and indexer paths.
                PropertyInfo sourceProperty = source?.GetType().GetProperty(path);
                if (sourceProperty != null)
                {
                    property.SetValue(target, sourceProperty.GetValue(source));
                }
            }

            private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path)
                {
                    Apply(source);
                }
            }
        }
    }

    public class View : Element
    {
    }

    [ContentProperty("Children")]
    public class Grid : View
    {
        public Grid()
        {
            Children = new ElementCollection(this);
        }

        public IList<View> Children { get; }

        protected override IEnumerable<Element> LogicalChildren
        {
            get { return Children; }
        }

        private class ElementCollection : Collection<View>
        {
            private readonly Element owner;

            public ElementCollection(Element owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Only insertion sets Parent here: a child put in by replacement gets none, and a
            /// removed child keeps its Parent, while Xamarin.Forms clears the Parent of a child it
            /// removes.
            /// </summary>
            protected override void InsertItem(int index, View item)
            {
                base.InsertItem(index, item);
                item.Parent = owner;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return element.NameScope.TryGetValue(name, out object found) ? (T)found : default(T);
        }
    }
}
