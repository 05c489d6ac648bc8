/*
 * Small helpers for Unity GameObjects, comparable values and case-insensitive string checks. Each
 * one is a stand-alone extension method, and they share no state.
 */
using System;
using UnityEngine;

public static class ExtensionMethods {
    //http://stackoverflow.com/questions/1061246/getcomponent-in-a-disabled-game-object
    public static T AddOrGetComponent<T>(this GameObject gameObject) where T : Component {
        T component = gameObject.GetComponent<T>();
        if (component == null) {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }

	//Adds a child without modifying the child
	public static void AddChild(this GameObject gameObject, GameObject o) {
		o.transform.parent = gameObject.transform;
	}

	/// <summary>
	/// Returns min when val is below it and max when val is above it, so 15.Clamp(0, 10) gives 10.
	/// If min exceeds max, the min check runs first, so 5.Clamp(10, 0) gives 10.
	/// </summary>
	public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T> {
		if (val.CompareTo(min) < 0)
			return min;
		else if (val.CompareTo(max) > 0)
			return max;
		else
			return val;
	}

	public static bool EqualsIgnoreCase (this string str, string other) {
		return str.Equals (other, StringComparison.OrdinalIgnoreCase);
	}

	public static bool ContainsIgnoreCase (this string str, string other) {
		return str.IndexOf (other, StringComparison.OrdinalIgnoreCase) >=0;
	}
}
