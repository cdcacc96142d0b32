/*
 * Fetches a component by interface type from a GameObject, returning null for a null object or
 * when none matches.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public static class ExtensionMethods {
	public static I GetInterfaceComponent<I>( this GameObject obj) where I : class {
		if ( obj != null) {
			return obj.GetComponent( typeof( I)) as I;
		} else {
			return null;
		}
	}
}
