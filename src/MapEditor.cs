/*
 * Runs the map menu: a local list of maps kept in PlayerPrefs under MapCount, MapName<i> and
 * MapData<i>, and a community browser that talks to a TCP server on port 8456. LoadMapsToInterface
 * rebuilds the local rows after every add, delete or download. OnMapClicked stores the chosen
 * index in the static TargetMap, which rename, delete and load then use. The browser fetches pages
 * of nine entries with thumbnails into parallel slot arrays, and the player can select a slot,
 * vote on it or download it as a new local map. Loading passes data through the static LoadMap,
 * MapData and MapName, then enables MapMaker and disables this component.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System;
using System.Net.Sockets;
using UnityEngine.UI;

public class MapEditor : MonoBehaviour {

    public RectTransform scrollParent, mapTitle, itemPrefab, Adder, Rename, Delete, Load;

    public Text RenamedText;

    public float YOffset = 400f;

    // The community map server; the start program can point it elsewhere.
    public static string ServerAddress = "203.0.113.10";

    public static bool LoadMap = false;

    public GameObject cMaps, selectedMap, Menu;

    public static int TargetMap;

    public static string MapData, MapName;

    public static bool NewMaps = true;

    public static int curPage = 0, curMap = 0, curPageMark = 0;

    public Text PageNumber;

    public Text Download;

    public Text SelectedMapName, UpVotes, DownVotes;

    public Image SelectedMap;

    public bool hasMap = false;

    bool VotedBefore;
    /// <summary>
    /// Row objects in the same order as the PlayerPrefs indices, so myMaps[k] shows map k.
    /// </summary>
    public List<RectTransform> myMaps = new List<RectTransform>();

    /// <summary>
    /// Nine page slots; the arrays below share this indexing, and the page arithmetic in
    /// LoadMapsFromServer assumes nine per page.
    /// </summary>
    public Image[] mapImages = new Image[9];
    public Text[] mapTexts = new Text[9];
    public string[] mapNames = new string[9], mapMakers = new string[9];

    /// <summary>
    /// Track ID of the last map fetched by OnMapPlayDownload; OnSelectMap compares each slot
    /// against it to choose between Download and Play.
    /// </summary>
    public int DownloadedMapID = 0;

    /// <summary>
    /// Per-slot vote counts and server track IDs, filled by LoadMapsFromServer.
    /// </summary>
    int[] VoteUps = new int[9], VoteDowns = new int[9], TrackIDS = new int[9];


    void Start () {
	
	}

    public void MapRenamed() {
        // Only names longer than three characters that differ from the placeholder are accepted;
        // the input field is reset to the placeholder either way.
        if (RenamedText.text.Length > 3 && !RenamedText.text.Equals("Rename")) {
            myMaps[TargetMap].transform.GetChild(0).GetComponent<Text>().text = RenamedText.text;

            PlayerPrefs.SetString("MapName" + TargetMap, RenamedText.text);
        }
        RenamedText.transform.parent.GetComponent<InputField>().text = "Rename";
    }

    public void LoadMapsToInterface() {
        enabled = true;

        // Old rows are destroyed and the list is cleared, so repeated calls don't stack duplicate
        // rows.
        for (int p = 0; p < myMaps.Count; p++) {
            Destroy(myMaps[p].gameObject);
        }
        myMaps.Clear();

        int MapCount = PlayerPrefs.GetInt("MapCount", 0);
        int lastIndex = 0;

        for (int i = 0; i < MapCount; i++) {
            // The lambda captures this per-iteration copy; capturing i directly would give every
            // button the loop's final value.
            int tempI = i;
            RectTransform thisItem = Instantiate(itemPrefab);
            thisItem.SetParent(scrollParent, false);

            // Row i sits YOffset*i below the prefab's position, e.g. 800 units down for the third
            // row at the default 400.
            thisItem.anchoredPosition -= YOffset * i * Vector2.up;

            Button itemButton = thisItem.GetComponent<Button>();
            itemButton.onClick.AddListener(() => { OnMapClicked(tempI); });

            lastIndex = i;
            thisItem.GetChild(0).GetComponent<Text>().text = PlayerPrefs.GetString("MapName" + i);

            myMaps.Add(thisItem);

        }

        // The add button goes to the last row's offset, or to the top when there are no maps.
        Adder.anchoredPosition = -(YOffset * lastIndex) * Vector2.up;

        mapTitle.GetChild(0).GetComponent<Text>().text = "My Maps: " + MapCount;

        // Until OnMapClicked moves them onto a row, the Load, Rename and Delete buttons sit at a
        // fixed y coordinate instead of beside any item.
        Load.anchoredPosition = new Vector2(Load.anchoredPosition.x, 123123f);
        Rename.anchoredPosition = new Vector2(Rename.anchoredPosition.x, 123123f);
        Delete.anchoredPosition = new Vector2(Delete.anchoredPosition.x, 123123f);
    }

    public void OnMapClicked(int MapID) {
        // Moves the three action buttons level with the clicked row.
        Load.anchoredPosition = new Vector2(Load.anchoredPosition.x, myMaps[MapID].anchoredPosition.y);
        Rename.anchoredPosition = new Vector2(Rename.anchoredPosition.x, myMaps[MapID].anchoredPosition.y);
        Delete.anchoredPosition = new Vector2(Delete.anchoredPosition.x, myMaps[MapID].anchoredPosition.y);

        TargetMap = MapID;
    }

    public void OnMapDeleteClicked() {
        PlayerPrefs.DeleteKey("MapData" + TargetMap);
        PlayerPrefs.DeleteKey("MapName" + TargetMap);

        // New count, floored at zero when no maps were stored.
        int Count = PlayerPrefs.GetInt("MapCount", 0) - 1;
        PlayerPrefs.SetInt("MapCount", Count >= 0 ? Count : 0);

        // Shifts every later entry down one index to close the gap; e.g. deleting 0 of 3 copies 1
        // to 0 and 2 to 1, and the new count of 2 leaves old index 2 outside the list.
        for (int i = TargetMap; i < Count; i++) {
            PlayerPrefs.SetString("MapName" + i, PlayerPrefs.GetString("MapName" + (i + 1)));
            PlayerPrefs.SetString("MapData" + i, PlayerPrefs.GetString("MapData" + (i + 1)));
        }



        PlayerPrefs.Save();

        LoadMapsToInterface();
    }

    public void BeginLoadMap() {
        // LoadMap is true only while Main.LoadLevelEmpty runs; the map itself travels in the
        // static MapData and MapName.
        LoadMap = true;
        MapData = PlayerPrefs.GetString("MapData" + TargetMap);
        MapName = PlayerPrefs.GetString("MapName" + TargetMap);
        GetComponent<Main>().LoadLevelEmpty();
        MapMaker.InEditor = true;
        LoadMap = false;
        GetComponent<MapMaker>().enabled = true;
        MapMaker.InEditor = true;
        enabled = false;
    }

    /// <summary>
    /// Same hand-off as BeginLoadMap, but keeps whatever MapData and MapName already hold, as set
    /// by OnMapPlayDownload.
    /// </summary>
    public void BeginLoadMapTwo() {
        LoadMap = true;
        GetComponent<Main>().LoadLevelEmpty();
        MapMaker.InEditor = true;
        LoadMap = false;
        GetComponent<MapMaker>().enabled = true;
        MapMaker.InEditor = true;
        enabled = false;
    }
   
    public delegate void ClickAction(int i);
    public static event ClickAction OnClicked;

    public void OnAddNewMapClicked() {
        int MapCount = PlayerPrefs.GetInt("MapCount", 0) + 1;
        PlayerPrefs.SetInt("MapCount", MapCount);
        // Two-digit suffix: count 7 gives Map_07, count 12 gives Map_12.
        string c = (MapCount < 10) ? "0" + MapCount : "" + MapCount;

        // The new entry takes index MapCount-1 with empty map data.
        PlayerPrefs.SetString("MapName" + (MapCount - 1), "Map_" + c);
        PlayerPrefs.SetString("MapData" + (MapCount - 1), "");

        PlayerPrefs.Save();
        LoadMapsToInterface();
    }

    public void BackFromSelected() {
        selectedMap.SetActive(false);
        cMaps.SetActive(true);
    }

    public void BackFromCMaps() {
        cMaps.SetActive(false);
        Menu.SetActive(true);
    }

    public void OnNextPage(int Dir) {
        // Going back from page 0 is ignored; otherwise the page stays within 0..100 and is fetched
        // again. The label updates at once, before the coroutine's reply arrives.
        if (Dir == -1 && curPage == 0) return;
        curPage += Dir;
        curPage = Mathf.Clamp(curPage, 0, 100);
        StartCoroutine(LoadMapsFromServer());
        PageNumber.text = "" + curPage;
    }

    public void OnCommunityMaps() {
        cMaps.SetActive(true);
        Menu.SetActive(false);
        curPage = 0;
        StartCoroutine(LoadMapsFromServer());
        PageNumber.text = "" + curPage;
    }

    /// <summary>
    /// Each request is two frames, a 4-byte length from BitConverter in machine byte order followed
    /// by that many ASCII bytes: the command, then the page number. The reply is a length-prefixed
    /// map count, a length-prefixed list, then one length-prefixed thumbnail per listed entry.
    /// Connecting and the text reads block the caller; only the thumbnail loop yields.
    /// </summary>
    public IEnumerator LoadMapsFromServer() {
        using TcpClient client = new TcpClient(ServerAddress, 8456);
        NetworkStream stream = client.GetStream();

        string message = "Map_List_New";
        byte[] data = Encoding.ASCII.GetBytes(message);
        int toSendLen = Encoding.ASCII.GetByteCount(message);
        byte[] toSendLenBytes = BitConverter.GetBytes(toSendLen);
        stream.Write(toSendLenBytes, 0, toSendLenBytes.Length);
        stream.Write(data, 0, data.Length);

        message = curPage + "";
        data = Encoding.ASCII.GetBytes(message);
        toSendLen = Encoding.ASCII.GetByteCount(message);
        toSendLenBytes = BitConverter.GetBytes(toSendLen);
        stream.Write(toSendLenBytes, 0, toSendLenBytes.Length);
        stream.Write(data, 0, data.Length);

        stream.Flush();

        byte[] rcvLenBytes = new byte[4];
        ReadBlock(stream, 4).CopyTo(rcvLenBytes, 0);
        int rcvLen = BitConverter.ToInt32(rcvLenBytes, 0);
        byte[] rcvBytes = ReadBlock(stream, rcvLen);
        // Total number of maps on the server, parsed as a decimal integer; a non-numeric reply
        // throws here.
        int serverMapCount = int.Parse(Encoding.ASCII.GetString(rcvBytes));

        rcvLenBytes = new byte[4];
        ReadBlock(stream, 4).CopyTo(rcvLenBytes, 0);
        rcvLen = BitConverter.ToInt32(rcvLenBytes, 0);
        rcvBytes = ReadBlock(stream, rcvLen);

        // Entries are separated by '%' and fields within an entry by '^': name, maker, up votes,
        // down votes.
        string[] pageMaps = Encoding.ASCII.GetString(rcvBytes).Split('%');
        // Track IDs count down from the newest: with 25 maps on the server, page 1 starts at
        // 25-9=16 and its slots get 16 down to 8.
        curPageMark = serverMapCount - (curPage * 9);

        int itemCount = Math.Min(pageMaps.Length, mapImages.Length);

        for (int i = 0; i < itemCount; i++) {

            // An empty entry, such as one after a trailing '%', ends the list.
            if (pageMaps[i].Equals("")) break;

            string[] splitData = pageMaps[i].Split('^');

            mapImages[i].gameObject.SetActive(true);

            TrackIDS[i] = curPageMark - (i);

            mapNames[i] = splitData[0];
            mapMakers[i] = splitData[1];
            VoteUps[i] = int.Parse(splitData[2]);
            VoteDowns[i] = int.Parse(splitData[3]);
            mapTexts[i].text = mapNames[i] + " (" + (VoteUps[i] - VoteDowns[i]) + ")";
        }
        // Every slot is hidden here; the thumbnail pass below shows each slot that has an entry
        // again.
        for (int i = 0; i < 9; i++) {
            mapImages[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < itemCount; i++) {

            if (pageMaps[i].Equals("")) break;

            mapImages[i].gameObject.SetActive(true);

            // Thumbnails arrive in list order; a negative length stops reading and a zero length
            // leaves that slot's sprite unchanged.
            byte[] thumbLenBytes = new byte[4];
            ReadBlock(stream, 4).CopyTo(thumbLenBytes, 0);
            int thumbLen = BitConverter.ToInt32(thumbLenBytes, 0);

            if (thumbLen < 0) break;
            if (thumbLen == 0) continue;

            MemoryStream thumbData = new MemoryStream();
            byte[] chunk = new byte[Math.Min(thumbLen, 8192)];
            int read = 0;
            int trycount = 0;
            // Each pass waits half a second, then reads while data is available; reading stops
            // after 11 passes or when a read returns nothing.
            while (read < thumbLen) {
                yield return new WaitForSeconds(0.5f);
                int n;
                do {
                    n = stream.Read(chunk, 0, Math.Min(chunk.Length, thumbLen - read));
                    if (n > 0) {
                        thumbData.Write(chunk, 0, n);
                        read += n;
                    }
                } while (n > 0 && read < thumbLen && stream.DataAvailable);
                trycount++;
                if (trycount > 10 || n <= 0) {
                    break;
                }
            }
            // Given up mid-picture: the rest of the stream is out of step, so read no further thumbnails.
            if (read < thumbLen) break;
            try {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(thumbData.ToArray());
                // A fixed 256 by 128 region of the decoded texture is used; any exception from
                // decoding or sprite creation leaves the slot without a sprite.
                mapImages[i].sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, 256, 128), new Vector2(0.5f, 0.5f));
            }
            catch {
                mapImages[i].sprite = null;
            }
        }

        stream.Close();
        client.Close();
    }

    /// <summary>
    /// Reads until length bytes are collected or the stream reports its end, so an early close
    /// gives a shorter result than asked; a length of zero yields an empty array.
    /// </summary>
    private static byte[] ReadBlock(NetworkStream stream, int length) {
        if (length < 0) throw new IOException("Invalid length prefix: " + length);
        MemoryStream block = new MemoryStream();
        byte[] buffer = new byte[Math.Min(length, 8192)];
        while (block.Length < length) {
            int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - block.Length));
            if (n <= 0) break;
            block.Write(buffer, 0, n);
        }
        return block.ToArray();
    }

    /// <summary>
    /// Returns the ASCII bytes up to, but not including, the next '\n'; at end of stream it returns
    /// the partial line, or null if no byte was read.
    /// </summary>
    public static string readLine(NetworkStream inputStream) {
        int dataByte;
        MemoryStream memio = new MemoryStream();
        dataByte = inputStream.ReadByte();
        while (dataByte != '\n') {
            if (dataByte == -1) {
                break;
            }
            memio.WriteByte((byte)dataByte);
            dataByte = inputStream.ReadByte();
        }
        if (dataByte == -1 && memio.GetBuffer().Length == 0) {
            return null;
        }
        return Encoding.ASCII.GetString(memio.ToArray());
    }

    public void OnMapPlayDownload() {
        // Once the selected slot has been downloaded, the button plays it from the MapData and
        // MapName set during that download.
        if (hasMap) {
            BeginLoadMapTwo();
            selectedMap.SetActive(false);
            return;
        }

        using TcpClient client = new TcpClient(ServerAddress, 8456);
        NetworkStream stream = client.GetStream();

        string message = "Map_Download";
        byte[] data = Encoding.ASCII.GetBytes(message);
        int toSendLen = Encoding.ASCII.GetByteCount(message);
        byte[] toSendLenBytes = BitConverter.GetBytes(toSendLen);
        stream.Write(toSendLenBytes, 0, toSendLenBytes.Length);
        stream.Write(data, 0, data.Length);

        // Asks the server for the selected slot's track ID.
        message = TrackIDS[curMap] + "";
        data = Encoding.ASCII.GetBytes(message);
        toSendLen = Encoding.ASCII.GetByteCount(message);
        toSendLenBytes = BitConverter.GetBytes(toSendLen);
        stream.Write(toSendLenBytes, 0, toSendLenBytes.Length);
        stream.Write(data, 0, data.Length);

        stream.Flush();

        byte[] rcvLenBytes = new byte[4];
        ReadBlock(stream, 4).CopyTo(rcvLenBytes, 0);
        int rcvLen = BitConverter.ToInt32(rcvLenBytes, 0);
        byte[] rcvBytes = ReadBlock(stream, rcvLen);

        // Marks this slot as downloaded so the next press plays it.
        DownloadedMapID = TrackIDS[curMap];
        hasMap = true;

        stream.Close();
        client.Close();

        Download.text = "Play";

        // A new local slot is created first, then its placeholder name and empty data at the last
        // index are overwritten with the downloaded map.
        OnAddNewMapClicked();
        MapData = Encoding.ASCII.GetString(rcvBytes);
        MapName = mapNames[curMap];
        TargetMap = (PlayerPrefs.GetInt("MapCount", 0) - 1);
        PlayerPrefs.SetString("MapData" + TargetMap, MapData);
        PlayerPrefs.SetString("MapName" + TargetMap, MapName);

        LoadMapsToInterface();
    }



    public void OnMapVote(int vote) {
        // One vote per selection; OnSelectMap clears the flag.
        if (VotedBefore) return;

        VotedBefore = true;

        using TcpClient client = new TcpClient(ServerAddress, 8456);
        NetworkStream stream = client.GetStream();

        string message = "Map_List_Vote";
        byte[] data = Encoding.ASCII.GetBytes(message);
        int toSendLen = Encoding.ASCII.GetByteCount(message);
        byte[] toSendLenBytes = BitConverter.GetBytes(toSendLen);
        stream.Write(toSendLenBytes, 0, toSendLenBytes.Length);
        stream.Write(data, 0, data.Length);

        // Payload is trackID^vote; no reply is read.
        message = TrackIDS[curMap] + "^" + vote;
        data = Encoding.ASCII.GetBytes(message);
        toSendLen = Encoding.ASCII.GetByteCount(message);
        toSendLenBytes = BitConverter.GetBytes(toSendLen);
        stream.Write(toSendLenBytes, 0, toSendLenBytes.Length);
        stream.Write(data, 0, data.Length);
        stream.Flush();

        stream.Close();
        client.Close();

        // Local counts change without waiting for the server; any vote that is not positive counts
        // as a down vote.
        if (vote > 0) {
            VoteUps[curMap]++;
            UpVotes.text = "" + VoteUps[curMap];
        } else {
            VoteDowns[curMap]++;
            DownVotes.text = "" + VoteDowns[curMap];
        }
    }

    /// <summary>
    /// Copies slot MapID into the detail view and makes it curMap, which download and vote use.
    /// </summary>
    public void OnSelectMap(int MapID) {
        selectedMap.SetActive(true);
        SelectedMap.sprite = mapImages[MapID].sprite;
        SelectedMapName.text = mapNames[MapID] + "\nby " + mapMakers[MapID];
        cMaps.SetActive(false);
        curMap = MapID;
        UpVotes.text = "" + VoteUps[curMap];
        DownVotes.text = "" + VoteDowns[curMap];
        // Only the slot whose track ID matches the most recent download shows Play.
        if (DownloadedMapID != TrackIDS[curMap]) {
            hasMap = false;
            Download.text = "Download";
        } else {
            hasMap = true;
            Download.text = "Play";
        }
        VotedBefore = false;
    }

    public void OnTopMaps() {

    }

}
