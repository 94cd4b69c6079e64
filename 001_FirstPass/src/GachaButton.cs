/*
 * Parses the last character of this object's name as a digit (a name ending "3" gives 3) and, on
 * click, writes it to the parent Menu_Gacha's selected field.
 */
using System;
using UnityEngine;

public class GachaButton : MonoBehaviour
{	
	private int buttonIndex;
	private Menu_Gacha gachaScript;
	
	private void Start()
	{
		this.buttonIndex = Int32.Parse(base.transform.name[base.transform.name.Length - 1].ToString());
		this.gachaScript = transform.parent.GetComponent<Menu_Gacha>();
	}

	private void OnClick()
	{
		gachaScript.selected = this.buttonIndex;		
	}

}
