/*
 * Tests community map sharing against a map server that each test instance starts on port 8456 and
 * stops in Dispose. The helpers drive the game only through named presses from EditorTests. Each
 * test builds a small map, uploads it under a name, waits for the server's thread, and reopens the
 * community list so it is fetched again. The tests check what the screens and PlayerPrefs then
 * show. The last test checks TextureScaler on its own, with no server use.
 */
using MapServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static EditorTests;

public class CommunityTests : GameTest
{
	readonly MapServerHost server = new MapServerHost(8456);

	public CommunityTests() { server.Start(); }

	public override void Dispose()
	{
		server.Stop();
		base.Dispose();
	}

	static bool Active(string name) { return Named(name).activeSelf; }

	/// <summary>A block, a spawn and the finish.</summary>
	static void BuildSmallMap()
	{
		// Spawn, checkpoint and finish cycle under OnObjectSelection. So the -1 before the last
		// placement steps back from the spawn to the finish.
		Do("MapMaker.OnObject", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased",
			"MapMaker.OnCheckPoint", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased",
			"MapMaker.OnCheckPoint", "MapMaker.OnObjectSelection -1", "MapMaker.OnObjectPlaced", "MapMaker.OnObjectReleased");
	}

	void Upload(string name)
	{
		// The name has to be in the field before OnMapNameChange reads it, and OnUploadFinal then
		// sends the map under that name.
		Named("StaticRename").GetComponent<InputField>().text = name;
		Do("MapMaker.OnMapNameChange", "MapMaker.OnUploadFinal");
	}

	/// <summary>The stand-in server takes in an upload or a vote on a thread of its own: a moment for it.</summary>
	static void Settle() { Thread.Sleep(200); }

	static void Browse()
	{
		Settle();
		// Closes the uploaded screen and goes back through the main menu into the community list,
		// which fetches the list and thumbnails again. The five seconds give those downloads time
		// to arrive.
		Do("MapMaker.OnUploadCancel", "MapMaker.OnBack", "Main.OnMapEditor", "MapEditor.OnCommunityMaps");
		Seconds(5);
	}

	[Fact]
	public void UploadedMapsAreListedWithThumbnailsAndDownloadAsSaved()
	{
		Start();
		OpenNewMap();
		Do("MapMaker.OnUploadFinal");
		// With an empty map, OnUploadFinal shows neither the uploading nor the uploaded screen.
		Assert.False(Active("MapUploadingInterface") || Active("MapUploadedInterface"));

		BuildSmallMap();
		// Nothing listens at 127.0.0.2: the upload fails and says so.
		MapEditor.ServerAddress = "127.0.0.2";
		Do("MapMaker.OnSave", "MapMaker.OnUploadFinal");
		Assert.True(Active("UploadFailed") && !Active("MapUploadingInterface"));
		MapEditor.ServerAddress = "127.0.0.1";
		Do("MapMaker.OnUploadFailedBack");
		// Each pass closes the last upload's screen, saves, and uploads again. The server numbers
		// the maps in order, so pass i gets Map#(i+1), from Map#1 to Map#10.
		for (int i = 0; i < 10; i++)
		{
			Do("MapMaker.OnUploadCancel", "MapMaker.OnSave");
			Upload("Track" + i);
			Assert.Equal("Map#" + (i + 1), TextOf("MapID"));
		}

		StringWriter bridge = new StringWriter();
		TextWriter console = Console.Out;
		// Console output is captured so the printed share text can be checked. The finally
		// restores it even if the press throws.
		Console.SetOut(bridge);
		try { Do("MapMaker.takeScreenShotAndShare"); }
		finally { Console.SetOut(console); }
		Assert.Contains("Map #10", bridge.ToString());
		Assert.Contains("startActivity", bridge.ToString());
		byte[] share = File.ReadAllBytes(Directory.GetFiles(Data, "Share.jpg", SearchOption.AllDirectories).Single());
		// FF D8 is the JPEG start-of-image marker.
		Assert.Equal(new byte[] { 0xFF, 0xD8 }, share.Take(2));

		// Kept to compare with the map saved from the download later.
		string data = PlayerPrefs.GetString("MapData0");
		Browse();
		Assert.Equal("0", TextOf("PageNumber"));
		// Page 0 lists nine maps, newest first: index 0 is Track9 and index 8 is Track1. The "(0)"
		// is the vote count, as the vote test's "Jump (1)" shows.
		for (int i = 0; i < 9; i++)
		{
			Assert.Equal("Track" + (9 - i) + " (0)", Editor.mapTexts[i].text);
			Assert.Equal(256, Editor.mapImages[i].sprite.texture.width);
			Assert.Equal(128, Editor.mapImages[i].sprite.texture.height);
		}
		// Paging below 0 stays on page 0. Page 1 holds only Track0, so Map0 shows and Map1 is
		// hidden.
		Do("MapEditor.OnNextPage -1");
		Assert.Equal("0", TextOf("PageNumber"));
		Do("MapEditor.OnNextPage 1");
		Seconds(1);
		Assert.Equal("Track0 (0)", Editor.mapTexts[0].text);
		Assert.True(Active("Map0"));
		Assert.False(Active("Map1"));

		Do("MapEditor.OnSelectMap 0");
		Assert.Equal("Track0\nby " + Main.PlayerName, TextOf("SelectedMapName"));
		Assert.Equal("Download", TextOf("Download"));
		// The download is stored as the second local map, at index 1. Its data must equal what was
		// saved before the upload.
		Do("MapEditor.OnMapPlayDownload");
		Assert.Equal("Play", TextOf("Download"));
		Assert.Equal(2, PlayerPrefs.GetInt("MapCount"));
		Assert.Equal("Track0", PlayerPrefs.GetString("MapName1"));
		Assert.Equal(data, PlayerPrefs.GetString("MapData1"));

		// Once downloaded, the map offers Play. Playing opens it in the editor with its block
		// first in World and one spawn.
		Do("MapEditor.BackFromSelected", "MapEditor.OnSelectMap 0");
		Assert.Equal("Play", TextOf("Download"));
		Do("MapEditor.OnMapPlayDownload");
		Frames(1);
		Assert.True(Active("MapEditorInterface"));
		Assert.Equal("Object_0", Named("World").transform.GetChild(0).name);
		Assert.Equal(1, Named("SpawnHolder").transform.childCount);
	}

