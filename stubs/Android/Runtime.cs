// Stands in for Xamarin.Android's Android.Runtime: IJavaObject, JavaCast, the [GeneratedEnum] marker and
// ResourceIdManager (which the head's Resource class calls before it hands out its ids).
using System;

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        // The object as the Java interface or class it is; an InvalidCastException when it is not.
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        // Would renumber the ids of resources that come from library projects; the head has none, so the ids
        // of its Resource class keep their values.
        public static void UpdateIdValues()
        {
        }
    }
}
