/*
 * Debug component that logs its GameObject's name when destroyed; Start only yields once.
 */
using System.Collections;
using UnityEngine;
public class AndrewsDebugScript : MonoBehaviour
  {
  private IEnumerator Start()
    {
    yield return 0;
    }

  private void Update()
    {
    }

  private void OnDestroy()
    {
    Debug.Log(base.gameObject.name + " was destroyed!");
    }
  }
