// Stand-in for GalaSoft.MvvmLight.Messaging.Messenger (MvvmLightLibs): registration and delivery by message type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private readonly List<(Type MessageType, Delegate Action)> registrations = new List<(Type, Delegate)>();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action, bool keepTargetAlive = false)
        {
            lock (registrations)
            {
                // The recipient and keepTargetAlive are ignored and the action is held strongly,
                // unlike MvvmLight's weak references.
                registrations.Add((typeof(TMessage), action));
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Delegate> actions;
            lock (registrations)
            {
                actions = registrations.Where(r => r.MessageType == typeof(TMessage)).Select(r => r.Action).ToList();
            }

            foreach (Action<TMessage> action in actions)
            {
                action(message);
            }
        }
    }
}
