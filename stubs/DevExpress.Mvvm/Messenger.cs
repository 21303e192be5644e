// Stand-in for DevExpress.Mvvm.Messenger (DevExpress.Mvvm library): recipients register an action
// per message type and receive every message of that type (or a subtype) sent afterwards. A
// recipient is held weakly, so registering does not keep a control alive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Mvvm
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
    }

    public class Messenger : IMessenger
    {
        private class Registration
        {
            public Type MessageType;
            public WeakReference Recipient;
            public Delegate Action;        // held when the action does not target the recipient
            public MethodInfo Method;      // called on the recipient otherwise
        }

        private readonly List<Registration> registrations = new List<Registration>();

        public static IMessenger Default { get; set; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            var registration = new Registration { MessageType = typeof(TMessage), Recipient = new WeakReference(recipient) };
            if (action.Target != null && ReferenceEquals(action.Target, recipient))
            {
                registration.Method = action.Method;
            }
            else
            {
                registration.Action = action;
            }

            lock (registrations)
            {
                registrations.Add(registration);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Registration> targets;
            lock (registrations)
            {
                registrations.RemoveAll(r => !r.Recipient.IsAlive);
                targets = registrations.Where(r => r.MessageType.IsInstanceOfType(message) || r.MessageType == typeof(TMessage)).ToList();
            }

            foreach (var registration in targets)
            {
                var recipient = registration.Recipient.Target;
                if (recipient == null) continue;
                if (registration.Method != null)
                {
                    registration.Method.Invoke(recipient, new object[] { message });
                }
                else
                {
                    registration.Action.DynamicInvoke(message);
                }
            }
        }
    }
}
