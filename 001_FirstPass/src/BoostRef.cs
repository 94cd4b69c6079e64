/*
 * Holds one NWBoostData instance on a Unity component, so a scene object can carry that boost
 * data.
 */
#region Using Statements
using UnityEngine;
using NinjaWarriorClassLib;

#pragma warning disable 168
#pragma warning disable 219
#pragma warning disable 618

#endregion
//------------------------------------------------------------------------

public class BoostRef : MonoBehaviour
{    
    public NWBoostData itemRef = new NWBoostData();
    
}
