using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// LAN play between phones. The host listens on Port; each client holds one connection to it. Every message is a
/// 4-byte BitConverter length then ASCII text, its fields split by '^'. The host keeps the room's order of players
/// (itself first), which is also the order of the spawn points, and passes on what one client says to the others.
/// Client to host: Name^n, Vote^m, Loaded, Car^i^update, Finish^n^time, Dead^n. Host to clients: Players^i^a%b
/// (i: where that client stands), BeginVote, Vote^m, Load^level, Count, Car^i^update, Results^list, Winner^n.
/// </summary>
public class NetworkManager : MonoBehaviour {
	public static bool isRacing = true;
	public static bool Networking;
	public static bool isHostingWifi;
	public static bool isConnected;
	public static bool InGame;
	public static List<Connection> mConnections = new List<Connection>();
	// This device's address on the LAN; when empty, LocalIPAddress finds it.
	public static string LanAddress;

	const int Port = 7351;
	// Seconds that one connect attempt of the search may take.
	const float ConnectTimeout = 0.5f;
	// Seconds between two updates of the local car.
	const float UpdateRate = 0.1f;

	static int CustomIP;

	public class Connection {
		// The connection to this player, on the host; null for the host itself and on clients.
		public TcpClient Client;
		public string Name;
		public Car mCar;
		public bool Loaded;
		// Finished the race, or fell in derpy.
		public bool Done;
		public List<byte> Data = new List<byte>();
	}

	TcpListener Listener;
	List<Connection> Pending = new List<Connection>();
	// Every client the host accepted: Main may empty mConnections before StopHosting.
	List<Connection> Accepted = new List<Connection>();
	Connection Server;
	int MyIndex;
	List<KeyValuePair<string, int>> Results = new List<KeyValuePair<string, int>>();
	float LastSent;

	// The search: the connect attempt under way and the host numbers still to try.
	TcpClient Attempt;
	DateTime AttemptStart;
	int NextHost, LastHost;

	public static string LocalIPAddress()
	{
		if (!string.IsNullOrEmpty(LanAddress))
			return LanAddress;
		foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
		{
			if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				continue;
			foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
				if (info.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(info.Address))
					return info.Address.ToString();
		}
		return "127.0.0.1";
	}

	public static string GetSplitIP()
	{
		string ip = LocalIPAddress();
		return ip.Substring(0, ip.LastIndexOf('.') + 1);
	}

	public static void setCustomIP(int host)
	{
		CustomIP = host;
	}

	public static void OnDeadDerp()
	{
		if (!Networking)
			return;
		NetworkManager self = Camera.main.GetComponent<NetworkManager>();
		if (isHostingWifi)
			self.PlayerOut(mConnections[0]);
		else
			self.Send(self.Server, "Dead^" + Main.PlayerName);
	}

	public static void OnFinishedRace()
	{
		if (!Networking)
			return;
		NetworkManager self = Camera.main.GetComponent<NetworkManager>();
		int time = self.GetComponent<Main>().raceTime;
		if (isHostingWifi)
			self.AddResult(mConnections[0], time);
		else
			self.Send(self.Server, "Finish^" + Main.PlayerName + "^" + time);
	}

	public void HostGame()
	{
		Listener = new TcpListener(IPAddress.Parse(LocalIPAddress()), Port);
		Listener.Start();
		Room(true, true);
		MyIndex = 0;
		mConnections.Add(new Connection { Name = Main.PlayerName });
		SendPlayers();
	}

	public bool hasClients()
	{
		return Listener != null && mConnections.Count > 1;
	}

	public void SendLoadVote()
	{
		Broadcast("BeginVote", null);
		GetComponent<Main>().onBeginVote();
	}

	public void OnVote(int mode)
	{
		if (Listener != null)
			Broadcast("Vote^" + mode, null);
		else
			Send(Server, "Vote^" + mode);
	}

