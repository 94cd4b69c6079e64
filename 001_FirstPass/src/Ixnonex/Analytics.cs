/*
 * Sends session begin and end events through Bark; the static flag turns repeated begin or end
 * calls into no-ops, so each event fires only when the state changes.
 */
using UnityEngine;
using Ixnonex;

namespace Ixnonex
{
    public class Analytics : MonoBehaviour
    {
        private static bool inSession = false;

        public static void SessionBegin()
        {
            if (!inSession)
            {
                inSession = true;
                Bark.Event("SESSION", "BEGIN");
            }
        }

        public static void SessionEnd()
        {
            if (inSession)
            {
                inSession = false;
                Bark.Event("SESSION", "END");
            }
        }
    }
}
