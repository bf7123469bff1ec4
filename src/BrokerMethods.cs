/*
 * Decides whether a battlecoin pack bought through a given broker method id may be offered. It
 * checks the id against a fixed list for the current platform from GameModel.
 */
using System;
using System.Collections.Generic;

public class BrokerMethods
{
    /// <summary>
    /// Allowed broker method ids per platform; each list holds a single id.
    /// </summary>
    private static List<int> _googlePlayBrokerMethodIds = new List<int>(){10};
    private static List<int> _iosBrokerMethodIds = new List<int>(){5};

    public static bool IsBattlecoinPackAllowed(int brokerMethodId)
    {
        PlatformTypes platformType = GameModel.Instance.PlatformType;
        List<int> brokerMethodIds = new List<int>();
        switch(platformType){

        case PlatformTypes.GOOGLE_PLAY:
            {
                brokerMethodIds = _googlePlayBrokerMethodIds;
                break;
            }
        case PlatformTypes.IOS:
            {
                brokerMethodIds = _iosBrokerMethodIds;
                break;
            }
        // On any other platform the list stays empty, so the method logs the error and returns
        // false.
        default:
            UnityEngine.Debug.LogError("ERROR: IsBattlecoinPackAllowed; UNKNOWN platformTypeId= " + (int)platformType + ", brokerMethodId= " + brokerMethodId);
            break;
        }

        return brokerMethodIds.Contains(brokerMethodId);
    }
}
