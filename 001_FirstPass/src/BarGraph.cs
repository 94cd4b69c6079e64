/*
 * Holds five stat fill sprites; the list starts with five null slots so each can be assigned by
 * index.
 */
using UnityEngine;
using System.Collections.Generic;

public class BarGraph
{
	public List<UIFilledSprite> statValues;
	
	public BarGraph()
	{
		statValues = new List<UIFilledSprite>(5);
		
		for(int i = 0; i < 5; i++)
		{
			statValues.Add(null);
		}
	}
}
