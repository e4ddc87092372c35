// Stands in for Xamarin.Forms' DependencyService: the types named by [assembly: Dependency(typeof(X))] in the
// loaded assemblies (in load order) are the registrations; Get<T>() gives the one global instance of the first
// registered type assignable to T (NewInstance: a new one each time), or null when none is. A constructor
// may Get other dependencies while it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        internal Type Implementor { get; }
    }

    /// <summary>
    /// Registrations come only from Dependency attributes. This stub has no Register&lt;T&gt;(),
    /// which Xamarin.Forms' DependencyService has.
    /// </summary>
    public static class DependencyService
    {
        private static readonly object sync = new object();
        private static readonly HashSet<Assembly> scannedAssemblies = new HashSet<Assembly>();
        private static readonly List<Type> registeredTypes = new List<Type>();
        private static readonly Dictionary<Type, object> globalInstances = new Dictionary<Type, object>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (sync)
            {
                Type type = FindRegisteredType(typeof(T));
                if (type == null)
                {
                    return null;
                }
                if (fetchTarget == DependencyFetchTarget.NewInstance)
                {
                    return (T)Activator.CreateInstance(type);
                }
                if (!globalInstances.TryGetValue(type, out object instance))
                {
                    instance = Activator.CreateInstance(type);
                    globalInstances[type] = instance;
                }
                return (T)instance;
            }
        }

        private static Type FindRegisteredType(Type wanted)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (scannedAssemblies.Add(assembly) && !assembly.IsDynamic)
                {
                    registeredTypes.AddRange(assembly.GetCustomAttributes<DependencyAttribute>().Select(attribute => attribute.Implementor));
                }
            }
            return registeredTypes.FirstOrDefault(type => wanted.IsAssignableFrom(type));
        }
    }
}
