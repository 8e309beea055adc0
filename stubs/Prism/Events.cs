// Stand-in for Prism.Events (Prism is not served by the package registry here): an event aggregator
// with one event object per type, and PubSubEvent<T> calling its subscribers on the publisher's
// thread, the UI thread or a pool thread, holding them weakly unless asked to keep them alive.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary>
    /// Each event type gets one shared object, made on first GetEvent with the context that was
    /// current when the aggregator was made. Publish copies live subscribers under the lock, then
    /// calls them outside it.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        // The UI thread's context, captured when the aggregator is made.
        private readonly SynchronizationContext _syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                EventBase existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType { SynchronizationContext = _syncContext };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    /// <summary>
    /// This token is empty, whereas Prism's token is disposable and unsubscribes on Dispose; this
    /// stub offers no way to unsubscribe.
    /// </summary>
    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        public SynchronizationContext SynchronizationContext { get; set; }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private class Subscription
        {
            public Action<TPayload> Strong;
            public WeakReference Target;
            public MethodInfo Method;
            public ThreadOption ThreadOption;
            public SubscriptionToken Token;

            // Null once a weakly held subscriber has been collected.
            public Action<TPayload> GetAction()
            {
                if (Strong != null)
                    return Strong;
                object target = Target.Target;
                if (target == null)
                    return null;
                return (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, Method);
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            var subscription = new Subscription { ThreadOption = threadOption, Token = new SubscriptionToken() };
            // A static method has no target to hold weakly.
            if (keepSubscriberReferenceAlive || action.Target == null)
            {
                subscription.Strong = action;
            }
            else
            {
                subscription.Target = new WeakReference(action.Target);
                subscription.Method = action.Method;
            }
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        public virtual void Publish(TPayload payload)
        {
            var calls = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Strong == null && !s.Target.IsAlive);
                foreach (var subscription in _subscriptions)
                {
                    var action = subscription.GetAction();
                    if (action != null)
                        calls.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, subscription.ThreadOption));
                }
            }
            foreach (var call in calls)
            {
                Action<TPayload> action = call.Key;
                switch (call.Value)
                {
                    case ThreadOption.UIThread:
                        // With no captured context, a UIThread subscriber runs on the publisher's
                        // thread here; Prism instead refuses such a subscription with
                        // InvalidOperationException.
                        if (SynchronizationContext != null)
                            SynchronizationContext.Post(o => action(payload), null);
                        else
                            action(payload);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }
    }
}