	public void SendLoadLevel(int id)
	{
		StartRound();
		Broadcast("Load^" + id, null);
		if (id > LevelManager.RaceCount)
			GetComponent<Main>().OnLoadLevel(id);
	}

	public void LeaveRoom()
	{
		// Main clears isHostingWifi before it calls this, so the listener tells the host.
		if (Listener != null)
			StopHosting();
		else
			StopClient();
	}

	public void StopHosting()
	{
		if (Listener == null)
			return;
		Listener.Stop();
		Listener = null;
		foreach (Connection c in Accepted)
			Close(c);
		Accepted.Clear();
		Pending.Clear();
		Room(false, false);
	}

	public void JoinLocalAuto()
	{
		CancelSearch();
		if (CustomIP > 0 && CustomIP < 255)
			NextHost = LastHost = CustomIP;
		else
		{
			NextHost = 1;
			LastHost = 254;
		}
		TryNextHost();
	}

	public void CancelSearch()
	{
		if (Attempt != null)
			Attempt.Close();
		Attempt = null;
	}

	public void StopClient()
	{
		CancelSearch();
		if (Server == null)
			return;
		Close(Server);
		Server = null;
		Room(false, false);
	}

	public void OnLevelLoaded()
	{
		CheckPointManager.gotCheckPoint = false;
		CheckPointManager.lastCheckPoint = 0;
		SpawnHolder holder = GameObject.FindGameObjectWithTag("SpawnHolder").GetComponent<SpawnHolder>();
		for (int i = 0; i < mConnections.Count; i++)
		{
			SpawnPoint point = holder.Spawns[i % holder.Spawns.Length];
			Transform car = GetComponent<Main>().GetCar(point.CarID);
			car.position = point.transform.position;
			car.rotation = point.transform.rotation;
			car.gameObject.AddComponent<CarController>();
			mConnections[i].mCar = car.GetComponent<Car>();
			mConnections[i].mCar.anchorCar();
			if (i == MyIndex)
			{
				Main.mCar = mConnections[i].mCar;
				Follow follow = GetComponent<Follow>();
				follow.Retarget(car);
				follow.enabled = true;
			}
			else
				car.gameObject.AddComponent<Name>().mName = mConnections[i].Name;
		}
		if (Listener != null)
			PlayerLoaded(mConnections[0]);
		else
			Send(Server, "Loaded");
	}

	void Update()
	{
		if (Attempt != null)
			Search();
		if (!Networking)
			return;
		while (Listener != null && Listener.Pending())
		{
			Connection c = new Connection { Client = Listener.AcceptTcpClient() };
			c.Client.NoDelay = true;
			Pending.Add(c);
			Accepted.Add(c);
		}
		if (Server != null)
			Receive(Server);
		foreach (Connection c in Pending.ToArray())
			Receive(c);
		foreach (Connection c in mConnections.ToArray())
			Receive(c);
		if (InGame && Main.mCar && Time.time - LastSent >= UpdateRate)
		{
			LastSent = Time.time;
			CarController controller = Main.mCar.GetComponent<CarController>();
			string update = controller ? controller.GetCarUpdate() : "";
			if (update == "")
				return;
			if (Listener != null)
				Broadcast("Car^0^" + update, null);
			else if (Server != null)
				Send(Server, "Car^" + MyIndex + "^" + update);
		}
	}

	void OnDestroy()
	{
		StopHosting();
		StopClient();
	}

	// Starts a connect that doesn't wait; Search polls it.
	void TryNextHost()
	{
		Attempt = new TcpClient();
		Attempt.NoDelay = true;
		Attempt.Client.Blocking = false;
		AttemptStart = DateTime.UtcNow;
		try
		{
			Attempt.Client.Connect(IPAddress.Parse(GetSplitIP() + NextHost), Port);
		}
		catch (SocketException)
		{
			// Under way (or failed): the socket tells which.
		}
		NextHost++;
	}

