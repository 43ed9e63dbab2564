/*
 * Implements a small publish/subscribe messenger: code gets a message object by its type from a
 * shared Messenger, then subscribes delegates to it or publishes through it. Each message class
 * keeps its own set of subscribers, and there are three shapes: no payload, one payload or two
 * payloads. The Messenger creates one instance per message type on first request and returns it
 * from then on. That shared instance is what lets a publisher and its subscribers, each asking
 * separately, reach the same subscriber set.
 */
using System;
using System.Collections.Generic;

namespace Microscopic_Traffic_Simulator.ViewModels.Messages
{
    abstract class MessageBase
    {
    }

    abstract class ParameterizedMessage<TPayload> : MessageBase
    {
        /// <summary>
        /// Because this is a HashSet, subscribing an equal delegate twice registers it once.
        /// Unsubscribe removes only a delegate equal to the stored one, meaning the same method and
        /// the same target.
        /// </summary>
        HashSet<Action<TPayload>> subscribers = new HashSet<Action<TPayload>>();

        internal void Subscribe(Action<TPayload> subscriber)
        {
            subscribers.Add(subscriber);
        }

        internal void Unsubscribe(Action<TPayload> subscriber)
        {
            subscribers.Remove(subscriber);
        }

        internal void Publish(TPayload payload)
        {
            // Subscribers run synchronously on the publishing thread, in whatever order the set
            // enumerates them. The set must not change during enumeration, so a subscriber that
            // subscribes or unsubscribes while Publish runs makes the loop throw.
            foreach (var subscriber in subscribers)
                subscriber.Invoke(payload);
        }
    }

    abstract class Message : MessageBase
    {
        HashSet<Action> subscribers = new HashSet<Action>();

        internal void Subscribe(Action subscriber)
        {
            subscribers.Add(subscriber);
        }

        internal void Unsubscribe(Action subscriber)
        {
            subscribers.Remove(subscriber);
        }

        internal void Publish()
        {
            foreach (var subscriber in subscribers)
                subscriber.Invoke();
        }
    }

    abstract class ParameterizedMessage<TPayload, TPayload2> : MessageBase
    {
        HashSet<Action<TPayload, TPayload2>> subscribers = new HashSet<Action<TPayload, TPayload2>>();

        internal void Subscribe(Action<TPayload, TPayload2> subscriber)
        {
            subscribers.Add(subscriber);
        }

        internal void Unsubscribe(Action<TPayload, TPayload2> subscriber)
        {
            subscribers.Remove(subscriber);
        }

        internal void Publish(TPayload payload, TPayload2 payload2)
        {
            foreach (var subscriber in subscribers)
                subscriber.Invoke(payload, payload2);
        }
    }

    class Messenger
    {
        /// <summary>
        /// Keyed by the exact message type, so each subclass gets its own instance and its own
        /// subscribers.
        /// </summary>
        Dictionary<Type, MessageBase> messages = new Dictionary<Type, MessageBase>();

        public TMessage GetEvent<TMessage>() where TMessage : MessageBase
        {
            var messageType = typeof(TMessage);
            // Any later call for the same type returns the stored instance rather than a new one.
            if (messages.ContainsKey(messageType))
                return (TMessage)messages[messageType];

            // Needs an accessible parameterless constructor; the nested message subclasses declare
            // no constructor, so each gets the default one.
            var instance = (TMessage)Activator.CreateInstance(typeof(TMessage));
            messages.Add(messageType, instance);

            return instance;
        }
    }
}
