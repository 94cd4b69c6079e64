/*
 * Holds one static instance, created when the class is first used and returned by Instance.
 */
using UnityEngine;

public class InAppPurchaseManager : MonoBehaviour {

    private static readonly InAppPurchaseManager instance = new InAppPurchaseManager();

    public static InAppPurchaseManager Instance 
    {
        get { return instance; }
    }
}
