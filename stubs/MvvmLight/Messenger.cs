// Stand-in for MvvmLight's GalaSoft.MvvmLight.Messaging, which no registry serves: a messenger that delivers a message
// to the recipients registered for its type (and token), with only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Registrations pair a weakly held recipient with a message type, an optional token and an
    /// action. Sending first drops registrations whose recipient has been collected, then matches
    /// the exact type and an equal token (null matches only null), and invokes each matching action
    /// outside the lock. An action on the recipient itself is rebuilt from its method at each send,
    /// so the registration never keeps that recipient alive.
    /// </summary>
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Register<TMessage>(object recipient, object token, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Send<TMessage>(TMessage message, object token);
        void Unregister(object recipient);
        void Unregister<TMessage>(object recipient);
        void Unregister<TMessage>(object recipient, Action<TMessage> action);
    }

    public class Messenger : IMessenger
    {
        private static readonly object CreationLock = new object();
        private static IMessenger _default;

        private readonly List<Registration> _registrations = new List<Registration>();

        public static IMessenger Default
        {
            get
            {
                lock (CreationLock)
                {
                    return _default ?? (_default = new Messenger());
                }
            }
        }

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            Register(recipient, null, action);
        }

        public void Register<TMessage>(object recipient, object token, Action<TMessage> action)
        {
            lock (_registrations)
            {
                _registrations.Add(new Registration(recipient, typeof(TMessage), token, action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            Send(message, null);
        }

        public void Send<TMessage>(TMessage message, object token)
        {
            List<Registration> targets;
            lock (_registrations)
            {
                _registrations.RemoveAll(r => !r.Recipient.IsAlive);
                targets = _registrations.Where(r => r.MessageType == typeof(TMessage) && Equals(r.Token, token)).ToList();
            }

            foreach (var registration in targets)
            {
                (registration.Action as Action<TMessage>)?.Invoke(message);
            }
        }

        public void Unregister(object recipient)
        {
            Remove(r => r.Recipient.Target == recipient);
        }

        public void Unregister<TMessage>(object recipient)
        {
            Remove(r => r.Recipient.Target == recipient && r.MessageType == typeof(TMessage));
        }

        public void Unregister<TMessage>(object recipient, Action<TMessage> action)
        {
            Remove(r => r.Recipient.Target == recipient && r.MessageType == typeof(TMessage) && Equals(r.Action, action));
        }

        private void Remove(Predicate<Registration> match)
        {
            lock (_registrations)
            {
                _registrations.RemoveAll(match);
            }
        }

        private sealed class Registration
        {
            private readonly Delegate _action;
            private readonly Type _actionType;
            private readonly MethodInfo _method;

            public Registration(object recipient, Type messageType, object token, Delegate action)
            {
                Recipient = new WeakReference(recipient);
                MessageType = messageType;
                Token = token;
                // An action on the recipient itself is kept by its method only, so that the registration does not
                // keep the recipient alive (MvvmLight holds its recipients weakly)
                if (ReferenceEquals(action.Target, recipient))
                {
                    _actionType = action.GetType();
                    _method = action.Method;
                }
                else
                {
                    _action = action;
                }
            }

            public WeakReference Recipient { get; }
            public Type MessageType { get; }
            public object Token { get; }
            public Delegate Action => _action ?? (Recipient.Target is object target ? _method.CreateDelegate(_actionType, target) : null);
        }
    }
}
