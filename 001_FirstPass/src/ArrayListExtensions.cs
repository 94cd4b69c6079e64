/*
 * Copies an ArrayList into a presized List<T>; the foreach cast throws on any incompatible
 * element.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public static class ArrayListExtensions
{
	public static List<T> ToList<T>(this ArrayList arrayList)
	{
		List<T> list = new List<T>(arrayList.Count);
		foreach (T instance in arrayList)
			list.Add(instance);
		return list;
	}
}