	// One step of the search, once a frame: a connect that went through joins, one that failed or timed out moves on.
	void Search()
	{
		Socket socket = Attempt.Client;
		bool done = socket.Poll(0, SelectMode.SelectWrite) || socket.Poll(0, SelectMode.SelectError);
		if (done && (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error) == 0)
		{
			socket.Blocking = true;
			Server = new Connection { Client = Attempt };
			Attempt = null;
			Room(true, false);
			Send(Server, "Name^" + Main.PlayerName);
			GetComponent<Main>().OnRoomJoined();
			GetComponent<Main>().OnGameJoined();
		}
		else if (done || (DateTime.UtcNow - AttemptStart).TotalSeconds > ConnectTimeout)
		{
			CancelSearch();
			if (NextHost > LastHost)
				GetComponent<Main>().WifiSearchFailed();
			else
				TryNextHost();
		}
	}

	// In a room or out of it: the flags that Main and the levels read.
	void Room(bool open, bool host)
	{
		Networking = isConnected = StartLevel.Multi = open;
		isHostingWifi = host;
		InGame = false;
		mConnections = new List<Connection>();
	}

	void Close(Connection c)
	{
		if (c.Client != null)
			c.Client.Close();
		c.Client = null;
	}

	void Send(Connection c, string message)
	{
		byte[] data = Encoding.ASCII.GetBytes(message);
		byte[] frame = new byte[4 + data.Length];
		BitConverter.GetBytes(data.Length).CopyTo(frame, 0);
		data.CopyTo(frame, 4);
		try
		{
			c.Client.GetStream().Write(frame, 0, frame.Length);
		}
		catch (Exception)
		{
			// A closed connection is found by Receive.
		}
	}

	void Broadcast(string message, Connection except)
	{
		foreach (Connection c in mConnections.ToArray())
			if (c.Client != null && c != except)
				Send(c, message);
	}

	// Reads what has come without waiting and handles every whole message.
	void Receive(Connection c)
	{
		if (c.Client == null)
			return;
		Socket socket = c.Client.Client;
		try
		{
			if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
			{
				Lost(c);
				return;
			}
			byte[] buffer = new byte[4096];
			while (socket.Available > 0)
				c.Data.AddRange(new ArraySegment<byte>(buffer, 0, socket.Receive(buffer)));
		}
		catch (Exception)
		{
			Lost(c);
			return;
		}
		while (c.Data.Count >= 4 && c.Client != null)
		{
			int length = BitConverter.ToInt32(c.Data.GetRange(0, 4).ToArray(), 0);
			if (c.Data.Count < 4 + length)
				break;
			string message = Encoding.ASCII.GetString(c.Data.GetRange(4, length).ToArray());
			c.Data.RemoveRange(0, 4 + length);
			Handle(c, message.Split('^'));
		}
	}

	void Handle(Connection from, string[] m)
	{
		Main main = GetComponent<Main>();
		switch (m[0])
		{
			case "Name":
				from.Name = m[1];
				Pending.Remove(from);
				mConnections.Add(from);
				SendPlayers();
				break;
			case "Players":
				MyIndex = int.Parse(m[1]);
				List<Connection> players = new List<Connection>();
				foreach (string name in m[2].Split('%'))
				{
					Connection old = mConnections.Find(o => o.Name == name && !players.Contains(o));
					players.Add(old ?? new Connection { Name = name });
				}
				foreach (Connection o in mConnections)
					if (!players.Contains(o) && o.mCar)
						Destroy(o.mCar.gameObject);
				mConnections = players;
				ShowPlayers();
				break;
			case "BeginVote":
				main.onBeginVote();
				break;
			case "Vote":
				if (m[1] == "1")
					Main.TotalDerpy++;
				else
					Main.TotalRace++;
				main.RefreshVote();
				if (Listener != null)
					Broadcast("Vote^" + m[1], from);
				break;
			case "Load":
				StartRound();
				main.OnLoadLevel(int.Parse(m[1]));
				break;
			case "Loaded":
				PlayerLoaded(from);
				break;
			case "Count":
				main.OnBeginCountDown();
				break;
			case "Car":
				int index = Listener != null ? mConnections.IndexOf(from) : int.Parse(m[1]);
				if (index < 0 || index >= mConnections.Count || index == MyIndex)
					break;
				if (mConnections[index].mCar)
					mConnections[index].mCar.GetComponent<CarController>().UpdateCar(m[2]);
				if (Listener != null)
					Broadcast("Car^" + index + "^" + m[2], from);
				break;
			case "Finish":
				AddResult(from, int.Parse(m[2]));
				break;
			case "Results":
				main.FinishedRace(m[1]);
				break;
			case "Dead":
				PlayerOut(from);
				break;
			case "Winner":
				main.OnDerpyFinished(m[1]);
				break;
		}
	}

