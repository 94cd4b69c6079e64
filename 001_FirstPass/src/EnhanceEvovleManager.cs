/*
 * Sends enhance and evolve requests for the current player through a single shared instance. Each
 * method fills a params object with Globals.Player's account id and the base item, sends it, and
 * returns the sent message object.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class EnhanceEvovleManager
{
	/// <summary>
	/// Created once at type initialization; the private constructor keeps Instance the only
	/// instance.
	/// </summary>
	private static readonly EnhanceEvovleManager instance = new EnhanceEvovleManager ();
	
	EnhanceEvovleManager()
	{
		IxnonexDebug.Log ("CREATE ENHANCE/EVOLVE MANAGER");
	}
	public static EnhanceEvovleManager Instance
	{
		get
		{
			return instance;
		}
	}
	public NWEnhance Enhance(ObjectId baseItemID, List<ObjectId> listMaterialIDs)
	{
		var eParams = new NWEnhanceParams ();

		eParams.accountID = Globals.Player.Data._id;
		eParams.baseID = baseItemID;
		eParams.materialList = listMaterialIDs;

		var enhance = new NWEnhance ();

		enhance.Send (eParams);
		return enhance;
	}
	public NWEvolve Evolve(ObjectId baseItemID)
	{	
		var eParams = new NWEvolveParams ();
		
		eParams.accountID = Globals.Player.Data._id;
		eParams.baseID = baseItemID;

		// Evolve also passes the base part's current refID, read from the avatar parts manager by
		// instance id.
		var existingPartID = InventoryManager.AvatarParts.GetInvPart (baseItemID).refID;
		var evolve = new NWEvolve ();

		evolve.Send (eParams, existingPartID);
		return evolve;
	}
}
