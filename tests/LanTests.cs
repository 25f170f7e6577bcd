/*
 * Runs LAN play in real time over the loopback. Until steps this process's engine at its frame
 * rate while polling a condition. The second player is either a child dotnet process, driven by
 * "type", "press" and "screen" lines on its input, or a bare TcpClient. The child's printed lines
 * are gathered into Output, and OtherSees searches them. Raw sockets speak the game's framing: a
 * four-byte length, then that many ASCII characters, built by Frame and read back by Next. Dispose
 * kills the child before the base class deletes Data, which also holds the child's data folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using StuntRacing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// LAN play on the loopback: this test process is one player, stepping frames in real time; the other is a second
/// start of the program fed typed lines, or a plain socket that speaks the game's messages.
/// </summary>
public class LanTests : GameTest
{
	/// <summary>
	/// Read from NetworkManager's private static field, so the sockets here use the same port as
	/// the game.
	/// </summary>
	static readonly int Port = (int)typeof(NetworkManager).GetField("Port", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	Process Other;
	readonly StringBuilder Output = new StringBuilder();

	/// <summary>This start, named, at the Wi-Fi menu.</summary>
	void Me(string name)
	{
		Start();
		Commands.Run("type NameField " + name);
		Press("Main.OnNameChange");
		Press("Main.OnWifiPlayer");
	}

	/// <summary>The second player: a second start of the program on its own data folder, named, at the Wi-Fi menu.</summary>
	void StartOther(string name)
	{
		// The child runs StuntRacing.dll from the test's output folder, keeps its data under
		// Data/other, and is given no --map-server.
		ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
		foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "StuntRacing.dll"), "--data", Path.Combine(Data, "other"), "--lan-ip", "127.0.0.1" })
			info.ArgumentList.Add(arg);
		Other = Process.Start(info);
		// Output lines arrive on another thread, so every access to Output takes its lock.
		Other.OutputDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
		Other.BeginOutputReadLine();
		Tell("type NameField " + name, "press Main.OnNameChange", "press Main.OnWifiPlayer");
	}

	void Tell(params string[] lines)
	{
		foreach (string line in lines) Other.StandardInput.WriteLine(line);
		// Flushed so the child reads the lines at once rather than when the buffer fills.
		Other.StandardInput.Flush();
	}

	/// <summary>Steps frames at 50 a second of real time until done holds or the seconds pass.</summary>
	static bool Until(Func<bool> done, float seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		// Frame n is due n*1000/FrameRate ms after the start. At 50 a second, frame 3 is due at 60
		// ms, so if 45 ms have passed the loop sleeps 15 ms. When behind, it steps again without
		// sleeping. done is checked once more at the end, so a condition met on the last step
		// still counts.
		for (long frame = 1; !done() && clock.Elapsed.TotalSeconds < seconds; frame++)
		{
			Engine.Step();
			long due = frame * 1000 / Engine.FrameRate - clock.ElapsedMilliseconds;
			if (due > 0) Thread.Sleep((int)due);
		}
		return done();
	}

	/// <summary>Asks the other start for its screen twice a second until a line holds the text.</summary>
	bool OtherSees(string text, float seconds)
	{
		// Cleared first so lines from earlier screens cannot match.
		lock (Output) Output.Clear();
		int asked = 0;
		return Until(() =>
		{
			// asks on the first poll and every 25th after it, twice a second at 50 frames a
			// second.
			if (asked++ % 25 == 0) Tell("screen");
			lock (Output) return Output.ToString().Contains(text);
		}, seconds);
	}

	public override void Dispose()
	{
		if (Other != null && !Other.HasExited) Other.Kill();
		Other?.WaitForExit();
		base.Dispose();
	}

	static byte[] Frame(string message)
	{
		// The length is the character count in BitConverter's machine byte order. For ASCII text
		// it equals the byte count.
		return BitConverter.GetBytes(message.Length).Concat(Encoding.ASCII.GetBytes(message)).ToArray();
	}

	/// <summary>Steps frames until a whole message that starts with kind has come, skipping others.</summary>
	static string Next(TcpClient socket, string kind)
	{
		string message = null;
		Until(() =>
		{
			// A message is read only when at least its four length bytes are waiting, and then
			// ReadExactly blocks for the whole body. Messages of other kinds are read and dropped.
			// Next returns the last message read even if it is not of the wanted kind, or null if
			// none came within five seconds.
			while (message?.StartsWith(kind) != true && socket.Available >= 4)
			{
				byte[] length = new byte[4], text;
				socket.GetStream().ReadExactly(length);
				socket.GetStream().ReadExactly(text = new byte[BitConverter.ToInt32(length)]);
				message = Encoding.ASCII.GetString(text);
			}
			return message?.StartsWith(kind) == true;
		}, 5);
		return message;
	}

	/// <summary>A plain socket that joins the room as a player.</summary>
	static TcpClient Phone(string name)
	{
		TcpClient phone = new TcpClient("127.0.0.1", Port);
		phone.GetStream().Write(Frame("Name^" + name));
		// The host answers a Name message with its player list.
		Assert.StartsWith("Players^", Next(phone, "Players"));
		return phone;
	}

	[Fact]
	public void PlayersJoinByHostNumberAndBySearchAndLeaveTheRoom()
	{
		Me("Alice");
		Press("Main.OnHostGame");
		Assert.Equal("# HOST: 1", TextOf("hostIP"));
		StartOther("Bob");
		Tell("type IPInput 1", "press Main.OnIpChanged", "press Main.OnJoinGame");
		Assert.True(Until(() => TextOf("WifiPList") == "<color=#00ff00ff>Players:</color>\nAlice\nBob", 20));
		// The child prints a Text's line breaks as " | ".
		Assert.True(OtherSees("WifiPList: <color=#00ff00ff>Players:</color> | Alice | Bob", 5));
		Tell("press Main.Back");
		Assert.True(Until(() => TextOf("WifiPList").EndsWith("Players:</color>\nAlice"), 5));
		// With 0 typed instead of the host number, Bob still joins Alice's room.
		Tell("type IPInput 0", "press Main.OnIpChanged", "press Main.OnJoinGame");
		Assert.True(Until(() => TextOf("WifiPList").EndsWith("Alice\nBob"), 10));
		Press("Main.Back");
		Assert.True(OtherSees("--- screen: MainMenu", 5));
		// Joining with no host running falls back to the main menu within 20 seconds, with the
		// search screen hidden.
		Press("Main.OnJoinGame");
		Assert.True(Until(() => Named("MainMenu").activeSelf, 20));
		Assert.False(Named("WifiSearch").activeSelf);
	}

	[Fact]
	public void ARaceEndsWithBothTimesInOrderOnBothScreens()
	{
		Me("Bob");
		StartOther("Alice");
		Tell("press Main.OnHostGame");
		Assert.True(OtherSees("hostIP: # HOST: 1", 20));
		Press("Main.OnJoinGame");
		Assert.True(Until(() => TextOf("WifiPList").EndsWith("Alice\nBob"), 10));
		Tell("press Main.OnHostStart");
		Assert.True(Until(() => Named("VoteWindow").activeSelf, 5));
		Press("Main.SelectMode", "0");
		Assert.True(OtherSees("VoteRace: Race: 1", 4));
		Assert.True(OtherSees("--- screen: SingleWindow", 8));
		Tell("press Main.OnLoadLevel 1");
		Assert.True(Until(() => SceneManager.GetActiveScene().buildIndex == 1 && Named("CarInterface").activeSelf, 15));

		// The other player's car carries the Name with Alice's name.
		Name other = UnityEngine.Object.FindObjectOfType<Name>();
		Assert.Equal("Alice", other.mName);
		float start = other.transform.position.z;
		Tell("press Main.mInputY 1");
		Press("Main.mInputY", "1");
		Assert.True(Until(() => Named("FinishMenu").activeSelf && TextOf("FinishList").Contains("2. "), 40));
		Assert.True(other.transform.position.z > start + 20);
		// The finish list must name both players with whole-number times. Sorting the two names
		// must give Alice and Bob, and the first time must not exceed the second.
		Match list = Regex.Match(TextOf("FinishList"), "^\nTime\n1\\. (\\w+): <color=#00ff00ff>(\\d+)</color>\n2\\. (\\w+): <color=#00ff00ff>(\\d+)</color>$");
		Assert.True(list.Success);
		Assert.Equal(new[] { "Alice", "Bob" }, new[] { list.Groups[1].Value, list.Groups[3].Value }.Order());
		Assert.True(int.Parse(list.Groups[2].Value) <= int.Parse(list.Groups[4].Value));
		Assert.True(OtherSees("FinishList: " + TextOf("FinishList").Replace("\n", " | "), 5));
	}

	[Fact]
	public void WhenTheHostQuitsMidRaceTheClientGoesBackToTheMenu()
	{
		Me("Bob");
		StartOther("Alice");
		Tell("press Main.OnHostGame");
		Assert.True(OtherSees("hostIP: # HOST: 1", 20));
		Press("Main.OnJoinGame");
		Assert.True(Until(() => TextOf("WifiPList").EndsWith("Alice\nBob"), 10));
		Tell("press Main.OnHostStart");
		Assert.True(Until(() => Named("VoteWindow").activeSelf, 5));
		Press("Main.SelectMode", "0");
		Assert.True(OtherSees("--- screen: SingleWindow", 8));
		Tell("press Main.OnLoadLevel 1");
		Assert.True(Until(() => SceneManager.GetActiveScene().buildIndex == 1 && Named("CarInterface").activeSelf, 15));
		// When the host pauses and quits mid-race, this client must return to the main menu with
		// Networking off.
		Tell("press Main.OnPause", "press Main.OnQuit");
		Assert.True(Until(() => Named("MainMenu").activeSelf && !NetworkManager.Networking, 5));
		Assert.False(Named("CarInterface").activeSelf);
	}

	[Fact]
	public void InDerpyThePlayerWhoFallsFirstLoses()
	{
		Me("Alice");
		Press("Main.OnHostGame");
		StartOther("Bob");
		Tell("press Main.OnJoinGame");
		Assert.True(Until(() => TextOf("WifiPList").EndsWith("Alice\nBob"), 20));
		Press("Main.OnHostStart");
		// After the host starts, the client shows Derpy with no votes. Bob's vote makes it 1,
		// which picks a scene with index past 22.
		Assert.True(OtherSees("VoteDerp: Derpy: 0", 4));
		Tell("press Main.SelectMode 1");
		Assert.True(Until(() => Main.TotalDerpy == 1, 4));
		Assert.True(Until(() => SceneManager.GetActiveScene().buildIndex > 22 && Named("CarInterface").activeSelf, 15));
		// Bob drives backwards, so Alice, here, must be the only name listed and her car not dead.
		Tell("press Main.mInputY -1");
		Assert.True(Until(() => Named("FinishMenu").activeSelf, 20));
		Assert.Equal("\n\nAlice", TextOf("FinishList"));
		Assert.False(Main.mCar.Dead);
		Assert.True(OtherSees("FinishList:  |  | Alice", 5));
	}

	[Fact]
	public void TheHostKeepsTheResultsInOrderOfTime()
	{
		Me("Alice");
		Press("Main.OnHostGame");
		// Set directly, with no race loaded, before the raw sockets send their Finish messages.
		NetworkManager.isRacing = true;
		TcpClient bob = Phone("Bob"), carl = Phone("Carl");
		// Finish^name^time goes to the host, which sends every client the results ordered by time.
		// Carl's 12 goes ahead of Bob's 30, and the host's own 20 from OnFinishedRace lands
		// between them.
		bob.GetStream().Write(Frame("Finish^Bob^30"));
		Assert.Equal("Results^\nTime\n1. Bob: <color=#00ff00ff>30</color>", Next(bob, "Results"));
		carl.GetStream().Write(Frame("Finish^Carl^12"));
		string both = "Results^\nTime\n1. Carl: <color=#00ff00ff>12</color>\n2. Bob: <color=#00ff00ff>30</color>";
		Assert.Equal(both, Next(carl, "Results"));
		Assert.Equal(both, Next(bob, "Results"));
		Assert.False(Named("FinishMenu").activeSelf);
		Main.raceTime = 20;
		NetworkManager.OnFinishedRace();
		Assert.Equal("\nTime\n1. Carl: <color=#00ff00ff>12</color>\n2. Alice: <color=#00ff00ff>20</color>\n3. Bob: <color=#00ff00ff>30</color>", TextOf("FinishList"));
		Assert.Contains("2. Alice", Next(bob, "Results"));
		bob.Close();
		carl.Close();
	}

	[Fact]
	public void TheJoinScreenConnectsToTheHostNumberTyped()
	{
		Me("Bob");
		Assert.Equal("127.0.0.", NetworkManager.GetSplitIP());
		TcpListener host = new TcpListener(IPAddress.Parse("127.0.0.7"), Port);
		host.Start();
		Commands.Run("type IPInput 7");
		Press("Main.OnIpChanged");
		Press("Main.OnJoinGame");
		Assert.True(Until(() => host.Pending(), 5));
		TcpClient connection = host.AcceptTcpClient();
		Assert.Equal("Name^Bob", Next(connection, "Name"));
		Assert.True(NetworkManager.isConnected && Named("WifiReady").activeSelf);
		// Stopping the host must send the client back to the main menu with Networking off.
		host.Stop();
		connection.Close();
		Assert.True(Until(() => Named("MainMenu").activeSelf && !NetworkManager.Networking, 5));
	}

	[Fact]
	public void MessagesAreALengthThenAsciiAndMayComeInPieces()
	{
		Me("Alice");
		Press("Main.OnHostGame");
		// NoDelay sends each byte as soon as it is written. The 20 ms of stepping between bytes
		// makes the host receive both frames in pieces across several frames.
		TcpClient phone = new TcpClient("127.0.0.1", Port) { NoDelay = true };
		foreach (byte b in Frame("Name^Bob").Concat(Frame("Vote^1")))
		{
			phone.GetStream().WriteByte(b);
			Until(() => false, 0.02f);
		}
		Assert.True(Until(() => TextOf("WifiPList").EndsWith("Alice\nBob") && Main.TotalDerpy == 1, 2));
		byte[] length = new byte[4];
		phone.GetStream().ReadExactly(length);
		// The reply's length prefix must equal the character count of "Players^1^Alice%Bob".
		Assert.Equal("Players^1^Alice%Bob".Length, BitConverter.ToInt32(length));
		byte[] text = new byte[BitConverter.ToInt32(length)];
		phone.GetStream().ReadExactly(text);
		Assert.Equal("Players^1^Alice%Bob", Encoding.ASCII.GetString(text));
		// Two frames sent in one write must both count: the two votes make TotalRace 2.
		phone.GetStream().Write(Frame("Vote^0").Concat(Frame("Vote^0")).ToArray());
		Assert.True(Until(() => Main.TotalRace == 2, 2));
		phone.Close();
	}
}
