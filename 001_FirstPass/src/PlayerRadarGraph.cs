/*
 * Draws the player's five stats as two overlapping radar graphs and writes the stat numbers to
 * labels beside them. Awake creates two child objects with RadarGraph components and subscribes
 * this instance to two static delegates, so the static DrawPrimaryGraphs and DrawSecondaryGraphs
 * calls redraw every subscribed instance. Stats are multipliers starting at 1. FillStatLabels
 * turns them into display numbers, and NormalizeLengths scales them for drawing by the largest
 * value, never by less than 2. DrawPrimaryGraphStats runs gather, label, normalize and draw in
 * that order.
 */
using UnityEngine;
using System.Collections.Generic;
using NinjaWarriorClassLib;
using Ixnonex.NinjaWarrior;

public class PlayerRadarGraph : MonoBehaviour
{
	private RadarGraph primaryGraph;
	private RadarGraph secondaryGraph;

	public Color primaryColor;
	public Color secondaryColor;
	
	public delegate void OnGraphChangeDel(List<float> sideLengths);
	/// <summary>
	/// These static multicast delegates are shared by all instances. Each instance adds its draw
	/// method in Awake and removes it in OnDestroy.
	/// </summary>
	public static OnGraphChangeDel OnPrimaryGraphChange;
	public static OnGraphChangeDel OnSecondaryGraphChange;

    private UILabel lblJmpStat;
    private UILabel lblDexStat;
    private UILabel lblSpdStat;
    private UILabel lblStrStat;
    private UILabel lblEndStat;

    /// <summary>
    /// Creates the graphs and finds the stat labels.
    /// </summary>
	public void Awake ()
    {
		//Create graphs
        GameObject primaryChart = new GameObject("primaryChart");
        GameObject secondaryChart = new GameObject("seondaryChart");

        // Setting up primary chart
        primaryChart.transform.parent = transform;
        primaryChart.transform.localPosition = Vector3.zero;
        primaryChart.transform.localScale = Vector3.one;
        // Both charts take the parent's layer, so they fall under the same camera culling mask as
        // the rest of this UI.
        primaryChart.layer = primaryChart.transform.parent.gameObject.layer;
        
        // Setting up secondary chart
        secondaryChart.transform.parent = transform;
        // The -1 offset on z keeps the two meshes from sitting at the same depth.
        secondaryChart.transform.localPosition = new Vector3(0, 0, -1);
        secondaryChart.transform.localScale = Vector3.one;
        secondaryChart.layer = secondaryChart.transform.parent.gameObject.layer;

        // Adding scripts to class
        primaryGraph = primaryChart.AddComponent<RadarGraph>();
        secondaryGraph = secondaryChart.AddComponent<RadarGraph>();

        OnPrimaryGraphChange += DrawPrimaryGraph;
        OnSecondaryGraphChange += DrawSecondaryGraph;

        // The stat labels are looked up among the children of this object's parent, so they must
        // stay at that level of the prefab.
        Transform statLabels = this.transform.parent;
        lblJmpStat = statLabels.transform.FindChild("lbl_CountJump").GetComponent<UILabel>();
        lblDexStat = statLabels.transform.FindChild("lbl_CountDexterity").GetComponent<UILabel>();
        lblSpdStat = statLabels.transform.FindChild("lbl_CountSpeed").GetComponent<UILabel>();
        lblStrStat = statLabels.transform.FindChild("lbl_CountStrength").GetComponent<UILabel>();
        lblEndStat = statLabels.transform.FindChild("lbl_CountEndurance").GetComponent<UILabel>();
    }

    public void OnDestroy()
    {
        OnPrimaryGraphChange -= DrawPrimaryGraph;
        OnSecondaryGraphChange -= DrawSecondaryGraph;
    }

	public static void DrawPrimaryGraphs(List<float> sideLength)
	{
		if(OnPrimaryGraphChange != null)
			OnPrimaryGraphChange (sideLength);
	}

    public static List<float> GetMainPlayerStats()
    {
        // Every stat starts at 1, the value with nothing equipped.
        List<float> sideLength = new List<float>(5);
        for (int i = 0; i < 5; i++)
        {
            sideLength.Add(1);
        }

        // Each equipped part adds the bonus for its level. Parts missing from the inventory or
        // from the reference table are skipped.
        for (int i = 0; i < Globals.Player.Data.equippedAvatarItems.Count; i++)
        {
            NWAvatarPartsData part = InventoryManager.AvatarParts.GetInvPart(Globals.Player.Data.equippedAvatarItems[i]);
            if (part != null)
            {
                if (InventoryManager.Inventory.avatarPartsRef.ContainsKey(part.refID))
                {
                    NWRefAvatarPartData refData = InventoryManager.Inventory.avatarPartsRef[part.refID];

                    // The arrays are indexed by levelOrCount - 1, so level 1 reads entry 0. The
                    // slot order used throughout this class is 0 endurance, 1 strength, 2
                    // dexterity, 3 jump, 4 speed.
                    sideLength[3] += refData.jump[part.levelOrCount - 1];
                    sideLength[2] += refData.dexterity[part.levelOrCount - 1];
                    sideLength[4] += refData.speed[part.levelOrCount - 1];
                    sideLength[1] += refData.strength[part.levelOrCount - 1];
                    sideLength[0] += refData.endurance[part.levelOrCount - 1];
                }
            }
        }

        return sideLength;
    }

