/*
 * Keeps a list of listeners for one source object and passes that source to each listener when
 * Notify runs. Subscribe ignores a listener already in the list and Unsubscribe ignores one that
 * is absent, each logging a warning, so every listener appears at most once and is called once per
 * Notify.
 */
using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Log;

namespace ElbeNo.Pattern
{
    public class Observer
    {
        private readonly object source;
        private readonly List<IObserverListener> observers = new List<IObserverListener>();

        public Observer(object source)
        {
            this.source = source;
        }

        public void Subscribe(IObserverListener observer)
        {
            if (observers.Contains(observer))
            {
                Logging.LogWarning(this, "Error: The class " + observer.GetType().FullName + ", tried to subscribe a second time.");
                return;
            }
            observers.Add(observer);
        }

        public void Unsubscribe(IObserverListener observer)
        {
            if (!observers.Contains(observer))
            {
                Logging.LogWarning(this, "The class " + observer.GetType().FullName + ", tried to unsubscribe, but never subscribe. Check it!");
                return;
            }
            observers.Remove(observer);
        }

        public void Notify()
        {
            // Listeners must not subscribe or unsubscribe while Notify is running, because
            // changing a List during foreach makes the enumerator throw.
            foreach (IObserverListener observer in observers)
            {
                observer.ObserverChanged(source);
            }
        }
    }
}
