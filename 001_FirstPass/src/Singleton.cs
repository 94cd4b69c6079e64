/*
 * Holds one eagerly built instance, reachable only through Instance because the constructor is
 * private.
 */
using UnityEngine;

public class Singleton{
	private Singleton(){}
	private static readonly Singleton instance = new Singleton ();
	public static Singleton Instance{
		get {
			return instance;
		}
	}
}
