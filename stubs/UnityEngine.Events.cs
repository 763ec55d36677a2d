// A plain stand-in for UnityEngine.Events, not the real one.
namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T0>(T0 arg0);
