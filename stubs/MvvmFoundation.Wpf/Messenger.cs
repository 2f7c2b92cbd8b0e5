// Stand-in for MVVM Foundation's Messenger (the library is not served here); written from its
// callers in this program.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MvvmFoundation.Wpf
{
    /// <summary>
    /// Passes named messages between objects that do not know each other. A registration holds its
    /// receiver weakly, so a window that has gone away does not stay alive for its callbacks.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<string, List<WeakAction>> _actions = new Dictionary<string, List<WeakAction>>();

        public void Register(string message, Action callback)
        {
            Register(message, (Delegate)callback);
        }

        public void Register<T>(string message, Action<T> callback)
        {
            Register(message, (Delegate)callback);
        }

        /// <summary>
        /// Calls every live receiver of the message that takes no parameter.
        /// </summary>
        public void NotifyColleagues(string message)
        {
            foreach (var action in GetActions(message))
            {
                action.DynamicInvoke();
            }
        }

        /// <summary>
        /// Calls every live receiver of the message with the parameter, which must fit the type it
        /// registered with.
        /// </summary>
        public void NotifyColleagues(string message, object parameter)
        {
            foreach (var action in GetActions(message))
            {
                action.DynamicInvoke(parameter);
            }
        }

        private void Register(string message, Delegate callback)
        {
            lock (_actions)
            {
                if (!_actions.TryGetValue(message, out var list))
                {
                    list = new List<WeakAction>();
                    _actions[message] = list;
                }
                list.Add(new WeakAction(callback));
            }
        }

        /// <summary>
        /// Builds the delegates of the receivers still alive and drops the dead ones.
        /// </summary>
        private List<Delegate> GetActions(string message)
        {
            var result = new List<Delegate>();
            lock (_actions)
            {
                if (!_actions.TryGetValue(message, out var list)) return result;
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    Delegate action = list[i].CreateAction();
                    if (action == null) list.RemoveAt(i);
                    else result.Insert(0, action);
                }
            }
            return result;
        }

        /// <summary>
        /// A delegate whose receiver is held by a weak reference; a static method is kept as it is.
        /// </summary>
        private class WeakAction
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly Type _delegateType;
            private readonly Delegate _static;

            public WeakAction(Delegate callback)
            {
                if (callback.Target == null)
                {
                    _static = callback;
                }
                else
                {
                    _target = new WeakReference(callback.Target);
                    _method = callback.Method;
                    _delegateType = callback.GetType();
                }
            }

            public Delegate CreateAction()
            {
                if (_static != null) return _static;
                object target = _target.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }
}
