/*
 * An empty class: parameterless constructor only, with no fields or behavior.
 */
using UnityEngine;
using Ixnonex.NinjaWarrior;
using NinjaWarriorClassLib;

public class LevelInstance
{
    public LevelInstance()
    {
    }


}
