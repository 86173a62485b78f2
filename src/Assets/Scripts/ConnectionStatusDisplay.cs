/*
 * Shows the Photon client's current connection state in a UI text, rewritten every frame as a
 * fixed padded label followed by the state name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun.UtilityScripts;


public class ConnectionStatusDisplay : MonoBehaviour
{
    #region Private Serializable Fields

    [Header("UI References")]
    public Text ConnectionStatusText;

    private readonly string connectionStatusMessage = "    Connection Status: ";

    #endregion


    #region MonoBehaviour CallBacks

    public void Update()
    {
        // The state enum is turned into its name by the string concatenation.
        ConnectionStatusText.text = connectionStatusMessage + PhotonNetwork.NetworkClientState;
    }

    #endregion
}
