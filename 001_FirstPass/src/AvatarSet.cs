using UnityEngine;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using FirstPass;

/// <summary>
/// What the AvatarSystemManager works with to do all the swapping stuff.
/// This class represents a set.
/// Every set has the same rig, which is the lowest level. Rigs are like characterbase.
/// Different sets have the same rig. Different sets are like main, eyelash, male_particle
/// Every avatarPiece has an associated set. Different sets can share avatarPieces. Avatarpieces are like characterhair_AquaBuenoM1F1_hair_002_f
/// </summary>
public class AvatarSet
{
	public string rig;
	public Object avatarBase;
	public Object avatarRagdoll;
	public AvatarPieceData[] avatarPieces;
	/// <summary>
	/// Pieces grouped per slot in list order. Filled only in the constructor, so later edits to
	/// avatarPieces are not reflected.
	/// </summary>
	private Dictionary<NWEquipmentSlot, List<AvatarPieceData>> avatarPiecesBySlot = new Dictionary<NWEquipmentSlot, List<AvatarPieceData>>();

	public AvatarSet(string rig, Object avatarBase, Object avatarRagdoll, AvatarPieceData[] dataList)
	{
		this.rig = rig;
		this.avatarBase = avatarBase;
		this.avatarRagdoll = avatarRagdoll;
		this.avatarPieces = dataList;

		// dataList must not be null.
		foreach (AvatarPieceData avatarPiece in dataList)
		{
			if (!avatarPiecesBySlot.ContainsKey(avatarPiece.slot))
			{
				avatarPiecesBySlot.Add(avatarPiece.slot, new List<AvatarPieceData>());
			}
			avatarPiecesBySlot[avatarPiece.slot].Add(avatarPiece);
		}
	}

	/// <summary>
	/// Returns null, not an empty list, for a slot with no pieces.
	/// </summary>
	public List<AvatarPieceData> GetPiecesBySlot(NWEquipmentSlot slot)
	{
		List<AvatarPieceData> result = null;
		avatarPiecesBySlot.TryGetValue(slot, out result);
		return result;
	}
}