    public void DrawPrimaryGraphStats()
    {
        // Labels are filled before normalizing because NormalizeLengths rewrites this same list in
        // place.
        List<float> sideLength = GetMainPlayerStats();
        FillStatLabels(sideLength);
        NormalizeLengths(sideLength);
        DrawPrimaryGraph(sideLength);
    }

	//Draw the main radar graph.
    public void DrawPrimaryGraph(List<float> sideLengths)
    {
        // CreateRadarGraph builds a new mesh each time, so the graph shows only the latest
        // lengths.
        primaryGraph.CreateRadarGraph(sideLengths, "Unlit/Transparent Colored", primaryColor);
    }

	//Draws the secondary radar graph.
	public static void DrawSecondaryGraphs(List<float> sideLengths)
	{
		if(OnSecondaryGraphChange != null)
			OnSecondaryGraphChange(sideLengths);
	}


	public void DrawSecondaryGraph(List<float> sideLengths)
    {
        secondaryGraph.CreateRadarGraph(sideLengths, "Unlit/Transparent Colored", secondaryColor);
    }


	//Fills the stat labels with the Stats amount.
    public void FillStatLabels(List<float> sidePrime)
    {
		// With a single list the second is all zeros, so the labels show the primary values unless
		// those are negative.
		List<float> sideSecond = new List<float>(sidePrime.Count);
		for (int i = 0; i < sidePrime.Count; i++) {
			sideSecond.Add (0);
		}
        FillStatLabels(sidePrime, sideSecond);
    }

    public void FillStatLabels(List<float> sidePrime, List<float> sideSecond)
    {
        List<float> sideLength = new List<float>(sidePrime.Count);
        for (int i = 0; i < sidePrime.Count; i++)
        {
            // Each label takes the larger of the two values for its stat and shows 100 per unit: 1
            // becomes 100, 1.25 becomes 125, and 0 becomes 0.
            sideLength.Add(sidePrime[i] > sideSecond[i] ? sidePrime[i] : sideSecond[i]);
            sideLength[i] = 100 + 100 * (sideLength[i] - 1);
        }

        // The "N0" format rounds to a whole number with group separators, for example 1234.4 shows
        // as "1,234" in an English culture.
        lblJmpStat.text = sideLength[3].ToString("N0");
        lblDexStat.text = sideLength[2].ToString("N0");
        lblSpdStat.text = sideLength[4].ToString("N0");
        lblStrStat.text = sideLength[1].ToString("N0");
        lblEndStat.text = sideLength[0].ToString("N0");
    }

	//Set primary graph normals.
    public void NormalizeLengths(List<float> sidePrime)
	{
		// The divisor starts at 2 so weak stats are not stretched to full size. Five values of 1
		// each become 0.5, while {1,1,1,1,4} becomes 0.25 for each 1 and 1.0 for the 4. Only the
		// first five entries are read, so the list needs at least five.
		float mostStat = 2;
		for(int i = 0; i < 5; i++)
		{
			if(sidePrime[i] > mostStat)
				mostStat = sidePrime[i];
		}// End of most stat search

		if(mostStat > 0)
		{
			for(int i = 0; i < 5; i++)
			{
				sidePrime[i] = sidePrime[i] / (float)mostStat;
			}
		} // End of normalizing

	}

		//Set primary & Secondary graph normals.
		public void NormalizeLengths(List<float> sidePrime, List<float> sideSecond)
	{

		// Both lists share one divisor so the two graphs keep the same scale. Values at or below 0
		// are raised to 0.01 first, which keeps every point just off the centre. A stat of 3 in
		// one list and 4 in the other, with nothing higher, gives 0.75 and 1.0.
		float mostStat = 2;
		for(int i = 0; i < 5; i++)
		{
            if (sidePrime[i] <= 0)
            {
                sidePrime[i] = 0.01f;
            }
			if(sidePrime[i] > mostStat)
				mostStat = sidePrime[i];
			if(sideSecond[i] <= 0)
            {
                sideSecond[i] = 0.01f;
            }
			if(sideSecond[i] > mostStat)
				mostStat = sideSecond[i];
		}// End of most stat search

		if(mostStat > 0)
		{
			for(int i = 0; i < 5; i++)
			{
				sidePrime[i] = sidePrime[i] / (float)mostStat;
				sideSecond[i] = sideSecond[i] / (float)mostStat;
			}
		} // End of normalizing
	}

    /// <summary>
    /// Clears the graphs.
    /// </summary>
    public void ClearGraphs()
    {
        // Clearing empties each mesh but keeps the RadarGraph components, so a later draw call
        // shows a graph again.
        ClearPrimaryGraph();
        ClearSecondaryGraph();
    }

    public void ClearPrimaryGraph()
    {
        primaryGraph.ClearGraph();
    }

    public void ClearSecondaryGraph()
    {
        secondaryGraph.ClearGraph();
    }
}
