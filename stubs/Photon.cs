// Stand-in for Photon PUN 2 and its server (not Photon): one room held in this process. The host joins it with the
// players' nick names; a property change reaches every callback target at once, as the server passes it to each client.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Reading a missing key throws KeyNotFoundException here, as Dictionary does, unlike Photon's
    /// Hashtable, whose indexer gives null.
    /// </summary>
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public enum ClientState { PeerCreated, Joined, ConnectedToMasterServer, Disconnected }

    public enum DisconnectCause { DisconnectByClientLogic }

    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>
        /// The cache changes at once here, while PUN in a room changes it only when the server
        /// sends the update back.
        /// </summary>
        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (KeyValuePair<object, object> property in propertiesToSet)
                CustomProperties[property.Key] = property.Value;
            Photon.Pun.PhotonNetwork.CallTargets(target => target.OnPlayerPropertiesUpdate(this, propertiesToSet));
        }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        internal static readonly List<MonoBehaviourPunCallbacks> callbackTargets = new List<MonoBehaviourPunCallbacks>();
        internal static readonly Hashtable roomProperties = new Hashtable();

        public static Player[] PlayerList { get; private set; } = new Player[0];
        public static Player LocalPlayer => PlayerList.FirstOrDefault();
        public static bool IsMasterClient => LocalPlayer != null;
        public static ClientState NetworkClientState { get; private set; } = ClientState.PeerCreated;

        // The server's part: a fresh room with these players, the first local and master client, the others remote.
        public static void JoinRoom(params string[] nickNames)
        {
            PlayerList = nickNames.Select((nickName, index) => new Player { ActorNumber = index + 1, NickName = nickName }).ToArray();
            roomProperties.Clear();
            NetworkClientState = ClientState.Joined;
        }

        /// <summary>
        /// OnLeftRoom and OnDisconnected come within these calls here, while PUN calls them on a
        /// later frame.
        /// </summary>
        public static void LeaveRoom()
        {
            NetworkClientState = ClientState.ConnectedToMasterServer;
            CallTargets(target => target.OnLeftRoom());
        }

        public static void Disconnect()
        {
            NetworkClientState = ClientState.Disconnected;
            CallTargets(target => target.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
        }

        // a target may leave the list while it is called
        internal static void CallTargets(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (MonoBehaviourPunCallbacks target in callbackTargets.ToArray())
                callback(target);
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() => PhotonNetwork.callbackTargets.Add(this);
        public virtual void OnDisable() => PhotonNetwork.callbackTargets.Remove(this);
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
    }
}

namespace Photon.Pun.UtilityScripts
{
    public class CountdownTimer : MonoBehaviour
    {
        private const string StartTimeKey = "StartTime";
        public static event Action OnCountdownTimerHasExpired;

        public float Countdown = 5.0f;
        private bool expired;

        /// <summary>
        /// Uses the frame clock in milliseconds, where PUN's CountdownTimer stores
        /// PhotonNetwork.ServerTimestamp as a room property.
        /// </summary>
        public static void SetStartTime() => PhotonNetwork.roomProperties[StartTimeKey] = (int)(Time.time * 1000);

        public static bool TryGetStartTime(out int startTimestamp)
        {
            bool isSet = PhotonNetwork.roomProperties.TryGetValue(StartTimeKey, out object value);
            startTimestamp = isSet ? (int)value : 0;
            return isSet;
        }

        public void Update()
        {
            if (!expired && TryGetStartTime(out int startTimestamp) && Time.time * 1000 - startTimestamp >= Countdown * 1000)
            {
                expired = true;
                OnCountdownTimerHasExpired?.Invoke();
            }
        }
    }

    public static class PunPlayerScores
    {
        private const string ScoreKey = "score";

        public static int GetScore(this Player player)
            => player.CustomProperties.TryGetValue(ScoreKey, out object score) ? (int)score : 0;

        public static void AddScore(this Player player, int scoreToAdd)
            => player.SetCustomProperties(new Hashtable { { ScoreKey, player.GetScore() + scoreToAdd } });
    }
}
