// Stand-in for the Unity engine (not Unity's code): UnityEvent with runtime listeners and the persistent calls prefabs set.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		// A public method of a component, called with the fixed argument, or else with the event's value.
		internal sealed class Call {
			public Object target;
			public string method;
			public object arg;
		}
		internal List<Call> persistent = new List<Call>();

		internal void AddPersistent(Object target, string method, object arg) {
			persistent.Add(new Call { target = target, method = method, arg = arg });
		}

		protected void InvokePersistent(object[] value) {
			foreach (Call c in persistent.ToArray()) {
				if (c.target == null) continue;
				object[] args = c.arg != null ? new[] { c.arg } : value;
				MethodInfo m = null;
				foreach (MethodInfo mi in c.target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
					if (mi.Name == c.method && mi.GetParameters().Length == args.Length) m = mi;
				if (m == null && c.arg == null) {
					args = new object[0];
					m = c.target.GetType().GetMethod(c.method, BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes);
				}
				if (m == null) {
					Debug.LogError("Missing method " + c.method + " on " + c.target);
					continue;
				}
				if (args.Length == 1) args = new[] { Convert.ChangeType(args[0], m.GetParameters()[0].ParameterType) };
				try {
					m.Invoke(c.target, args);
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Throw(e.InnerException);
				}
			}
		}
	}

	public class UnityEvent : UnityEventBase {
		readonly List<UnityAction> calls = new List<UnityAction>();
		/// <summary>
		/// In this stub listeners can only be added; Unity's UnityEvent also has RemoveListener and
		/// RemoveAllListeners.
		/// </summary>
		public void AddListener(UnityAction a) { calls.Add(a); }
		public void Invoke() {
			InvokePersistent(new object[0]);
			foreach (UnityAction a in calls.ToArray()) a();
		}
	}

	public class UnityEvent<T0> : UnityEventBase {
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> a) { calls.Add(a); }
		public void Invoke(T0 v) {
			InvokePersistent(new object[] { v });
			foreach (UnityAction<T0> a in calls.ToArray()) a(v);
		}
	}
}
