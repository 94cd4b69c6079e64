/*
 * Abstract MonoBehaviour base giving subclasses a refID string, empty by default, and a rarity.
 */
using System;
using UnityEngine;
using Ixnonex.NinjaWarrior;

public abstract class ItemBase: MonoBehaviour
{

    protected string refID = String.Empty;
	protected int rarity;
	
    protected ItemBase()
	{
		
	}
}
