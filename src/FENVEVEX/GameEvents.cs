/*
 * Gives the generic UnityEvent and EventHub types concrete, non-generic names for common payloads.
 * The [Serializable] event classes can sit in serialized fields, and each hub's AddListener casts
 * its argument to UnityEvent<T>, so a hub accepts the event class with the same payload type.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace FENVEVEX
{
	//basic events unity
	[Serializable] public class StringEvent:UnityEvent<string> {}
	[Serializable] public class MeshEvent:UnityEvent<Mesh> {}
	[Serializable] public class IntEvent:UnityEvent<int> {}
	[Serializable] public class Int2Event:UnityEvent<int, int> {}
	[Serializable] public class ColorEvent : UnityEvent<Color> { }
	[Serializable] public class BoolEvent : UnityEvent<bool> { }
	[Serializable] public class FloatEvent : UnityEvent<float> { }
	[Serializable] public class SpriteEvent : UnityEvent<Sprite> { }

	//hubs
	public class StringEventHub:EventHub<string>{};
	public class MeshEventHub:EventHub<Mesh>{};
	public class IntEventHub:EventHub<int>{};
	public class ColorEventHub : EventHub<Color> { };
	public class BoolEventHub : EventHub<bool> { };
	public class FloatEventHub : EventHub<float> { };
	public class SpriteEventHub : EventHub<Sprite> { };
}
