/*
 * ScriptableObject asset that holds a public list of CharacterElement entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterElementHolder : ScriptableObject
{
    public List<CharacterElement> content;
}