	[Fact]
	public void AVoteCountsOnceAtTheServerAndOnTheScreen()
	{
		Start();
		OpenNewMap();
		BuildSmallMap();
		Do("MapMaker.OnSave");
		Upload("Jump");
		Do("MapMaker.OnUploadCancel");
		Assert.True(Active("MapEditorInterface"));
		Assert.False(Active("MapUploadedInterface"));
		Browse();
		// Of two upvotes and a downvote, only the first vote counts on the screen.
		Do("MapEditor.OnSelectMap 0", "MapEditor.OnMapVote 1", "MapEditor.OnMapVote 1", "MapEditor.OnMapVote -1");
		Assert.Equal("1", TextOf("UpVotes"));
		Assert.Equal("0", TextOf("DownVotes"));

		// After the server has had its moment, reopening the list fetches the count again, and it
		// shows the single vote.
		Settle();
		Do("MapEditor.BackFromSelected", "MapEditor.BackFromCMaps", "MapEditor.OnCommunityMaps");
		Seconds(1);
		Assert.Equal("Jump (1)", Editor.mapTexts[0].text);
	}

	[Fact]
	public void TextureScalerResizesWithPointOrBilinearSampling()
	{
		Texture2D tex = new Texture2D(2, 2);
		// SetPixels fills rows from the bottom: (0,0) black, (1,0) white, (0,1) red, (1,1) blue.
		// Point sampling at 4×4 copies each source pixel into a 2×2 block, so (1,1) is black,
		// (2,0) is white and (3,3) is blue.
		tex.SetPixels(new[] { Color.black, Color.white, Color.red, Color.blue });
		TextureScaler.scale(tex, 4, 4, FilterMode.Point);
		Assert.Equal(4, tex.width);
		Assert.Equal(4, tex.height);
		Assert.Equal(Color.black, tex.GetPixel(1, 1));
		Assert.Equal(Color.white, tex.GetPixel(2, 0));
		Assert.Equal(Color.blue, tex.GetPixel(3, 3));

		tex = new Texture2D(2, 2);
		tex.SetPixels(new[] { Color.black, Color.white, Color.red, Color.blue });
		// With no filter mode given, the 4×1 result blends the two rows equally. Pixel 0 is half
		// black and half red, (0.5,0,0). Pixel 1 lies a quarter of the way from there toward the
		// white/blue column (0.5,0.5,1), giving (0.5,0.125,0.25).
		TextureScaler.scale(tex, 4, 1);
		Assert.Equal(1, tex.height);
		Assert.True(new Color(0.5f, 0, 0, 1) == tex.GetPixel(0, 0));
		Assert.True(new Color(0.5f, 0.125f, 0.25f, 1) == tex.GetPixel(1, 0));
	}
}
