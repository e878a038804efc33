/*
 * A static event bus keyed by MessengerEventsEnum, offered as Messenger plus generic Messenger
 * classes for one to three arguments, all storing their delegates in one shared table. Adding
 * combines a handler into the event's multicast delegate, removing takes it out and drops the
 * event once none remain, and broadcasting fetches and invokes the current delegate. Only the
 * argument-less Broadcast accepts a MessengerMode; the typed broadcasts never require a listener.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One table of listeners per event, shared by every arity: an event carries one signature.
/// Adding, removing or broadcasting with another signature than the listeners' throws, as does removing from an
/// event that has no listener; a broadcast nobody listens to throws only in MessengerMode.REQUIRE_LISTENER.
/// </summary>
static internal class MessengerInternal {
	/// <summary>
	/// Each event maps to one multicast delegate whose runtime type is the event's signature; once
	/// the last listener goes, the entry is removed instead of being left null.
	/// </summary>
	static readonly Dictionary<MessengerEventsEnum, Delegate> eventTable = new Dictionary<MessengerEventsEnum, Delegate>();

	public static void AddListener(MessengerEventsEnum eventType, Delegate listener) {
		Delegate current;
		// A missing event leaves current null, which passes the signature check and makes Combine
		// return the listener itself.
		eventTable.TryGetValue(eventType, out current);
		CheckSignature(eventType, current, listener.GetType());
		eventTable[eventType] = Delegate.Combine(current, listener);
	}

	public static void RemoveListener(MessengerEventsEnum eventType, Delegate listener) {
		Delegate current;
		if (!eventTable.TryGetValue(eventType, out current)) {
			throw new InvalidOperationException(string.Format("Messenger: removing a listener of {0}, which has no listeners", eventType));
		}
		CheckSignature(eventType, current, listener.GetType());
		// Removing a handler that was never added leaves the delegate unchanged; removing the last
		// one yields null, hence the entry is dropped.
		current = Delegate.Remove(current, listener);
		if (current == null) {
			eventTable.Remove(eventType);
		} else {
			eventTable[eventType] = current;
		}
	}

	public static T GetListeners<T>(MessengerEventsEnum eventType, MessengerMode mode) where T : class {
		Delegate current;
		if (!eventTable.TryGetValue(eventType, out current)) {
			if (mode == MessengerMode.REQUIRE_LISTENER) {
				throw new InvalidOperationException(string.Format("Messenger: {0} broadcast with no listener", eventType));
			}
			return null;
		}
		CheckSignature(eventType, current, typeof(T));
		// The signature check has already passed, so this cast does not yield null for a stored
		// delegate.
		return current as T;
	}

	static void CheckSignature(MessengerEventsEnum eventType, Delegate current, Type signature) {
		// Compares exact delegate types, so Action<int> and Action<object> count as different
		// signatures; adding an Action<int> to an event holding Action<string> throws.
		if (current != null && current.GetType() != signature) {
			throw new InvalidOperationException(string.Format("Messenger: {0} used as {1}, its listeners are {2}", eventType, signature, current.GetType()));
		}
	}
}

static public class Messenger {
	public const MessengerEventsEnum INVALID = MessengerEventsEnum.NONE;

	static public void AddListener(MessengerEventsEnum eventType, Action handler) {
		MessengerInternal.AddListener(eventType, handler);
	}

	static public void RemoveListener(MessengerEventsEnum eventType, Action handler) {
		MessengerInternal.RemoveListener(eventType, handler);
	}

	static public void Broadcast(MessengerEventsEnum eventType) {
		Broadcast(eventType, MessengerMode.DONT_REQUIRE_LISTENER);
	}

	/// <summary>
	/// Listeners run synchronously in the order they were added, and an exception in one stops the
	/// rest.
	/// </summary>
	static public void Broadcast(MessengerEventsEnum eventType, MessengerMode mode) {
		Action listeners = MessengerInternal.GetListeners<Action>(eventType, mode);
		if (listeners != null) {
			listeners();
		}
	}
}

static public class Messenger<T> {
	static public void AddListener(MessengerEventsEnum eventType, Action<T> handler) {
		MessengerInternal.AddListener(eventType, handler);
	}

	static public void RemoveListener(MessengerEventsEnum eventType, Action<T> handler) {
		MessengerInternal.RemoveListener(eventType, handler);
	}

	static public void Broadcast(MessengerEventsEnum eventType, T arg1) {
		Action<T> listeners = MessengerInternal.GetListeners<Action<T>>(eventType, MessengerMode.DONT_REQUIRE_LISTENER);
		if (listeners != null) {
			listeners(arg1);
		}
	}
}

static public class Messenger<T, U> {
	static public void AddListener(MessengerEventsEnum eventType, Action<T, U> handler) {
		MessengerInternal.AddListener(eventType, handler);
	}

	static public void RemoveListener(MessengerEventsEnum eventType, Action<T, U> handler) {
		MessengerInternal.RemoveListener(eventType, handler);
	}

	static public void Broadcast(MessengerEventsEnum eventType, T arg1, U arg2) {
		Action<T, U> listeners = MessengerInternal.GetListeners<Action<T, U>>(eventType, MessengerMode.DONT_REQUIRE_LISTENER);
		if (listeners != null) {
			listeners(arg1, arg2);
		}
	}
}

static public class Messenger<T, U, V> {
	static public void AddListener(MessengerEventsEnum eventType, Action<T, U, V> handler) {
		MessengerInternal.AddListener(eventType, handler);
	}

	static public void RemoveListener(MessengerEventsEnum eventType, Action<T, U, V> handler) {
		MessengerInternal.RemoveListener(eventType, handler);
	}

	static public void Broadcast(MessengerEventsEnum eventType, T arg1, U arg2, V arg3) {
		Action<T, U, V> listeners = MessengerInternal.GetListeners<Action<T, U, V>>(eventType, MessengerMode.DONT_REQUIRE_LISTENER);
		if (listeners != null) {
			listeners(arg1, arg2, arg3);
		}
	}
}
