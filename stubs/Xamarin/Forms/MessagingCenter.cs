// Stands in for Xamarin.Forms' MessagingCenter and Device. Seam: BeginInvokeOnMainThread runs the action at
// once on the calling thread: the host has one page thread, and this keeps the order of what the app does
// the order of the calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public static class MessagingCenter
    {
        private static readonly List<Subscription> subscriptions = new List<Subscription>();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            lock (subscriptions)
            {
                subscriptions.Add(new Subscription(typeof(TSender), message, source, sender => callback((TSender)sender)));
            }
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            List<Subscription> matching;
            lock (subscriptions)
            {
                matching = subscriptions.Where(s => s.SenderType == typeof(TSender) && s.Message == message && (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
            }
            foreach (Subscription subscription in matching)
            {
                subscription.Callback(sender);
            }
        }

        private class Subscription
        {
            public Subscription(Type senderType, string message, object source, Action<object> callback)
            {
                SenderType = senderType;
                Message = message;
                Source = source;
                Callback = callback;
            }

            public Type SenderType { get; }
            public string Message { get; }
            public object Source { get; }
            public Action<object> Callback { get; }
        }
    }

    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }
}