	// A connection closed: a client goes back to the menu, the host drops that player.
	void Lost(Connection c)
	{
		if (c == Server)
		{
			StopClient();
			GetComponent<Main>().ConnectionFailedBack();
			return;
		}
		Close(c);
		Pending.Remove(c);
		if (!mConnections.Remove(c))
			return;
		if (c.mCar)
			Destroy(c.mCar.gameObject);
		SendPlayers();
	}

	// The host tells each client the room's order and where it stands in it, and lists the names itself.
	void SendPlayers()
	{
		List<string> names = new List<string>();
		foreach (Connection c in mConnections)
			names.Add(c.Name);
		for (int i = 1; i < mConnections.Count; i++)
			Send(mConnections[i], "Players^" + i + "^" + string.Join("%", names));
		ShowPlayers();
	}

	void ShowPlayers()
	{
		string list = "<color=#00ff00ff>Players:</color>";
		foreach (Connection c in mConnections)
			list += "\n" + c.Name;
		GetComponent<Main>().WifiPList.text = list;
	}

	void StartRound()
	{
		InGame = true;
		Results.Clear();
		foreach (Connection c in mConnections)
			c.Loaded = c.Done = false;
	}

	// On the host: once every player has its level, the countdown starts on all.
	void PlayerLoaded(Connection c)
	{
		c.Loaded = true;
		if (mConnections.Exists(o => !o.Loaded))
			return;
		foreach (Connection o in mConnections)
			o.Loaded = false;
		Broadcast("Count", null);
		GetComponent<Main>().OnBeginCountDown();
	}

	// On the host: the results in order of time, shown to every player who has finished.
	void AddResult(Connection c, int time)
	{
		if (!isRacing || c.Done)
			return;
		c.Done = true;
		int at = Results.FindIndex(r => r.Value > time);
		Results.Insert(at < 0 ? Results.Count : at, new KeyValuePair<string, int>(c.Name, time));
		string list = "\nTime";
		for (int i = 0; i < Results.Count; i++)
			list += "\n" + (i + 1) + ". " + Results[i].Key + ": <color=#00ff00ff>" + Results[i].Value + "</color>";
		foreach (Connection o in mConnections)
			if (o.Done && o.Client != null)
				Send(o, "Results^" + list);
		if (mConnections[0].Done)
			GetComponent<Main>().FinishedRace(list);
	}

	// On the host: a player fell in derpy; when one is left, every screen shows the winner.
	void PlayerOut(Connection c)
	{
		if (c.Done)
			return;
		c.Done = true;
		List<Connection> left = mConnections.FindAll(o => !o.Done);
		if (left.Count > 1)
			return;
		// With no one left standing, the one who fell last wins.
		string winner = left.Count == 1 ? left[0].Name : c.Name;
		foreach (Connection o in mConnections)
			o.Done = true;
		Broadcast("Winner^" + winner, null);
		GetComponent<Main>().OnDerpyFinished(winner);
	}
}
