using System.Collections.Generic;
using UnityEngine;

public class NetworkManager : MonoBehaviour {
	public static string LanAddress;
	public static bool isRacing = true;
	public static bool Networking;
	public static bool isHostingWifi;
	public static bool isConnected;
	public static bool InGame;
	public static List<Connection> mConnections = new List<Connection>();

	public class Connection {
		public string Name;
		public Car mCar;
	}

	public static string LocalIPAddress() { return "127.0.0.1"; }
	public static string GetSplitIP() { return "127.0.0."; }
	public static void setCustomIP(int host) { }
	public static void OnDeadDerp() { }
	public static void OnFinishedRace() { }
	public void HostGame() { }
	public bool hasClients() { return false; }
	public void SendLoadVote() { }
	public void OnVote(int mode) { }
	public void SendLoadLevel(int id) { }
	public void LeaveRoom() { }
	public void StopHosting() { }
	public void JoinLocalAuto() { }
	public void CancelSearch() { }
	public void StopClient() { }
	public void OnLevelLoaded() { }
}
