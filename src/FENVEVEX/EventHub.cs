using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace FENVEVEX
{
	/// <summary>
	/// A class that allows to broadcast events to listeners registered on it
	/// </summary>
	public class EventHub:EventHubBase {

		/// <summary>
		/// Holds events, not delegates; invoking the hub invokes each registered UnityEvent and all
		/// of its listeners.
		/// </summary>
		private List<UnityEvent> events = new List<UnityEvent> ();

		public void Invoke()
		{
			foreach (UnityEvent e in events)
				e.Invoke();
		}

		public void AddListener(UnityEventBase baseEv)
		{
			// The event must be a plain UnityEvent; any other type throws InvalidCastException.
			UnityEvent e = (UnityEvent)baseEv;
			// The same event instance is added only once, no matter how many times it is
			// registered.
			if (!events.Contains (e))
				events.Add (e);
		}

		public void RemoveListener(UnityEventBase baseEv)
		{
			UnityEvent e = (UnityEvent)baseEv;
			events.Remove(e);
		}

		public EventHub()
		{
		}
	}

	/// <summary>
	/// A class that allows to broadcast events to listeners registered on it
	/// Parametric <T> version
	/// </summary>
	public class EventHub<T>:EventHubBase {
		private List<UnityEvent<T> > events = new List<UnityEvent<T> > ();

		public void Invoke(T param)
		{
			foreach (UnityEvent<T> e in events)
				e.Invoke(param);
		}
		
		public void AddListener(UnityEventBase baseEv)
		{
			// The exact type must match T; for example, an IntEvent passed to a StringEventHub
			// fails this cast.
			UnityEvent<T> e = (UnityEvent<T> )baseEv;
			if (!events.Contains (e))
				events.Add (e);
		}
		
		public void RemoveListener(UnityEventBase baseEv)
		{
			UnityEvent<T> e = (UnityEvent<T>)baseEv;
			events.Remove(e);
		}
	}

	/// <summary>
	/// A class that allows to broadcast events to listeners registered on it
	/// Parametric <T1, T2> version
	/// </summary>
	public class EventHub<T1, T2>:EventHubBase {
		private List<UnityEvent<T1, T2> > events = new List<UnityEvent<T1, T2> > ();
		
		public void Invoke(T1 param1, T2 param2)
		{
			foreach (UnityEvent<T1, T2> e in events)
				e.Invoke(param1, param2);
		}
		
		public void AddListener(UnityEventBase baseEv)
		{
			UnityEvent<T1, T2> e = (UnityEvent<T1, T2> )baseEv;
			if (!events.Contains (e))
				events.Add (e);
		}
		
		public void RemoveListener(UnityEventBase baseEv)
		{
			UnityEvent<T1, T2> e = (UnityEvent<T1, T2>)baseEv;
			events.Remove(e);
		}
	}

	/// <summary>
	/// A Bind providing a mechanism for unbinding all event relationstips at once
	/// </summary>
	public class EventBinder
	{
		//Struct bind to store the Event and the Hub related
		private struct Bind
		{
			public UnityEventBase ev;
			public EventHubBase hub;
			
			public Bind(UnityEventBase eBase, EventHubBase hBase)
			{
				ev = eBase;
				hub = hBase;
			}
		}
		
		//Container of all the binded events
		private List<Bind> bindings = new List<Bind>();

		public EventBinder()
		{
		}

		/// <summary>
		/// Relates an Event with its Hub
		/// </summary>
		/// <param name="ev">Event</param>
		/// <param name="hub">Hub</param>
		public void BindEvents(UnityEventBase ev, EventHubBase hub)
		{
			hub.AddListener(ev);
			bindings.Add (new Bind(ev, hub));
		}
		
		/// <summary>
		/// Unbinds all the bindings, stored in the "bidings"
		/// </summary>
		public void UnBindAllEvents()
		{
			// The bindings stay in the list after this, so calling it twice runs RemoveListener
			// again, which does nothing.
			for (int i=0; i<bindings.Count; i++)
			{
				bindings[i].hub.RemoveListener(bindings[i].ev);
			}
		}
	}
}
