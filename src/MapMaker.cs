/*
 * Runs a touch-driven track editor on the main camera. A one-finger drag either orbits the camera
 * or moves, rotates or scales the selected piece, a pinch dollies the camera, and a quick tap
 * picks a piece by raycast. Placed pieces live under three scene roots found by name (World,
 * SpawnHolder, CheckPointHolder) and are told apart by "Kind_Index" object names, which selection,
 * saving and loading all parse. SaveMap flattens those roots into a semicolon-separated string,
 * MapLoad rebuilds the scene from that string, and BeginServerUpload sends it with a thumbnail
 * over a length-prefixed TCP exchange. Roads are edited through the control points of a Curvy
 * spline held by a WakeGenerator or WakeGeneratorHollow, using the shared SelectedObject,
 * SelectedCPInt and SelectedCP selection. OnSpawn switches to play mode with a real car, and
 * Paused or Finished return to editing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

using System.IO;
using System;
using System.Text;
using System.Net.Sockets;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy;

/// <summary>
/// Expects to sit on the main camera: the static helpers reach it through Camera.main, and every
/// camera orbit, pinch and placement offset in this class acts on this component's own transform.
/// </summary>
public class MapMaker : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Shown by OnSave only when World, SpawnHolder and CheckPointHolder all have children and at
    /// least one checkpoint child is a Finish.
    /// </summary>
    public Transform UploadButton;
    /// <summary>
    /// Panel with the thumbnail and the final upload button; takeScreenShotAndUpload turns it on
    /// once the screenshot sprite is ready.
    /// </summary>
    public Transform MapUploaderInterface;
    public Transform UploadFailed;
    /// <summary>
    /// Progress panel shown while BeginServerUpload runs; FillImage on it is set to a quarter
    /// before the socket work starts.
    /// </summary>
    public Transform MapUploadingInterface;
    public Transform MapUploadedInterface;
	/// <summary>
	/// The placer panel (picking a new piece) and the editor panel (working on placed pieces) are
	/// swapped in and out together by the selection and placement handlers.
	/// </summary>
	public Transform ObjectPlacerInterface;
	public Transform MapEditorInterface;
    public Image FillImage;
    /// <summary>
    /// Thumbnail's texture is the image that is JPEG-encoded and uploaded and later shared;
    /// Thumbnail2 is given the same sprite so both panels show it.
    /// </summary>
    public Image Thumbnail;
    public Image Thumbnail2;
    public Text MapName, MapID, UploadFailedText;
    /// <summary>
    /// Ok and Delete are shown whenever something is selected and hidden again when the selection
    /// is released or deleted.
    /// </summary>
    public Transform Delete, Ok, Spawn;
    /// <summary>
    /// Toggle for ActiveAxis; its first child holds the Text label that OnAxis rewrites.
    /// </summary>
    public Transform Axis;
    public Transform ObjectTools;
    public Transform RoadTools;
    public Transform RoadSelectTools;
    public Transform RoadScaleTools;
    public Transform EffectTools;
    public Transform SpawnTools;
    /// <summary>
    /// Distance in front of the camera at which each entry of Objects is first placed, looked up by
    /// the same index, so it needs at least as many entries as Objects.
    /// </summary>
    public int[] ZoomOffsets;
    /// <summary>
    /// The index into this array is written into placed names ("Object_3") and into saved map data,
    /// so reordering the array changes what old maps load.
    /// </summary>
    public Transform[] Objects;
    /// <summary>
    /// Road prefabs, each expected to carry a WakeGenerator or WakeGeneratorHollow; the road picker
    /// only cycles through indexes 0 and 1.
    /// </summary>
    public Transform[] Roads;
    /// <summary>
    /// CheckPoint and Finish are instantiated both when placing from the picker and when loading
    /// "C" and "F" records.
    /// </summary>
    public Transform CheckPoint, Finish, Force;
    public Text ObjectSelectionText, SelectedText, RoadWidth, RoadHeight, SelectedRoadPoint, RoadPointCount, MoveXYZ, RotateXYZ;

    /// <summary>
    /// EditorState decides which tool panel is visible and what a one-finger drag edits in Update;
    /// SelectedObject with no selected object is the idle state in which drags move the camera.
    /// </summary>
    public enum EditorStates
    {
        SelectedObject, SelectedCheckPoint, SelectedForce, SelectedRoad, RoadScaleTool, RoadSelectTool,EffectTool, ObjectSelection, RoadSelection, CheckpointSelection, CarSelection, ForcePreview
    }
    /// <summary>
    /// The active tool picks whether a one-finger drag translates, rotates or scales the selection
    /// in Update.
    /// </summary>
    public enum EditorTools
    {
        SpawnTool, MoveTool, RotateTool, ScaleTool
    }
    /// <summary>
    /// XY moves along the camera's flattened right axis and world up; XZ moves along the flattened
    /// right and forward axes, keeping the height.
    /// </summary>
    public enum ToolsAxis {
        XY, XZ
    }
        
    /// <summary>
    /// Static flag cleared by OnBack when leaving the editor.
    /// </summary>
    public static bool InEditor = false;
    public EditorTools EditorActiveTool = EditorTools.MoveTool;
    public ToolsAxis ActiveAxis;
    public EditorStates EditorState;

    /// <summary>
    /// Camera pose stored by OnSpawn so that Paused can put the editor camera back after play mode.
    /// </summary>
    private Quaternion cameraRotation;

    private Vector3 cameraPosition;

    /// <summary>
    /// Index of the current choice in the active picker; its range depends on EditorState (Objects,
    /// the two roads, or 0 to 2 for spawn, checkpoint and finish).
    /// </summary>
    public int ObjectID;
    public int SpawnCarType;
    /// <summary>
    /// Car index used by AddFakeCarToSpawn and written to SpawnPoint.CarID; callers set it before
    /// adding a placeholder car.
    /// </summary>
    public int CarID;

    /// <summary>
    /// Current selection or preview piece; nearly every handler reads it, so handlers that need a
    /// piece expect it to be non-null.
    /// </summary>
    public GameObject SelectedObject;

    /// <summary>
    /// Control point GameObject of the selected road; GetCP refreshes it from SelectedCPInt, and
    /// road drags move and rotate it.
    /// </summary>
    public GameObject SelectedCP;
    /// <summary>
    /// SelectedCPInt indexes the selected road's control points and is wrapped into range by
    /// OnRoadSelectPoint; TotalCP records the count after each add or delete.
    /// </summary>
    public int SelectedCPInt, TotalCP;

    /// <summary>
    /// While Preview is true, Update spins SelectedObject slowly around y so the picked piece can
    /// be inspected.
    /// </summary>
    public bool Preview, HasSpawnPoint;

    /// <summary>
    /// Refresh marks a road change from a drag; Update regenerates the road mesh once the time
    /// since lastRefresh passes 0.1 s and then clears the flag.
    /// </summary>
    public float lastRefresh;
    public bool Refresh;

    /// <summary>
    /// Input field whose text "Rename" serves as the idle placeholder; any other text is taken as a
    /// new map name.
    /// </summary>
    public InputField StaticRename;

    /// <summary>
    /// Start and end screen positions of the current touch, compared to tell a tap from a camera
    /// drag.
    /// </summary>
    public Vector2 BeginTouch;
    public Vector2 EndTouch;

    /// <summary>
    /// Map number returned by the last successful upload; it is placed in the share message text.
    /// </summary>
    public static int mMapID;

    // Camera Controller
    public Vector3 CamRots;
    /// <summary>
    /// Time of the touch's Began phase; a release within 0.5 s of it can count as a tap.
    /// </summary>
    public float touchedTimestamp;

    #endregion

    #region Toolbar methods

    void Start()
	{		
    }

    /// <summary>
    /// Starts the server upload only when there is saved map data to send.
    /// </summary>
    public void OnUploadFinal()
    {
        // MapData is filled by SaveMap, so this stays empty until the map has been saved at least
        // once.
        if(MapEditor.MapData.Equals(string.Empty))
        {
            return;
        }

        StartCoroutine(BeginServerUpload());
    }

    /// <summary>
    /// Copies a new name from the rename field into the label and MapEditor, resets the field to
    /// its placeholder, and persists the name per map slot.
    /// </summary>
    public void OnMapNameChange()
    {
        // If using the 'Rename'
        if (StaticRename.text.Equals("Rename")) return;

        // Get the input text
        MapName.text = MapEditor.MapName =  StaticRename.text;

        // Reset the input message
        StaticRename.text = "Rename";

        // The key is suffixed with MapEditor.TargetMap so each map slot keeps its own name,
        // alongside the "MapData" key that SaveMap writes.
        PlayerPrefs.SetString("MapName" + MapEditor.TargetMap, MapName.text);
    }

    /// <summary>
    /// Hides all three upload panels and returns to the editor panel.
    /// </summary>
    public void OnUploadCancel()
    {
        MapUploaderInterface.gameObject.SetActive(false);
        MapUploadedInterface.gameObject.SetActive(false);
        MapUploadingInterface.gameObject.SetActive(false);

        MapEditorInterface.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sends the map over TCP in fixed order: a 4-byte length and the request type, then reads a
    /// 4-byte length and a '^'-separated reply, then sends a 4-byte length and
    /// "name^player^mapdata", and finally the raw thumbnail bytes. The reply's first field decides
    /// which panel is shown, and on "Success" the second field is taken as the new map number.
    /// </summary>
    public IEnumerator BeginServerUpload()
    {
        MapUploaderInterface.gameObject.SetActive(false);
        MapUploadingInterface.gameObject.SetActive(true);
        FillImage.fillAmount = 0.25f;
        // Yields one frame so the uploading panel and its fill are drawn before the blocking
        // socket calls freeze the frame.
        yield return new WaitForEndOfFrame();

        // Kept for takeScreenshotAndSave, which shares the same image after the upload.
        ShareImage = Thumbnail.sprite.texture;
        byte[] thumbData = Thumbnail.sprite.texture.EncodeToJPG();

        string[] responseData;
        try
        {
            using TcpClient client = new TcpClient(MapEditor.ServerAddress, 8456);
            // All reads and writes below are blocking calls on the main thread inside this
            // coroutine.
            NetworkStream stream = client.GetStream ();

            // Every string goes out as ASCII, so any non-ASCII character in the name or map data
            // becomes a '?' byte.
            string requestType = "Map_Upload";
            Byte[] sendRequestType = Encoding.ASCII.GetBytes(requestType);
            int requestTypeLen = Encoding.ASCII.GetByteCount(requestType);
            // BitConverter uses the machine's byte order, so the 4-byte length prefix is
            // little-endian on little-endian devices.
            Byte[] requestTypeLenBytes = BitConverter.GetBytes(requestTypeLen);

            // Each message is framed as its length first, then its bytes.
            stream.Write(requestTypeLenBytes,0,requestTypeLenBytes.Length);
            stream.Write(sendRequestType,0,sendRequestType.Length);

            // get response
            byte[] responseLenBytes = new byte[4];
            // ReadBytes can return fewer than 4 bytes if the stream ends; CopyTo then leaves the
            // remaining bytes of the array at zero.
            ReadBytes(stream, 4).CopyTo(responseLenBytes, 0);
            int responseLen = BitConverter.ToInt32(responseLenBytes, 0);

            // The reply arrives before the map is sent, so the success check below reflects the
            // server's answer to the request type.
            byte[] responseBytes = ReadBytes(stream, responseLen);

            // The reply is '^'-separated: field 0 is the status, and on success field 1 holds the
            // map number.
            responseData = Encoding.ASCII.GetString (responseBytes).Split('^');

            // send map
            string messageContent = MapEditor.MapName + "^" + Main.PlayerName + "^" + MapEditor.MapData;
            // The map payload joins the map name, player name and map data with '^'.
            Byte[] sendData =  Encoding.ASCII.GetBytes(messageContent);

            // For ASCII the byte count equals the string length, so this matches sendData.Length.
            int totalLen = Encoding.ASCII.GetByteCount(messageContent);

            // send Total length
            Byte[] sendTotalLen = BitConverter.GetBytes(totalLen);

            stream.Write(sendTotalLen,0,sendTotalLen.Length);
            // The thumbnail is written straight after the map with no length prefix of its own;
            // its end is marked only by the stream closing below.
            stream.Write(sendData, 0, sendData.Length);

            // send thumbnail
            stream.Write(thumbData, 0, thumbData.Length);

            stream.Close ();
            client.Close ();
        }
        catch (Exception)
        {
            // Unreachable server, or a failed read or write ('using' has closed the socket): show the failure
            responseData = new string[] { "Failed" };
        }

        // Both the server's reply and the catch block's "Failed" set field 0, so this one check
        // covers network errors too.
        if (responseData[0].Equals("Success"))
        {
            MapUploadingInterface.gameObject.SetActive(false);
            MapUploadedInterface.gameObject.SetActive(true);
            MapID.text = "Map#" + responseData[1];
            // Stored statically so the share text can cite the map number later.
            mMapID =  int.Parse(responseData [1]);
        }
        else
        {
            // Failure shows the error panel; OnUploadFailedBack returns from it to the editor.
            UploadFailed.gameObject.SetActive(true);
            MapUploadingInterface.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads exactly length bytes unless the stream ends first, asking for at most 4096 per Read.
    /// For example, a length of 10000 is read in chunks of 4096, 4096 and 1808. If the connection
    /// closes early, the returned array is shorter than requested.
    /// </summary>
    private static byte[] ReadBytes(NetworkStream inputStream, int length)
    {
        MemoryStream stm = new MemoryStream();
        byte[] buffer = new byte[4096];
        while (stm.Length < length)
        {
            // The Min keeps the last read from overrunning the requested length into the next
            // message.
            int read = inputStream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - stm.Length));
            // A read of zero means the peer closed the stream, so the loop stops instead of
            // spinning.
            if (read <= 0) { break; }
            stm.Write(buffer, 0, read);
        }
        return stm.ToArray();
    }

    /// <summary>
    /// Reads bytes up to a '\n' or the end of the stream and decodes them as UTF-8; the '\n' itself
    /// is dropped.
    /// </summary>
    public static string readLine(NetworkStream inputStream)
    {
        MemoryStream stm = new MemoryStream();
        // assumes only utf-8 encoding, be careful about \r\n ie 0x0D 0x0A
        int next_char;

        while (true)
        {
            next_char = inputStream.ReadByte();
            if (next_char == '\n') { break; }
            if (next_char == -1) { break; }
            stm.WriteByte((byte)next_char);
        }
        // Null is returned only when the stream ended before any byte; an empty line with '\n'
        // still gives "".
        if (next_char == -1 && stm.Length == 0) { return null; }
        return Encoding.UTF8.GetString(stm.ToArray());
    }

    /// <summary>
    /// Last thumbnail texture sent to the server, reused as the image to share.
    /// </summary>
    public Texture2D ShareImage;

    /// <summary>
    /// Captures the rendered screen, shrinks it to a 256x128 thumbnail, and shows it in both
    /// thumbnail images before opening the uploader panel.
    /// </summary>
    public IEnumerator takeScreenShotAndUpload()
    {
        // ReadPixels must run after rendering finishes, hence the wait for the end of the frame.
        yield return new WaitForEndOfFrame();

        // The texture starts at the full screen size so ReadPixels can copy the whole frame from
        // the origin.
        Texture2D screenImage = new Texture2D(Screen.width, Screen.height);
        screenImage.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        // Resized in place, so the sprite rect below must match 256x128 exactly.
        TextureScaler.scale(screenImage, 256, 128,FilterMode.Bilinear);

        // Both thumbnails share one sprite with a centered pivot.
        Thumbnail.sprite = Thumbnail2.sprite = Sprite.Create(screenImage, new Rect(0,0, 256, 128), new Vector2(0.5f, 0.5f));
        MapUploaderInterface.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the editor panel before the screenshot so the captured thumbnail shows the map without
    /// the editor UI.
    /// </summary>
    public void OnUpload()
    {
        MapName.text = "Saved: " + MapEditor.MapName;

        MapEditorInterface.gameObject.SetActive(false);

        StartCoroutine(takeScreenShotAndUpload());
    }

    /// <summary>
    /// Closes the failure panel and returns to the editor.
    /// </summary>
    public void OnUploadFailedBack()
    {
        UploadFailed.gameObject.SetActive(false);
        MapEditorInterface.gameObject.SetActive(true);
    }

    public Vector2 PrevO;

    // Update is called once per frame
    void Update()
    {
        // If the road was refreshed, do not refresh anymore until touch is released again
        if (Refresh)
        {
            // Clears the flag before regenerating, so each drag request produces at most one mesh
            // rebuild once 0.1 s have passed since lastRefresh.
            if (Time.time - lastRefresh > 0.1f)
            {
                Refresh = false;
                RefreshGenerator();
            }
        }
        // If we did not select an object, then update our camera
        if (SelectedObject == null && EditorState == EditorStates.SelectedObject)
        {
            // Only with no selection in the idle state does touch control the camera; otherwise a
            // single touch edits the selection.
            CameraTouchMove();
        }
        // If we selected an object and only have 1 touch, allow us to translate it
        else if(Input.touchCount == 1)
        {
            // The move tool maps drag pixels to world units as a fraction of the screen: twice the
            // fraction, times 100 for road points or 20 for other pieces.
            if (EditorActiveTool == EditorTools.MoveTool)
            {
                // In any of the four road states the drag edits the selected control point, not
                // the whole road.
                if (EditorState == EditorStates.SelectedRoad || EditorState == EditorStates.RoadSelection || EditorState == EditorStates.RoadScaleTool || EditorState == EditorStates.RoadSelectTool)
                {
                    if (ActiveAxis == ToolsAxis.XY)
                    {
                        // The camera's right axis is flattened onto the ground (y zeroed, then
                        // normalized), so sideways drags never change height even when the camera
                        // is tilted.
                        Vector3 forward = transform.right;
                        forward.y = 0;
                        forward.Normalize();
                        // Example for a 1080x1920 screen: a 27-pixel sideways drag moves the point
                        // 27/1080*2*100 = 5 units, and a 96-pixel upward drag raises it
                        // 96/1920*2*100 = 10 units. Refresh then asks Update for a delayed mesh
                        // rebuild.
                        SelectedCP.transform.position += (forward * (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 100) + ((Vector3.up * (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2) * 100);
                        Refresh = true;
                    }
                    else
                    {
                        // In XZ mode a vertical drag pushes along the camera's flattened forward
                        // axis, so the point slides over the ground at constant height.
                        Vector3 up = transform.forward;
                        up.y = 0;
                        up.Normalize();

                        Vector3 cross = transform.right;
                        cross.y = 0;
                        cross.Normalize();

                        SelectedCP.transform.position += (cross * (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 100);
                        SelectedCP.transform.position += (up * (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2 * 100);
                        Refresh = true;
                    }
                }
                else
                {
                    // Same mapping as for road points but with a factor of 20, so a whole object
                    // moves five times less per pixel than a control point.
                    if (ActiveAxis == ToolsAxis.XY)
                    {
                        Vector3 forward = transform.right;
                        forward.y = 0;
                        forward.Normalize();
                        // Example: a 54-pixel drag on a 1080-wide screen moves the object
                        // 54/1080*2*20 = 2 units.
                        SelectedObject.transform.position += (forward * (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 20) + ((Vector3.up * (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2) * 20);
                    }
                    else
                    {
                        Vector3 up = transform.forward;
                        up.y = 0;
                        up.Normalize();

                        Vector3 cross = transform.right;
                        cross.y = 0;
                        cross.Normalize();

                        SelectedObject.transform.position += (cross * (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 20);
                        SelectedObject.transform.position += (up * (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2 * 20);
                    }
                }
            }
            else if (EditorActiveTool == EditorTools.RotateTool)
            {
                // Rotation turns pixels into degrees at twice the screen fraction times 200, so a
                // full-height drag is 400 degrees.
                if (EditorState == EditorStates.SelectedRoad || EditorState == EditorStates.RoadSelection || EditorState == EditorStates.RoadScaleTool || EditorState == EditorStates.RoadSelectTool)
                {
                    Vector3 v = new Vector3();
                    if (ActiveAxis == ToolsAxis.XY)
                    {
                        // Vertical drags always pitch around x; horizontal drags yaw around y in
                        // XY mode and roll around z in XZ mode. Example: 96 pixels up on a
                        // 1920-high screen gives 96/1920*2*200 = 20 degrees.
                        v.x += (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2 * 200;
                        v.y += (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 200;
                    }
                    else
                    {
                        v.x += (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2 * 200;
                        v.z += (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 200;
                    }
                    // Rotate applies the angles in the point's local space by default.
                    SelectedCP.transform.Rotate(v.x, v.y, v.z);
                    Refresh = true;
                }
                else
                {
                    Vector3 v = new Vector3();
                    if (ActiveAxis == ToolsAxis.XY)
                    {
                        v.x += (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2 * 200;
                        v.y += (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 200;
                    }
                    else
                    {
                        v.x += (Input.GetTouch(0).deltaPosition.y / Screen.height) * 2 * 200;
                        v.z += (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2 * 200;
                    }
                    SelectedObject.transform.Rotate(v.x, v.y, v.z);
                    
                }
            }
            else if (EditorActiveTool == EditorTools.ScaleTool)
            {
                // Scaling uses only horizontal movement as a multiplier. Example: a 54-pixel drag
                // right on a 1080-wide screen gives a factor of 1 + 54/1080*2 = 1.1, and a drag
                // left of the same size gives 0.9.
                SelectedObject.transform.localScale = SelectedObject.transform.lossyScale * (1+ (Input.GetTouch(0).deltaPosition.x / Screen.width) * 2);
            }
        }

        // If we have a preview object, rotate it
        if (Preview)
        {
            // Spins the preview 5 degrees per second around y, independent of frame rate.
            Vector3 eulers = SelectedObject.transform.eulerAngles;
            eulers.y += 5 * Time.deltaTime;
            SelectedObject.transform.eulerAngles = eulers;
        }
    }

    // Controls camera movement, no selected object
    public void CameraTouchMove()
    {

        // One finger orbits the camera or taps to select; two fingers dolly the camera along its
        // view direction.
        if(Input.touchCount == 1)
        {
            // Rotate the cameras
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                // Start position and time are kept so that the Ended phase can tell a tap from a
                // drag.
                BeginTouch = Input.GetTouch(0).position;
                touchedTimestamp = Time.time;

            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                EndTouch = Input.GetTouch(0).position;
                // Orbiting starts only after the finger moves more than 5% of the screen height
                // from where it began (54 px on a 1080-high screen), so small jitters during a tap
                // do not turn the camera.
                if (Vector2.Distance(EndTouch, BeginTouch) > (Screen.height * 0.05f))
                {
                    Vector3 eulers = transform.localEulerAngles;
                    // A full-width drag yaws 500 degrees and a full-height drag pitches 300
                    // degrees. Example: 108 px right on a 1080-wide screen gives 108/2160*1000 =
                    // 50 degrees of yaw, and an upward drag lowers the x angle.
                    eulers.y += ((Input.GetTouch(0).deltaPosition.x / (Screen.width * 2)) * 1000);
                    eulers.x -= ((Input.GetTouch(0).deltaPosition.y / (Screen.height * 2)) * 600);
                    transform.localEulerAngles = eulers;
                }

            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                EndTouch = Input.GetTouch(0).position;
                // A tap is a release within 10% of the screen height from the start point and less
                // than 0.5 s after touching down.
                if (Vector2.Distance(EndTouch, BeginTouch) < (Screen.height * 0.1f))
                {
                    if (Time.time - touchedTimestamp < 0.5f)
                    {
                        // Select an object
                        RaycastHit Hit;
                        // The ray is cast from the main camera, which is the camera this component
                        // sits on.
                        Ray TouchRay = Camera.main.ScreenPointToRay(new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0));

                        if (Physics.Raycast(TouchRay, out Hit))
                        {
                            // Each branch climbs from the hit collider to the ancestor that is a
                            // direct child of the named root, since that child carries the
                            // "Kind_Index" name CheckRayHit parses. Under World, hits up to four
                            // levels deep are handled; under the other two roots, up to two
                            // levels.
                            if(Hit.transform.root.name.Equals("World"))
                            {
                                // The hit object itself is a direct child of World.
                                if(Hit.transform.parent.name.Equals("World"))
                                {
                                    CheckRayHit(Hit.collider.gameObject);
                                }
                                else if (Hit.transform.parent.parent.name.Equals("World"))
                                {
                                    // The hit is one level down, so its parent is the placed
                                    // piece.
                                    CheckRayHit(Hit.transform.parent.gameObject);
                                }
                                else if (Hit.transform.parent.parent.parent.name.Equals("World"))
                                {
                                    CheckRayHit(Hit.transform.parent.parent.gameObject);
                                }
                                else if (Hit.transform.parent.parent.parent.parent.name.Equals("World"))
                                {
                                    CheckRayHit(Hit.transform.parent.parent.parent.gameObject);
                                }
                            }
                            else if(Hit.transform.root.name.Equals("CheckPointHolder"))
                            {
                                // Spawn points and checkpoints are matched only one or two levels
                                // below their holder, which covers a checkpoint and its fake car
                                // child.
                                if (Hit.transform.parent.name.Equals("CheckPointHolder"))
                                {
                                    CheckRayHit(Hit.collider.gameObject);
                                }
                                else if (Hit.transform.parent.parent.name.Equals("CheckPointHolder"))
                                {
                                    CheckRayHit(Hit.transform.parent.gameObject);
                                }
                            }
                            else if (Hit.transform.root.name.Equals("SpawnHolder"))
                            {
                                if (Hit.transform.parent.name.Equals("SpawnHolder"))
                                {
                                    CheckRayHit(Hit.collider.gameObject);
                                }
                                else if (Hit.transform.parent.parent.name.Equals("SpawnHolder"))
                                {
                                    CheckRayHit(Hit.transform.parent.gameObject);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if(Input.touchCount == 2)
        {
            // Store both touches.
            Touch touchZero = Input.GetTouch(0);
            // A pinch compares the finger distance in this frame with the distance one frame
            // earlier.
            Touch touchOne = Input.GetTouch(1);

            // Find the position in the previous frame of each touch.
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            // Find the difference in the distances between each frame.
            float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

            // Fingers moving together give a positive difference, which moves the camera backward;
            // spreading them moves it forward. Example: closing by 108 px on a 1080-wide screen
            // moves the camera 108/1080*2*150 = 30 units back.
            transform.position -= transform.forward * (deltaMagnitudeDiff / Screen.width) * 2 * 150;
        }
    }

    /// <summary>
    /// Selects a tapped piece by the prefix of its name and shows the matching tool panel; names
    /// without a known prefix change nothing.
    /// </summary>
    public void CheckRayHit(GameObject GO)
    {
        // Names follow "Kind_Index"; split[1] is an index into Objects or Roads for pieces, and a
        // number for spawns and checkpoints.
        string[] split = GO.name.Split('_');

        // An object
        if(split[0].Equals("Object"))
        {
            SelectedObject = GO;
            // The label shows the prefab's own name, found through the index encoded in the
            // piece's name.
            SelectedText.text = Objects[int.Parse(split[1])].name;

            EditorState = EditorStates.SelectedObject;
            ObjectTools.gameObject.SetActive(true);
            SpawnTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(false);
            EffectTools.gameObject.SetActive(false);
            RoadScaleTools.gameObject.SetActive(false);
            RoadSelectTools.gameObject.SetActive(false);

            Ok.gameObject.SetActive(true);
            Delete.gameObject.SetActive(true);
        }else if(split[0].Equals("Road"))
        {
            SelectedObject = GO;
            // Resets the control point selection on the newly picked road; the value 0 only
            // rewraps the current index into range and refreshes SelectedCP.
            OnRoadSelectPoint(0);
            SelectedText.text = Roads[int.Parse(split[1])].name;

            EditorState = EditorStates.SelectedRoad;
            RoadTools.gameObject.SetActive(true);
            ObjectTools.gameObject.SetActive(false);
            SpawnTools.gameObject.SetActive(false);
            ObjectTools.gameObject.SetActive(false);
            EffectTools.gameObject.SetActive(false);
            RoadScaleTools.gameObject.SetActive(false);
            RoadSelectTools.gameObject.SetActive(false);

            Ok.gameObject.SetActive(true);
            Delete.gameObject.SetActive(true);
        }else if (split[0].Equals("CheckPoint"))
        {
            SelectedObject = GO;
            SelectedText.text = "CheckPoint" + split[1];

            EditorState = EditorStates.SelectedCheckPoint;
            SpawnTools.gameObject.SetActive(true);
            ObjectTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(false);
            EffectTools.gameObject.SetActive(false);
            RoadScaleTools.gameObject.SetActive(false);
            RoadSelectTools.gameObject.SetActive(false);

            Ok.gameObject.SetActive(true);
            Delete.gameObject.SetActive(true);
        }else if (split[0].Equals("Finish"))
        {
            SelectedObject = GO;
            SelectedText.text = "Finish" + split[1];

            // Finish and spawn points share the SelectedCheckPoint state and the SpawnTools panel
            // with ordinary checkpoints.
            EditorState = EditorStates.SelectedCheckPoint;
            SpawnTools.gameObject.SetActive(true);
            ObjectTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(false);
            EffectTools.gameObject.SetActive(false);
            RoadScaleTools.gameObject.SetActive(false);
            RoadSelectTools.gameObject.SetActive(false);

            Ok.gameObject.SetActive(true);
            Delete.gameObject.SetActive(true);
        }else if (split[0].Equals("SpawnPoint"))
        {
            SelectedObject = GO;
            SelectedText.text = "SpawnPoint" + split[1];

            EditorState = EditorStates.SelectedCheckPoint;
            SpawnTools.gameObject.SetActive(true);
            ObjectTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(false);
            EffectTools.gameObject.SetActive(false);
            RoadScaleTools.gameObject.SetActive(false);
            RoadSelectTools.gameObject.SetActive(false);

            Ok.gameObject.SetActive(true);
            Delete.gameObject.SetActive(true);
        }
        else if (split[0].Equals("Force"))
        {
            SelectedObject = GO;
            SelectedText.text = "Force" + split[1];

            // The Force branch only turns SpawnTools on and leaves the other tool panels as they
            // were.
            EditorState = EditorStates.SelectedForce;
            SpawnTools.gameObject.SetActive(true);

            Ok.gameObject.SetActive(true);
            Delete.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Entry point for opening a map: rebuilds the scene from MapEditor.MapData, shows the editor
    /// panel, and places the camera at the "CameraStart" object.
    /// </summary>
    public static void BeginLoadMap()
    {
        // Static methods reach the editor through the main camera, so a MapMaker must be on the
        // camera tagged MainCamera.
        Camera.main.GetComponent<MapMaker>().MapLoad();
        EnableObjectPlacerInterface();
        // Expects the scene to contain an object named "CameraStart".
        GameObject cameraStart = GameObject.Find("CameraStart");
        Camera.main.transform.position = cameraStart.transform.position;
        Camera.main.transform.forward = cameraStart.transform.forward;
    }

	/// <summary>
	/// Shows the editor panel on the camera's MapMaker.
	/// </summary>
	public static void EnableObjectPlacerInterface()
	{
		Camera.main.GetComponent<MapMaker>().MapEditorInterface.gameObject.SetActive(true);
	}

	/// <summary>
	/// Handles the picker's previous/next buttons: value is added to the current index, which wraps
	/// at both ends, and the preview is replaced by the newly picked piece. The branch depends on
	/// EditorState (objects, roads, spawn/checkpoint/finish, or car type).
	/// </summary>
	public void OnObjectSelection(int value)
    {
		if(EditorState == EditorStates.ObjectSelection)
		{
			ObjectID += value;
			// Example with 5 objects: index 4 plus 1 wraps to 0, and index 0 minus 1 wraps to 4.
			if(ObjectID < 0)
			{
				ObjectID = Objects.Length - 1;
			}else if(ObjectID > Objects.Length - 1)
			{
				ObjectID = 0;
			}

			// Drops the previous preview before instantiating the next one, so only one preview
			// piece exists at a time.
			Destroy(SelectedObject);
			SelectedObject = Instantiate(Objects[ObjectID]).gameObject;
			// Each object has its own distance in front of the camera (ZoomOffsets), so larger
			// pieces can start farther away.
			SelectedObject.transform.position = transform.position + transform.forward * ZoomOffsets[ObjectID];
			// Physics is turned off on the preview so it hangs in place instead of falling.
			if(SelectedObject.GetComponent<Rigidbody>())
			{
				SelectedObject.GetComponent<Rigidbody>().isKinematic = true;
			}
			SelectedObject.transform.parent = GameObject.Find("World").transform;
			// The label is taken before the rename, so it shows the prefab clone name rather than
			// "Object_n".
			ObjectSelectionText.text = SelectedObject.name;
			SelectedObject.name = "Object_" + ObjectID;
		}else if(EditorState == EditorStates.RoadSelection)
		{
			ObjectID += value;
			// Only two road types are cycled: index -1 wraps to 1 and 2 wraps to 0.
			if(ObjectID < 0)
			{
				ObjectID = 1;
			}else if(ObjectID > 1)
			{
				ObjectID = 0;
			}

			Destroy(SelectedObject);
			// Roads are placed at the origin; SetCPStraight then lays their first two control
			// points out in front of the camera.
			SelectedObject = Instantiate(Roads[ObjectID]).gameObject;
			SelectedObject.transform.position = Vector3.zero;
			SelectedObject.transform.parent = GameObject.Find("World").transform;
			SelectedText.text = "Selected: "+ SelectedObject.name;

            SetCPStraight();
            SelectedObject.name = "Road_" + ObjectID;
        }else if(EditorState == EditorStates.CheckpointSelection)
		{
			ObjectID += value;
			// Three choices: 0 is a spawn point, 1 a checkpoint, 2 the finish.
			if(ObjectID < 0)
			{
				ObjectID = 2;
			}else if(ObjectID > 2)
			{
				ObjectID = 0;
			}

			Destroy(SelectedObject);

			if(ObjectID == 0)
			{
				SelectedObject = new GameObject();
				// The spawn point gets a number from the holder's current child count, taken
				// before it is parented there.
				SelectedObject.name = "SpawnPoint_" + GameObject.Find("SpawnHolder").transform.childCount;
				SpawnPoint SP = SelectedObject.AddComponent<SpawnPoint>();
				SP.CarID = CarID = 0;
				SelectedObject.transform.position = transform.position + transform.forward * 2.5f;
				SelectedObject.transform.parent = GameObject.Find("SpawnHolder").transform;

                // The placeholder car becomes the spawn's first child, which is why GetChild(0) is
                // read straight afterwards.
                AddFakeCarToSpawn();
                SP.FakeCar = SP.transform.GetChild(0).transform;

				SelectedText.text = "Selected: "+ SelectedObject.transform.name;
				ObjectSelectionText.text = "Car";
				Preview = true;
			}else if(ObjectID == 1)
			{
				SelectedObject = Instantiate(CheckPoint).gameObject;
				// Checkpoints start 7 units in front of the camera and the finish 20 units, while
				// spawns start 2.5 units away.
				SelectedObject.transform.position = transform.position + transform.forward * 7;
				SelectedObject.transform.parent = GameObject.Find("CheckPointHolder").transform;
				SelectedObject.transform.name = "CheckPoint_" + GameObject.Find("CheckPointHolder").transform.childCount;
				ObjectSelectionText.text = SelectedObject.name;

                // Add a fake car for it to spawn to
                AddFakeCarToSpawn();
            }
			else if(ObjectID == 2)
			{
				// A finish is placed as a checkpoint child; UpdateCheckPointOrder later moves it
				// to the end of the checkpoint order.
				SelectedObject = Instantiate(Finish).gameObject;
				SelectedObject.transform.position = transform.position + transform.forward * 20;
				SelectedObject.transform.parent = GameObject.Find("CheckPointHolder").transform;
				SelectedObject.transform.name = "Finish_" + GameObject.Find("CheckPointHolder").transform.childCount;
				ObjectSelectionText.text = SelectedObject.name;
			}
        }else if(EditorState == EditorStates.CarSelection)
        {
            // Car choice wraps across Main.Cars. Example with 4 cars: 3 plus 1 wraps to 0, and 0
            // minus 1 wraps to 3.
            CarID += value;
            if (CarID > Camera.main.GetComponent<Main>().Cars.Length - 1)
            {
                CarID = 0;
            }
            else if (CarID < 0)
            {
                CarID = Camera.main.GetComponent<Main>().Cars.Length - 1;
            }

            // The spawn keeps the chosen car index, which SaveMap writes out and which play mode
            // spawns.
            SpawnPoint SP = SelectedObject.GetComponent<SpawnPoint>();
            SP.CarID = CarID;

            // Re-add th fake car
            DestroyImmediate(SP.FakeCar.gameObject);
            // The old placeholder was removed with DestroyImmediate just above, so the new car is
            // child 0 when it is read next; a deferred Destroy would leave the old car in that
            // slot until the end of the frame.
            AddFakeCarToSpawn();
            SP.FakeCar = SP.transform.GetChild(0).transform;

            // The name's number becomes the car index here, unlike the holder-count number used
            // when the spawn was created.
            SelectedObject.name = "SpawnPoint_" + CarID;

            SelectedText.text = "Selected: Car_" + CarID;
            Preview = true;
        }
    }

    /// <summary>
    /// Moves every child whose name starts with "Finish" to the end of CheckPointHolder, because
    /// the sibling order becomes the checkpoint order in BuildSpawnsAndCheckPoints.
    /// </summary>
    public void UpdateCheckPointOrder()
    {
        GameObject CheckPointHolder = GameObject.Find("CheckPointHolder");
        for (int i = 0; i < CheckPointHolder.transform.childCount; i++)
        {
            string[] split = CheckPointHolder.transform.GetChild(i).name.Split('_');
            // Reordering while indexing: with [Finish_0, CheckPoint_1, CheckPoint_2], i=0 moves
            // the finish to the end giving [CheckPoint_1, CheckPoint_2, Finish_0]; i=1 skips
            // CheckPoint_2; i=2 re-sends the finish to last. The single finish ends up last.
            if (split[0].Equals("Finish"))
                CheckPointHolder.transform.GetChild(i).SetAsLastSibling();
        }
    }

    /// <summary>
    /// Builds a placeholder car for the current CarID and attaches it to SelectedObject, so both
    /// must be set before this is called.
    /// </summary>
    public void AddFakeCarToSpawn()
    {
        // Main.GetCar supplies a car instance for the index, whose transform is then repositioned.
        Transform fakecar = Camera.main.GetComponent<Main>().GetCar(CarID);
        // The "Fake" tag is how DestroyFakeCars finds placeholders before play mode.
        fakecar.gameObject.tag = "Fake";
        fakecar.position = SelectedObject.transform.position;
        fakecar.rotation = SelectedObject.transform.rotation;
        // Kinematic, so the placeholder stays at the spawn instead of dropping under gravity.
        fakecar.GetComponent<Rigidbody>().isKinematic = true;
        // Parenting makes the car follow its spawn or checkpoint when that piece is moved or
        // rotated in the editor.
        fakecar.parent = SelectedObject.transform;
        fakecar.gameObject.name = "FakeCar";
    }

    /// <summary>
    /// Confirms the piece in the picker and moves from a selection state to the matching editing
    /// state. A spawn point takes two confirmations: the first opens car selection, the second
    /// finishes placement.
    /// </summary>
    public void OnObjectPlaced()
    {
        Preview = false;
		if(EditorState == EditorStates.ObjectSelection)
		{
            
			// The placed object stays selected with the move tool active, ready for dragging.
			EditorState = EditorStates.SelectedObject;
			EditorActiveTool = EditorTools.MoveTool;

			MapEditorInterface.gameObject.SetActive(true);
			ObjectPlacerInterface.gameObject.SetActive(false);

            Delete.gameObject.SetActive(true);
            Ok.gameObject.SetActive(true);
        }
		else if(EditorState == EditorStates.RoadSelection)
		{
            // A placed road enters road editing with control point 0 selected and the point labels
            // filled in.
            EditorState = EditorStates.SelectedRoad;
			EditorActiveTool = EditorTools.MoveTool;

			MapEditorInterface.gameObject.SetActive(true);
			ObjectPlacerInterface.gameObject.SetActive(false);

			Delete.gameObject.SetActive (true);
			Ok.gameObject.SetActive (true);

			ObjectTools.gameObject.SetActive (false);
			RoadTools.gameObject.SetActive (true);
			SpawnTools.gameObject.SetActive (false);

            // Value 0 only wraps the current index into range and refreshes SelectedCP.
            OnRoadSelectPoint(0);
            SelectedRoadPoint.text = "Selected Point: " + SelectedCPInt;
            RoadPointCount.text = "Total Points: " + getRoadCPCount();
        }
		else if(EditorState == EditorStates.CheckpointSelection)
		{
            // ObjectID 0 in the checkpoint picker is the spawn point, which still needs a car
            // chosen.
            if (ObjectID == 0)
            {
                EditorState = EditorStates.CarSelection;
                ObjectSelectionText.text = "Select a car";
            }else
            {
                EditorState = EditorStates.SelectedCheckPoint;
                EditorActiveTool = EditorTools.MoveTool;

                MapEditorInterface.gameObject.SetActive(true);
                ObjectPlacerInterface.gameObject.SetActive(false);

                Delete.gameObject.SetActive(true);
                Ok.gameObject.SetActive(true);

                ObjectTools.gameObject.SetActive(false);
                RoadTools.gameObject.SetActive(false);
                SpawnTools.gameObject.SetActive(true);

                UpdateCheckPointOrder();
            }
        }else if (EditorState == EditorStates.CarSelection)
        {
            // Second confirmation for a spawn: the car is chosen, so the spawn is handled like a
            // placed checkpoint.
            EditorState = EditorStates.SelectedCheckPoint;
            EditorActiveTool = EditorTools.MoveTool;

            MapEditorInterface.gameObject.SetActive(true);
            ObjectPlacerInterface.gameObject.SetActive(false);

            Delete.gameObject.SetActive(true);
            Ok.gameObject.SetActive(true);

            ObjectTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(false);
            SpawnTools.gameObject.SetActive(true);
        }
    }

	/// <summary>
	/// Discards the preview and returns to the idle state with no selection.
	/// </summary>
	public void OnCancelObjectSelection()
    {
		Destroy(SelectedObject.gameObject);
        Preview = false;

		SelectedObject = null;
		EditorState = EditorStates.SelectedObject;

		MapEditorInterface.gameObject.SetActive(true);
		ObjectPlacerInterface.gameObject.SetActive(false);

        EditorActiveTool = EditorTools.MoveTool;

        Delete.gameObject.SetActive(false);
        Ok.gameObject.SetActive(false);

        ObjectTools.gameObject.SetActive(true);
        RoadTools.gameObject.SetActive(false);
        SpawnTools.gameObject.SetActive(false);
    }

	/// <summary>
	/// The tool setters only change EditorActiveTool; Update reads it on the next touch.
	/// </summary>
	public void OnMoveTool()
    {
		EditorActiveTool = EditorTools.MoveTool;
	}
	public void OnRotateTool()
    {
		EditorActiveTool = EditorTools.RotateTool;
	}
	public void OnScaleTool()
    {
        EditorActiveTool = EditorTools.ScaleTool;
    }

    /// <summary>
    /// Enters the control point picker, swapping the road panel for the point panel and hiding the
    /// axis toggle; OnObjectReleased or OnBack swaps them back.
    /// </summary>
    public void OnRoadSelectTool()
    {
        EditorState = EditorStates.RoadSelectTool;
        RoadSelectTools.gameObject.SetActive(true);
        RoadTools.gameObject.SetActive(false);
        Axis.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enters road scaling the same way, using the scale panel instead.
    /// </summary>
    public void OnRoadScaleTool()
    {
        EditorState = EditorStates.RoadScaleTool;
        RoadScaleTools.gameObject.SetActive(true);
        RoadTools.gameObject.SetActive(false);
        Axis.gameObject.SetActive(false);
    }

	/// <summary>
	/// Width and height buttons both forward their step to ScaleRoad, which changes the one Scale
	/// value of whichever generator the road has.
	/// </summary>
	public void OnRoadWidthAdd(int value)
	{
        ScaleRoad(value);
    }

    public void OnRoadHeightAdd(int value)
    {
        ScaleRoad(value);
    }

    /// <summary>
    /// Moves the selected control point by value with wraparound, then refreshes SelectedCP.
    /// Example with 3 points: index 2 plus 1 wraps to 0, and 0 minus 1 wraps to 2. Value 0 only
    /// clamps, so after a delete leaves 2 points, index 2 becomes 0.
    /// </summary>
    public void OnRoadSelectPoint(int value)
    {
        SelectedCPInt += value;
        // An empty or generator-less road reports 0 points, which makes this branch set the index
        // to -1.
        if (SelectedCPInt < 0)
        {
            SelectedCPInt = getRoadCPCount() - 1;
        }
        else if (SelectedCPInt > getRoadCPCount() -1)
        {
            SelectedCPInt = 0;
        }

        // GetCP has to follow every index change, or later drags would move the previously
        // selected point.
        GetCP();
        SelectedRoadPoint.text = "Selected Point: " + SelectedCPInt;
    }

    /// <summary>
    /// A positive value appends a control point 10 units beyond the last one along the camera's
    /// view, at the last point's height. A negative value deletes the selected point.
    /// </summary>
    public void OnRoadAddPoint(int value)
    {
        if (value > 0)
        {
            // The new point is placed relative to the current last point, so that point is
            // selected first.
            SelectedCPInt = getRoadCPCount() - 1;
            GetCP();

            // Position of the old last point, captured before AddCP changes the selection.
            Vector3 position = SelectedCP.transform.position;
            AddCP();

            GetCP();

            // Example: a last point at (0, 5, 0) with the camera facing +z gives a new point at
            // (0, 5+dy, 10), and the next line resets its y to 5.
            SelectedCP.transform.position = position + transform.forward * 10;
            // The height is copied back from the old point so that a tilted camera does not make
            // the road climb or dip.
            SelectedCP.transform.position = new Vector3(SelectedCP.transform.position.x, position.y, SelectedCP.transform.position.z);
        }
        else if (value < 0)
        {
            // DeleteCP does nothing while the road has fewer than 3 points, so a road always keeps
            // at least two.
            DeleteCP();
            GetCP();
        }

        // The spline is refreshed before the mesh generator so the mesh is built from updated
        // curve data.
        SelectedCP.transform.parent.gameObject.GetComponent<CurvySpline>().Refresh();
        RefreshGenerator();
        RoadPointCount.text = "Total Points: " + getRoadCPCount();
        SelectedRoadPoint.text = "Selected Point: " + SelectedCPInt;
    }

    /// <summary>
    /// Nudges the elevator offset of the selected piece by one unit: ±1 is x, ±2 is y, ±3 is z. A
    /// Mover is added on first use with the same defaults that MapLoad uses for effect records, and
    /// the label shows the resulting offset.
    /// </summary>
    public void OnMoveAdd(int value)
    {
        // An existing Mover is adjusted in place, so repeated presses add up; for example, three
        // presses of 2 give an offset of (0, 3, 0).
        if(SelectedObject.GetComponent<Mover>())
        {
            Mover m = SelectedObject.GetComponent<Mover>();
            if (value == 1)
                m.Offset.x++;
            if (value == -1)
                m.Offset.x--;
            if (value == 2)
                m.Offset.y++;
            if (value == -2)
                m.Offset.y--;
            if (value == 3)
                m.Offset.z++;
            if (value == -3)
                m.Offset.z--;
        }
        else
        {
            // Stay time of 1 and lerp speed of 0.02 match the values MapLoad gives to loaded
            // effect objects, so a piece behaves the same after a save and reload.
            Mover m = SelectedObject.AddComponent<Mover>();
            m.StayTime = 1f;
            m.LerpSpeed = 0.02f;
            if (value == 1)
                m.Offset.x++;
            if (value == -1)
                m.Offset.x--;
            if (value == 2)
                m.Offset.y++;
            if (value == -2)
                m.Offset.y--;
            if (value == 3)
                m.Offset.z++;
            if (value == -3)
                m.Offset.z--;
        }
        // Values other than ±1, ±2 and ±3 still add and enable the Mover while leaving the offset
        // unchanged.
        Mover mover = SelectedObject.GetComponent<Mover>();
        mover.enabled = true;
        MoveXYZ.text = "Elevator X:" + mover.Offset.x + " Y:" + mover.Offset.y + " Z:" + mover.Offset.z;
    }

    /// <summary>
    /// Same scheme as OnMoveAdd, but for the BetterRotate torque: ±1, ±2 and ±3 step x, y and z by
    /// one.
    /// </summary>
    public void OnRotateAdd(int value)
    {
        if (SelectedObject.GetComponent<BetterRotate>())
        {
            BetterRotate m = SelectedObject.GetComponent<BetterRotate>();
            if (value == 1)
                m.Torque.x++;
            if (value == -1)
                m.Torque.x--;
            if (value == 2)
                m.Torque.y++;
            if (value == -2)
                m.Torque.y--;
            if (value == 3)
                m.Torque.z++;
            if (value == -3)
                m.Torque.z--;
        }
        else
        {
            // No extra defaults are set on a new BetterRotate; only Torque is changed.
            BetterRotate m = SelectedObject.AddComponent<BetterRotate>();
            if (value == 1)
                m.Torque.x++;
            if (value == -1)
                m.Torque.x--;
            if (value == 2)
                m.Torque.y++;
            if (value == -2)
                m.Torque.y--;
            if (value == 3)
                m.Torque.z++;
            if (value == -3)
                m.Torque.z--;
        }
        BetterRotate rotator = SelectedObject.GetComponent<BetterRotate>();
        rotator.enabled = true;
        RotateXYZ.text = "Rotate X:" + rotator.Torque.x + " Y:" + rotator.Torque.y + " Z:" + rotator.Torque.z;
    }

    /// <summary>
    /// Opens the effect panel in place of the object panel; OnObjectReleased or OnBack return from
    /// it.
    /// </summary>
    public void OnEffectsTool()
    {
        Axis.gameObject.SetActive(false);
        EffectTools.gameObject.SetActive(true);
        ObjectTools.gameObject.SetActive(false);
        EditorState = EditorStates.EffectTool;
    }

    /// <summary>
    /// Flips between XY and XZ and updates the toggle's label to match.
    /// </summary>
    public void OnAxis()
    {
        if(ActiveAxis == ToolsAxis.XY)
        {
            ActiveAxis = ToolsAxis.XZ;
            Axis.GetChild(0).GetComponent<Text>().text = "XZ";
        }else
        {
            ActiveAxis = ToolsAxis.XY;
            Axis.GetChild(0).GetComponent<Text>().text = "XY";
        }
    }

	/// <summary>
	/// Steps back one level: from a road sub-tool to the road panel, from the effect panel to the
	/// object panel, and otherwise clears the selection entirely.
	/// </summary>
	public void OnObjectReleased()
	{
        Axis.gameObject.SetActive(true);
        Refresh = false;
        // Each sub-tool returns early, keeping the selected road or object selected.
        if(EditorState == EditorStates.RoadScaleTool)
        {
            RoadScaleTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(true);
            EditorState = EditorStates.SelectedRoad;
            return;
        }
        if (EditorState == EditorStates.RoadSelectTool)
        {
            RoadSelectTools.gameObject.SetActive(false);
            RoadTools.gameObject.SetActive(true);
            EditorState = EditorStates.SelectedRoad;
            return;
        }

        if (EditorState == EditorStates.EffectTool)
        {
            EffectTools.gameObject.SetActive(false);
            ObjectTools.gameObject.SetActive(true);
            EditorState = EditorStates.SelectedObject;
            return;
        }

        // The full release leaves the piece where it is and returns to the idle camera state.
        SelectedText.text = "Selected: None";
		SelectedObject = null;
		EditorState = EditorStates.SelectedObject;

        Ok.gameObject.SetActive(false);
        Delete.gameObject.SetActive(false);
        RoadTools.gameObject.SetActive(false);
        ObjectTools.gameObject.SetActive(true);
        SpawnTools.gameObject.SetActive(false);
    }

	/// <summary>
	/// Destroy is deferred to the end of the frame, so the deleted piece is still a child of its
	/// holder during this call.
	/// </summary>
	public void OnDelete()
	{
		Destroy(SelectedObject);
		SelectedObject = null;
        // Re-sorts the checkpoints so a finish stays last after a checkpoint is removed.
        UpdateCheckPointOrder();
        Ok.gameObject.SetActive(false);
		Delete.gameObject.SetActive(false);
		SelectedText.text = "Selected: None";
        Refresh = false;
        EditorState = EditorStates.SelectedObject;

        Ok.gameObject.SetActive(false);
        Delete.gameObject.SetActive(false);
        RoadTools.gameObject.SetActive(false);
        ObjectTools.gameObject.SetActive(true);
        SpawnTools.gameObject.SetActive(false);
    }

	/// <summary>
	/// Opens the object picker with Objects[0] as a spinning, physics-free preview under World,
	/// named "Object_0" for saving and selection.
	/// </summary>
	public void OnObject()
	{
		EditorState = EditorStates.ObjectSelection;
		ObjectPlacerInterface.gameObject.SetActive(true);
		MapEditorInterface.gameObject.SetActive(false);
		ObjectID = 0;
		SelectedObject = Instantiate(Objects [0]).gameObject;
		// ObjectID was just set to 0, so this uses the first zoom offset.
		SelectedObject.transform.position = transform.position + transform.forward * ZoomOffsets[ObjectID];
        Preview = true;
		if(SelectedObject.GetComponent<Rigidbody>())
		{
			SelectedObject.GetComponent<Rigidbody>().isKinematic = true;
		}
		SelectedObject.transform.parent = GameObject.Find("World").transform;
		SelectedText.text = "Selected: "+ SelectedObject.name;
		SelectedObject.transform.name = "Object_" + ObjectID;
	}

	/// <summary>
	/// Opens the road picker with Roads[0] at the origin, its first two control points laid
	/// straight in front of the camera.
	/// </summary>
	public void OnRoad()
	{
		EditorState = EditorStates.RoadSelection;
		ObjectPlacerInterface.gameObject.SetActive(true);
		MapEditorInterface.gameObject.SetActive(false);
		ObjectID = 0;
		SelectedObject = Instantiate(Roads[0]).gameObject;
		SelectedObject.transform.position = Vector3.zero;
		SelectedObject.transform.parent = GameObject.Find("World").transform;
		SelectedText.text = "Selected: "+ SelectedObject.name;
		
        // Must run while SelectedObject is the new road, because GetCP and RefreshGenerator read
        // SelectedObject.
        SetCPStraight();
        SelectedObject.name = "Road_" + ObjectID;
    }

    /// <summary>
    /// Puts control point 0 at 10 units and point 1 at 20 units in front of the camera, both at
    /// point 0's height, then rebuilds the mesh. This assumes the road has at least two control
    /// points.
    /// </summary>
    public void SetCPStraight()
    {
        SelectedCPInt = 0;
        GetCP();
        SelectedCP.transform.position = transform.position + transform.forward * 10;
        // Point 0's height is kept so that point 1 can be levelled to it, giving a flat first
        // segment even with a tilted camera.
        float height = SelectedCP.transform.position.y;

        SelectedCPInt = 1;
        GetCP();
        SelectedCP.transform.position = transform.position + transform.forward * 20;
        // Example: camera at (0, 10, 0) looking down at 30 degrees along +z puts point 1 at about
        // (0, 0, 17.3); keeping point 0's height of about 5 lifts it to (0, 5, 17.3).
        SelectedCP.transform.position = new Vector3(SelectedCP.transform.position.x, height, SelectedCP.transform.position.z);

        RefreshGenerator();
    }

	/// <summary>
	/// Opens the spawn/checkpoint/finish picker with a new spawn point already in place, carrying
	/// car 0 as its placeholder.
	/// </summary>
	public void OnCheckPoint()
	{
		EditorState = EditorStates.CheckpointSelection;
		ObjectPlacerInterface.gameObject.SetActive(true);
		MapEditorInterface.gameObject.SetActive(false);
		ObjectID = 0;
		// A spawn point is an empty GameObject with a SpawnPoint component, not a prefab.
		SelectedObject = new GameObject();
		SelectedObject.name = "SpawnPoint_" + GameObject.Find("SpawnHolder").transform.childCount;
		SelectedObject.transform.position = transform.position + transform.forward * 2.5f;
		SelectedObject.transform.parent = GameObject.Find("SpawnHolder").transform;
        CarID = 0;
        // CarID is reset before the placeholder is built so that the picker starts at car 0.
        AddFakeCarToSpawn();
        SpawnPoint SP = SelectedObject.AddComponent<SpawnPoint>();
        // The placeholder was added just before and is the spawn's only child at this point.
        SP.FakeCar = SP.transform.GetChild(0);
        SelectedText.text = "Selected: "+ SelectedObject.transform.name;
		ObjectSelectionText.text = "Car";
        Preview = true;
    }

    /// <summary>
    /// Uses the road picker state and Roads[0] but places the whole road 20 units ahead of the
    /// camera, without re-laying its control points.
    /// </summary>
    public void OnForce()
    {
        EditorState = EditorStates.RoadSelection;
        ObjectPlacerInterface.gameObject.SetActive(true);
        MapEditorInterface.gameObject.SetActive(false);
        ObjectID = 0;
        SelectedObject = Instantiate(Roads[0]).gameObject;
        SelectedObject.transform.position = transform.position + transform.forward * 20;
        SelectedObject.transform.parent = GameObject.Find("World").transform;
        SelectedText.text = "Selected: " + SelectedObject.name;
        SelectedObject.name = "Road_" + ObjectID;
    }

    /// <summary>
    /// Inside a sub-tool this only steps back one level; otherwise it leaves the editor and returns
    /// to the main menu.
    /// </summary>
    public void OnBack()
	{
        // These three states are the ones OnObjectReleased steps back from without clearing the
        // selection.
        if(EditorState == EditorStates.EffectTool || EditorState == EditorStates.RoadScaleTool || EditorState == EditorStates.RoadSelectTool)
        {
            OnObjectReleased();
            return;
        }

		InEditor = false;
		// Disabling the component stops Update, so touches no longer edit the map after leaving.
		enabled = false;
		MapEditorInterface.gameObject.SetActive(false);
		ObjectPlacerInterface.gameObject.SetActive(false);
		Camera.main.GetComponent<Main>().BackToMainMenu(true);
	}
    #endregion
    #region Actions
    /// <summary>
    /// Starts test play: saves the camera pose, hides placeholders and editor panels, fills the
    /// spawn and checkpoint arrays, spawns a real car under player control, and disables editing.
    /// </summary>
    public void OnSpawn()
	{
		// The pose is stored before the spawn check, so it is refreshed even when play cannot
		// start.
		cameraRotation = transform.rotation;
		cameraPosition = transform.position;

        // Without a spawn point there is no car to spawn, so the editor stays as it is.
        if(GameObject.Find("SpawnHolder").transform.childCount == 0)
        {
            return;
        }

        // Reset LastCheckpoint
        CheckPointManager.lastCheckPoint = 0;
        // Checkpoint progress is static and is reset so each test run starts from the first
        // checkpoint.
        CheckPointManager.gotCheckPoint = false;

        // Placeholders are only deactivated and listed, so Paused can show them again.
        DestroyFakeCars();


        MapEditorInterface.gameObject.SetActive(false);
        ObjectPlacerInterface.gameObject.SetActive(false);

        // Checkpoints are re-sorted and copied into the managers' arrays in sibling order before
        // the car exists.
        BuildSpawnsAndCheckPoints();

        // This repeats the earlier child-count check.
        if (GameObject.Find("SpawnHolder").transform.childCount > 0)
        {
            EnableAllEffects();
            // Looked up by tag here, while the other lookups find the holder by name.
            SpawnHolder SH = GameObject.FindGameObjectWithTag("SpawnHolder").GetComponent<SpawnHolder>();
			Transform car = SH.Spawn();
            Main.mCar = car.GetComponent<Car>();
            // Add Controller and tags
            car.gameObject.AddComponent<CarController>();
            // The part tagged "Player" differs for bikes and cars.
            if (car.GetComponent<Car>().isBike)
                car.GetComponent<Car>().BikeCollider.tag = "Player";
            else
                car.FindChild("CollisionBox").tag = "Player";

            // The camera switches from editing to following the car.
            Camera.main.GetComponent<Follow>().Retarget(car);
            Camera.main.GetComponent<Follow>().enabled = true;
            Camera.main.GetComponent<Main>().EditorSpawned();
            // Disabled so that Update's touch editing does not run during play.
            enabled = false;
        }
        
    }
    /// <summary>
    /// Returns from play mode to the editor: restores the camera pose saved by OnSpawn, removes the
    /// play car, stops the follow camera, and reactivates the placeholders and every checkpoint. It
    /// relies on OnSpawn having run, since it needs Main.mCar and DisabledList.
    /// </summary>
    public void Paused()
    {
        // Restores the pose saved in OnSpawn.
        transform.position = cameraPosition;
        transform.rotation = cameraRotation;
        enabled = true;
        SelectedObject = null;
        EditorState = EditorStates.SelectedObject;

        // Destroy the car
        Destroy(Main.mCar.gameObject);
        // Cleared after the car is destroyed so that later code does not see a stale car.
        Main.mCar = null;

        Camera.main.GetComponent<Follow>().enabled = false;

        MapEditorInterface.gameObject.SetActive(true);

        // Reactivates the placeholders listed by DestroyFakeCars.
        CreateFakeCars();
        foreach (Transform g in GameObject.Find("CheckPointHolder").transform)
        {
            g.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Static end-of-run hook: resets gravity to 9.8 downward, then goes back to editing through
    /// the camera's MapMaker.
    /// </summary>
    public static void Finished()
    {
        // Gravity is reset here so the editor always resumes with normal downward gravity.
        Physics.gravity = -Vector3.up * 9.8f;
        Camera.main.GetComponent<MapMaker>().Paused();
    }

    /// <summary>
    /// Switches All the effects objects. Used when saving to debug the object positions
    /// or building the event objects
    /// </summary>
    /// <param name="Enable"></param>
    public void SwitchAllEffectsObjects(bool Enable)
    {
        BetterRotate[] rotations = FindObjectsOfType<BetterRotate>();
        foreach (BetterRotate l in rotations)
        {
            l.enabled = Enable;
        }
        Mover[] movers = FindObjectsOfType<Mover>();
        foreach (Mover l in movers)
        {
            l.enabled = Enable;
        }
    }
	#endregion
	#region Map Actions
	/// <summary>
	/// Parses MapEditor.MapData as ';'-separated tokens. A one-letter tag starts each record and
	/// the following fields are read by offset: S spawn (car, position, rotation), O object (index,
	/// position, rotation, scale), E effect object (as O plus mover offset and torque), R road, C
	/// checkpoint, F finish. Each record is instantiated under its holder.
	/// </summary>
	public void MapLoad()
	{
        // Setup itnerface
        SpawnTools.gameObject.SetActive(false);
        ObjectTools.gameObject.SetActive(true);
        RoadTools.gameObject.SetActive(false);
        EffectTools.gameObject.SetActive(false);
        RoadScaleTools.gameObject.SetActive(false);
        RoadSelectTools.gameObject.SetActive(false);
        Ok.gameObject.SetActive(true);
        Delete.gameObject.SetActive(true);

        SelectedObject = null;
        EditorState = EditorStates.SelectedObject;
        // Turn it into interal data
        string[] data = MapEditor.MapData.Split(';');
        

        // We need the parent containers for our objects
        Transform WorldHolder = GameObject.Find("World").transform;
        // The holders are found by name, so the scene must contain objects named World,
        // SpawnHolder and CheckPointHolder.
        Transform SpawnHolder = GameObject.Find("SpawnHolder").transform;
        Transform CheckPointHolder = GameObject.Find("CheckPointHolder").transform;

        // SaveMap starts each record with ';' and ends it with ';', so the split yields empty
        // tokens at the start and between records. These match no case and are skipped, and each
        // case advances i past the fields it read.
        for (int i = 0; i < data.Length; i++)
        {
            // The switch compares whole tokens, so numeric fields never match a tag.
            switch(data[i])
            {
                // Spawn
                case ("S"):
                    // Spawn records are ";S;car;px;py;pz;rx;ry;rz;", which is 7 fields after the
                    // tag.
                    GameObject GO = new GameObject("Spawn");
                    GO.name = "SpawnPoint_" + SpawnHolder.childCount;
                    SpawnPoint SP = GO.AddComponent<SpawnPoint>();
                    // The saved car index is kept on the spawn and also drives the placeholder
                    // built below.
                    SP.CarID = int.Parse(data[i + 1]);
                    
                    Vector3 spawnPosition = new Vector3(float.Parse(data[i + 2]), float.Parse(data[i + 3]), float.Parse(data[i + 4]));
                    Vector3 spawnRotation = new Vector3(float.Parse(data[i + 5]), float.Parse(data[i + 6]), float.Parse(data[i + 7]));

                    GO.transform.position = spawnPosition;
                    GO.transform.eulerAngles = spawnRotation;
                    GO.transform.parent = SpawnHolder;

                    // AddFakeCarToSpawn reads CarID and SelectedObject, so both are set first.
                    CarID = SP.CarID;
                    SelectedObject = GO;
                    AddFakeCarToSpawn();
                    // Skips the 7 data fields; the loop's own i++ then moves past the trailing
                    // empty token.
                    i = i + 7;
                    break;
                // Object
                case ("O"):
                    // Object records have 10 fields after the tag: index, position, rotation and
                    // scale.
                    int objectIndex = int.Parse(data[i + 1]);
                    Transform placedObject = Instantiate(Objects[objectIndex]);
                    placedObject.name = "Object_" + objectIndex;
                    placedObject.transform.parent = WorldHolder;

                    Vector3 objectPosition = new Vector3(float.Parse(data[i + 2]), float.Parse(data[i + 3]), float.Parse(data[i + 4]));
                    Vector3 objectRotation = new Vector3(float.Parse(data[i + 5]), float.Parse(data[i + 6]), float.Parse(data[i + 7]));
                    Vector3 objectScale = new Vector3(float.Parse(data[i + 8]), float.Parse(data[i + 9]), float.Parse(data[i + 10]));

                    // Combined with the i + 7 below this skips all 10 fields.
                    i = i + 3;

                    placedObject.localScale = objectScale;
                    placedObject.position = objectPosition;
                    placedObject.eulerAngles = objectRotation;

                    if(placedObject.GetComponent<Rigidbody>())
                    {
                        placedObject.GetComponent<Rigidbody>().isKinematic = true;
                    }
                    // The second half of the 10-field skip.
                    i = i + 7;
                    break;
                // Effect object
                case ("E"):
                    // Effect records have 16 fields after the tag: index, position, rotation and
                    // scale as in an O record, then the mover offset and the rotation torque.
                    int effectIndex = int.Parse(data[i + 1]);
                    Transform effectObject = Instantiate(Objects[effectIndex]);
                    effectObject.name = "Object_" + effectIndex;
                    effectObject.transform.parent = WorldHolder;

                    Vector3 effectPosition = new Vector3(float.Parse(data[i + 2]), float.Parse(data[i + 3]), float.Parse(data[i + 4]));
                    Vector3 effectRotation = new Vector3(float.Parse(data[i + 5]), float.Parse(data[i + 6]), float.Parse(data[i + 7]));
                    Vector3 effectScale = new Vector3(float.Parse(data[i + 8]), float.Parse(data[i + 9]), float.Parse(data[i + 10]));
                    
                    // After this partial skip, i+8 to i+10 below point at original fields 11 to 13
                    // (the offset) and i+11 to i+13 at fields 14 to 16 (the torque).
                    i = i + 3;

                    // Set default size AND postion
                    effectObject.localScale = effectScale;
                    effectObject.position = effectPosition;
                    effectObject.eulerAngles = effectRotation;

                    if (effectObject.GetComponent<Rigidbody>())
                    {
                        effectObject.GetComponent<Rigidbody>().isKinematic = true;
                    }
                    Mover MS = effectObject.gameObject.AddComponent<Mover>();
                    MS.LerpSpeed = 0.02f;
                    MS.StayTime = 1f;
                    // Same mover defaults as OnMoveAdd, with the saved offset.
                    MS.Offset = new Vector3(float.Parse(data[i + 8]), float.Parse(data[i + 9]), float.Parse(data[i + 10]));

                    BetterRotate BR = effectObject.gameObject.AddComponent<BetterRotate>();
                    // Torque comes from the last three fields of the record.
                    BR.Torque = new Vector3(float.Parse(data[i + 11]), float.Parse(data[i + 12]), float.Parse(data[i + 13]));

                    BR.enabled = MS.enabled = true;

                    // 3 plus 13 makes 16, the full effect record.
                    i = i + 13;
                    break;
                // Road
                case ("R"):
                    // Road records are ";R;index;px;py;pz;scale;/x:y:z:rx:ry:rz/...", and this
                    // record ends without a trailing ';'.
                    SelectedObject = Instantiate(Roads[int.Parse(data[i + 1])]).gameObject;
                    SelectedObject.name = "Road_" + data[i + 1];
                    // The saved road position fields (i+2 to i+4) are not read; the road sits at
                    // the origin and its shape comes from the control points' local positions.
                    SelectedObject.transform.position = Vector3.zero;

                    // ScaleRoad adds its argument to the current Scale of the new instance, so the
                    // saved value minus one is passed; an instance starting at scale 1 then ends
                    // at the saved value.
                    int Scales = int.Parse(data[i + 5]);
                    Scales = Scales - 1;

                    // Load in Scale
                    OnRoadWidthAdd(Scales);

                    // Load in CP
                    string[] CPs = data[i + 6].Split('/');
                    // The control point string starts with '/', so element 0 of the split is empty
                    // and the points begin at 1. Only the first three ':' fields are read; the
                    // saved rotations are ignored.
                    for (int point = 1; point < CPs.Length; point++)
                    {
                        string[] CP = CPs[point].Split(':');

                        // Saved points 1 and 2 overwrite the two points at indexes 0 and 1 of the
                        // new instance.
                        if (point <= 2) // 2 Default
                        {
                            SelectedCPInt = point - 1;
                            GetCP();
                            SelectedCP.transform.localPosition = new Vector3(
                                float.Parse(CP[0]), float.Parse(CP[1]), float.Parse(CP[2]));
						}
						else
						{
                            // Add a CP
                            AddCP();
                            // AddCP already selects the new last point; for the third saved point,
                            // the count becomes 3 and point-1 is index 2, the same point.
                            SelectedCPInt = point - 1;
                            GetCP();
                            SelectedCP.transform.localPosition = new Vector3(
                                float.Parse(CP[0]), float.Parse(CP[1]), float.Parse(CP[2]));
						}
					}

					// One mesh rebuild after all points are placed.
					RefreshGenerator();

					// The road is parented only after its generation, and it must be under World
					// to be saved and tapped again.
					SelectedObject.transform.parent = WorldHolder;
					// Skips the index, three position fields, scale and the control point string.
					i = i + 6;
					break;
				// CheckPoint
				case("C"):
					// Checkpoint records are ";C;px;py;pz;rx;ry;rz;", with 6 fields after the tag.
					Transform checkPoint = Instantiate(CheckPoint);
					checkPoint.name = "CheckPoint_" + CheckPointHolder.childCount;
					checkPoint.transform.parent = CheckPointHolder;

					Vector3 checkPointPosition = new Vector3(float.Parse (data[i + 1]), float.Parse (data[i + 2]), float.Parse (data[i + 3]));
					Vector3 checkPointRotation = new Vector3(float.Parse (data[i + 4]), float.Parse (data[i + 5]), float.Parse (data[i + 6]));

					checkPoint.position = checkPointPosition;
					checkPoint.eulerAngles = checkPointRotation;

                    // Loaded checkpoints carry a car-0 placeholder, as placed ones do through
                    // AddFakeCarToSpawn.
                    CarID = 0;
                    SelectedObject = checkPoint.gameObject;
                    AddFakeCarToSpawn();
                    // Skips the 6 fields.
                    i = i + 6;
					break;
				// Finish
				case("F"):
					// Finish records have the same 6-field layout as checkpoints.
					Transform finish = Instantiate(Finish);
					finish.name = "Finish_" + SpawnHolder.childCount;
					finish.transform.parent = CheckPointHolder;

					Vector3 finishPosition = new Vector3(float.Parse (data[i + 1]), float.Parse (data[i + 2]), float.Parse (data[i + 3]));
					Vector3 finishRotation = new Vector3(float.Parse (data[i + 4]), float.Parse (data[i + 5]), float.Parse (data[i + 6]));

					finish.position = finishPosition;
					finish.eulerAngles = finishRotation;

					i = i + 6;
					break;
            }
        }
        // Clears the selection that the spawn, road and checkpoint cases used while building.
        SelectedObject = null;
        SelectedText.text = "Selected: None";
        EditorState = EditorStates.SelectedObject;
    }

    /// <summary>
    /// Saves the map, enables upload only for a map that has pieces, a spawn, checkpoints and a
    /// finish, and then starts the thumbnail capture.
    /// </summary>
    public void OnSave()
    {
        // Save it normally
        SaveMap();

        // Now display the upload button if we have objects
        Transform WorldHolder = GameObject.Find("World").transform;
        Transform SpawnHolder = GameObject.Find("SpawnHolder").transform;
        Transform CheckPointHolder = GameObject.Find("CheckPointHolder").transform;

        // Any of the three holders being empty is enough to hide the upload button.
        if (WorldHolder.childCount == 0 || SpawnHolder.childCount == 0 || CheckPointHolder.childCount == 0)
        {
            // Turn off
            UploadButton.gameObject.SetActive(false);
        }else
        {
            // Check if we have a Finish on the track
            bool HasFinish = false;
            // Scans every checkpoint child; one Finish anywhere is enough.
            foreach(Transform child in CheckPointHolder)
                HasFinish = child.name.Split('_')[0].Equals("Finish") ? true : HasFinish;

            // Allow upload only with a finish
            UploadButton.gameObject.SetActive(HasFinish);
        }

        // Show the thumbnail
        OnUpload();

        
    }

	/// <summary>
	/// Serializes spawns, then checkpoints, then World pieces into the ';' format that MapLoad
	/// parses, stores it in PlayerPrefs under the map slot and in MapEditor.MapData, and turns
	/// effects off while reading transforms and back on afterwards.
	/// </summary>
	public void SaveMap()
	{
        // Turn off all effect objects
        SwitchAllEffectsObjects(false);

        // Each record is added with string concatenation, building a new string every time.
        string SaveData = string.Empty;

        Transform WorldHolder = GameObject.Find("World").transform;
        Transform SpawnHolder = GameObject.Find("SpawnHolder").transform;
        Transform CheckPointHolder = GameObject.Find("CheckPointHolder").transform;

        Mover MS;
        BetterRotate BR;
        string[] Names;

		// First save all the spawns
		foreach(Transform g in SpawnHolder)
		{
            // Spawn record: tag, car index, position and Euler rotation.
            SaveData = SaveData + ";" + "S" + ";" +
                g.GetComponent<SpawnPoint>().CarID + ";" +
                g.transform.position.x + ";" + g.transform.position.y + ";" + g.transform.position.z + ";" +
                g.transform.eulerAngles.x + ";" + g.transform.eulerAngles.y + ";" + g.transform.eulerAngles.z + ";";
		}

        foreach (Transform g in CheckPointHolder)
        {
            CheckPoint CP = g.gameObject.GetComponent<CheckPoint>();
            // Finish or checkpoint is chosen from the CheckPoint component's isFinish flag, not
            // from the object's name; every checkpoint child must have that component.
            if (!CP.isFinish) 
                SaveData = SaveData + ";" + "C" + ";" +
                g.transform.position.x + ";" + g.transform.position.y + ";" + g.transform.position.z + ";" +
                g.transform.eulerAngles.x + ";" + g.transform.eulerAngles.y + ";" + g.transform.eulerAngles.z + ";";
            else
                SaveData = SaveData + ";" + "F" + ";" +
                g.transform.position.x + ";" + g.transform.position.y + ";" + g.transform.position.z + ";" +
                g.transform.eulerAngles.x + ";" + g.transform.eulerAngles.y + ";" + g.transform.eulerAngles.z + ";";
        }

		foreach(Transform g in WorldHolder)
		{
			// Only children named "Object_n" or "Road_n" are saved; anything else under World is
			// skipped.
			Names = g.name.Split('_');
			if(Names[0].Equals("Object"))
			{
                MS = g.gameObject.GetComponent<Mover>();
                BR = g.gameObject.GetComponent<BetterRotate>();
                // A piece is saved as an effect only if its mover offset or torque is non-zero;
                // otherwise it becomes a plain O record and zero-valued effect components are not
                // kept.
                if ((MS != null && MS.Offset != Vector3.zero) || (BR != null && BR.Torque != Vector3.zero))
                {
                    SaveData = SaveData + ";" + "E" + ";" + Names[1] + ";" +
                    g.position.x + ";" + g.position.y + ";" + g.position.z + ";" +
                    g.transform.eulerAngles.x + ";" + g.transform.eulerAngles.y + ";" + g.transform.eulerAngles.z + ";" +
                    g.transform.localScale.x + ";" + g.transform.localScale.y + ";" + g.transform.localScale.z + ";";

                    // A missing component is written as three zeros so the E record always has 16
                    // fields.
                    if (MS != null)
                        SaveData = SaveData + MS.Offset.x + ";" + MS.Offset.y + ";" + MS.Offset.z + ";";
                    else
                        SaveData = SaveData + "0;0;0;";

                    if (BR != null)
                        SaveData = SaveData + BR.Torque.x + ";" + BR.Torque.y + ";" + BR.Torque.z + ";";
                    else
                        SaveData = SaveData + "0;0;0;";
                }
				else
                {
                    SaveData = SaveData + ";" + "O" + ";" + Names[1] + ";" +
                    g.transform.position.x + ";" + g.transform.position.y + ";" + g.transform.position.z + ";" +
                    g.transform.eulerAngles.x + ";" + g.transform.eulerAngles.y + ";" + g.transform.eulerAngles.z + ";" +
                    g.transform.localScale.x + ";" + g.transform.localScale.y + ";" + g.transform.localScale.z + ";";
                }
			}
			else if(Names[0].Equals("Road"))
			{
				// Road records store the prefab index and world position, followed by scale and
				// control points when a generator is present.
				SaveData = SaveData + ";" + "R" + ";" + Names[1] + ";" + 
					g.transform.position.x + ";" + g.transform.position.y + ";" + g.transform.position.z + ";";

				// road scale
				if (g.gameObject.GetComponent<WakeGeneratorHollow>())
				{
					// The scale is followed directly by the '/'-prefixed control points, with no
					// ';' between them.
					SaveData = SaveData + g.gameObject.GetComponent<WakeGeneratorHollow>().Scale + ";";

					// road cp's
					for (int i = 0; i < g.gameObject.GetComponent<WakeGeneratorHollow>().TrackSpline.ControlPointCount; i++)
					{
						GameObject GO = g.gameObject.GetComponent<WakeGeneratorHollow>().TrackSpline.ControlPoints[i].gameObject;
						// Positions are local to the road so that MapLoad can reapply them with
						// localPosition.
						SaveData = SaveData + "/" + GO.transform.localPosition.x + ":" + GO.transform.localPosition.y + ":" + GO.transform.localPosition.z + ":"
							+GO.transform.eulerAngles.x + ":" + GO.transform.eulerAngles.y + ":" + GO.transform.eulerAngles.z;
					}
				}else if(g.gameObject.GetComponent<WakeGenerator>())
				{

					SaveData = SaveData + g.gameObject.GetComponent<WakeGenerator>().Scale + ";";

					// road cp's
					for (int i = 0; i < g.gameObject.GetComponent<WakeGenerator>().TrackSpline.ControlPointCount; i++)
					{
						GameObject GO = g.gameObject.GetComponent<WakeGenerator>().TrackSpline.ControlPoints[i].gameObject;
						SaveData = SaveData + "/" + GO.transform.localPosition.x + ":" + GO.transform.localPosition.y + ":" + GO.transform.localPosition.z + ":"
							+GO.transform.eulerAngles.x + ":" + GO.transform.eulerAngles.y + ":" + GO.transform.eulerAngles.z;
					}
				}
			}
		}

        // Stored per map slot, next to the "MapName" key written by OnMapNameChange.
        PlayerPrefs.SetString("MapData"+MapEditor.TargetMap, SaveData);
        MapEditor.MapData = SaveData;

        // Effects restart only after every transform has been read.
        SwitchAllEffectsObjects(true);
    }

    /// <summary>
    /// Sets SelectedCP to the control point at SelectedCPInt on whichever generator the selected
    /// road has; with neither, SelectedCP keeps its old value.
    /// </summary>
    public void GetCP()
    {
        if (SelectedObject.GetComponent<WakeGenerator>())
            SelectedCP = SelectedObject.GetComponent<WakeGenerator>().TrackSpline.ControlPoints[SelectedCPInt].gameObject;
        else if (SelectedObject.GetComponent<WakeGeneratorHollow>())
            SelectedCP = SelectedObject.GetComponent<WakeGeneratorHollow>().TrackSpline.ControlPoints[SelectedCPInt].gameObject;
    }

    /// <summary>
    /// Number of control points on the selected road, or 0 if it has neither generator.
    /// </summary>
    public int getRoadCPCount()
    {
        if (SelectedObject.GetComponent<WakeGenerator>())
            return SelectedObject.GetComponent<WakeGenerator>().TrackSpline.ControlPointCount;
        else if (SelectedObject.GetComponent<WakeGeneratorHollow>())
            return SelectedObject.GetComponent<WakeGeneratorHollow>().TrackSpline.ControlPointCount;
        return 0;
    }

    /// <summary>
    /// Adds value to the road generator's Scale and reapplies it, updating the label and rebuilding
    /// the mesh; a WakeGenerator writes its value into both labels as a height.
    /// </summary>
    public void ScaleRoad(int value)
    {
        if (SelectedObject.GetComponent<WakeGenerator>())
        {
            SelectedObject.GetComponent<WakeGenerator>().Scale += value;
            SelectedObject.GetComponent<WakeGenerator>().SetScale();
            // Both labels receive the same "Height" text for this generator.
            RoadWidth.text = RoadHeight.text = "Height: " + SelectedObject.GetComponent<WakeGenerator>().Scale;
        }
        else if (SelectedObject.GetComponent<WakeGeneratorHollow>())
        {
            SelectedObject.GetComponent<WakeGeneratorHollow>().Scale += value;
            SelectedObject.GetComponent<WakeGeneratorHollow>().SetScale();
            RoadWidth.text = "Width: " + SelectedObject.GetComponent<WakeGeneratorHollow>().Scale;
        }

        RefreshGenerator();
    }

    /// <summary>
    /// Appends a control point to the selected road's spline, selects it, and rebuilds the mesh.
    /// </summary>
    public void AddCP()
    {
        if (SelectedObject.GetComponent<WakeGenerator>())
        {
            // The spline's Add appends the new point at the end, after the previous last point.
            SelectedObject.GetComponent<WakeGenerator>().TrackSpline.Add();
            TotalCP = getRoadCPCount();
        }
        else if (SelectedObject.GetComponent<WakeGeneratorHollow>())
        {
            SelectedObject.GetComponent<WakeGeneratorHollow>().TrackSpline.Add();
            TotalCP = getRoadCPCount();
        }
        // The new point is the last one, so the selection moves to it.
        SelectedCPInt = getRoadCPCount() - 1;
        GetCP();
        if(SelectedObject.GetComponent<WakeGenerator>())
        {
            // Only WakeGenerator roads mark new points as orientation anchors.
            SelectedCP.GetComponent<CurvySplineSegment>().OrientationAnchor = true;
        }

        RefreshGenerator();
    }

    /// <summary>
    /// Deletes the selected control point only while the road has 3 or more, so at least 2 remain;
    /// the selection is then rewrapped and the mesh rebuilt.
    /// </summary>
    public void DeleteCP()
    {
        // With 2 points this does nothing, including no rebuild.
        if (getRoadCPCount() >= 3)
        {
            if (SelectedObject.GetComponent<WakeGenerator>())
            {
                SelectedObject.GetComponent<WakeGenerator>().TrackSpline.ControlPoints[SelectedCPInt].Delete();
                TotalCP = getRoadCPCount();
            }
            else if (SelectedObject.GetComponent<WakeGeneratorHollow>())
            {
                SelectedObject.GetComponent<WakeGeneratorHollow>().TrackSpline.ControlPoints[SelectedCPInt].Delete();
                TotalCP = getRoadCPCount();
            }
            // The index may now be past the end; value 0 wraps it back into range.
            OnRoadSelectPoint(0);
            RefreshGenerator();
        }
    }

    /// <summary>
    /// Rebuilds the mesh of the selected road; a road without a generator reference is left as it
    /// is.
    /// </summary>
    public void RefreshGenerator()
    {
        if (SelectedObject.GetComponent<WakeGenerator>())
        {
            if (SelectedObject.GetComponent<WakeGenerator>().Generator != null)
            {
                // The generator is refreshed with the argument false.
                SelectedObject.GetComponent<WakeGenerator>().Generator.Refresh(false);
            }
        }
        else if (SelectedObject.GetComponent<WakeGeneratorHollow>())
        {
            if (SelectedObject.GetComponent<WakeGeneratorHollow>().Generator != null)
            {
                SelectedObject.GetComponent<WakeGeneratorHollow>().Generator.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Disables every Mover and BetterRotate in the scene.
    /// </summary>
    public void DisableAllEffects()
    {
        Mover[] movers = FindObjectsOfType<Mover>();
        foreach (Mover l in movers)
        {
            l.enabled = false;
        }
        BetterRotate[] rotations = FindObjectsOfType<BetterRotate>();
        foreach (BetterRotate l in rotations)
        {
            l.enabled = false;
        }
    }

    /// <summary>
    /// Copies the spawn points and checkpoints, in sibling order, into the holders' arrays read in
    /// play mode; checkpoints are re-sorted first so that a finish comes last.
    /// </summary>
    public void BuildSpawnsAndCheckPoints()
    {
        // Prepare Checkpoints if not done so
        UpdateCheckPointOrder();
        GameObject SpawnHolder = GameObject.Find("SpawnHolder");
        GameObject CheckPointHolder = GameObject.Find("CheckPointHolder");

        // Each spawn child is expected to carry a SpawnPoint component.
        SpawnPoint[] Spawns = new SpawnPoint[SpawnHolder.transform.childCount];
        for (int i = 0; i < SpawnHolder.transform.childCount; i++)
            Spawns[i] = SpawnHolder.transform.GetChild(i).GetComponent<SpawnPoint>();
        SpawnHolder.GetComponent<SpawnHolder>().Spawns = Spawns;

        // The checkpoint array order is the race order, taken from sibling order after
        // UpdateCheckPointOrder.
        Transform[] CheckPoints = new Transform[CheckPointHolder.transform.childCount];
        for (int i = 0; i < CheckPointHolder.transform.childCount; i++)
            CheckPoints[i] = CheckPointHolder.transform.GetChild(i).transform;
        CheckPointHolder.GetComponent<CheckPointManager>().CheckPoints = CheckPoints;
    }

    /// <summary>
    /// Enables every Mover and BetterRotate in the scene so moving pieces run during play.
    /// </summary>
    public void EnableAllEffects()
    {
        Mover[] movers = FindObjectsOfType<Mover>();
        foreach (Mover l in movers)
        {
            l.enabled = true;
        }
        BetterRotate[] rotations = FindObjectsOfType<BetterRotate>();
        foreach (BetterRotate l in rotations)
        {
            l.enabled = true;
        }
    }

    /// <summary>
    /// Placeholders hidden for play mode. FindGameObjectsWithTag returns only active objects, so
    /// once hidden they can only be found again through this list.
    /// </summary>
    private GameObject[] DisabledList;
    /// <summary>
    /// Hides every active object tagged "Fake" and remembers it for CreateFakeCars.
    /// </summary>
    public void DestroyFakeCars()
    {

        GameObject[] carsToDestroy = GameObject.FindGameObjectsWithTag("Fake");
        DisabledList = new GameObject[carsToDestroy.Length];
        int i = 0;
        foreach(GameObject go in carsToDestroy)
        {
            // Deactivated rather than destroyed so they can return when editing resumes.
            go.SetActive(false);
            DisabledList[i] = go;
            i++;
        }
    }

    /// <summary>
    /// Shows again every placeholder hidden by the last DestroyFakeCars; it relies on
    /// DestroyFakeCars having filled DisabledList first.
    /// </summary>
    public void CreateFakeCars()
    {
        foreach(GameObject go in DisabledList)
        {
            go.SetActive(true);
        }
    }
    #endregion

    /// <summary>
    /// Starts the coroutine that saves and shares the last upload thumbnail.
    /// </summary>
    public void takeScreenShotAndShare()
    {
        StartCoroutine(takeScreenshotAndSave());
    }

    /// <summary>
    /// Writes ShareImage as a JPEG under the app's persistent data folder, then, outside the
    /// editor, opens the Android share sheet with the image, a message naming mMapID, and a
    /// subject.
    /// </summary>
    private IEnumerator takeScreenshotAndSave()
    {
        string destination = string.Empty;

        // Waits for the end of the frame before encoding and writing the file.
        yield return new WaitForEndOfFrame();

        // ShareImage is set by BeginServerUpload, so sharing needs an upload attempt first.
        byte[] imageBytes = ShareImage.EncodeToJPG();
        //Write the returned byte array to a file in the project folder
        Directory.CreateDirectory(Application.persistentDataPath + "/ClashMetalShare");
        // The same file name is reused, so each share overwrites the last image.
        destination = Application.persistentDataPath + "/ClashMetalShare/Share.jpg";
        File.WriteAllBytes(destination, imageBytes);

        string ShareSubject = "Stunt Racing";

        string shareLink = "Check out the map I made in #StuntRacing, Map #" + mMapID + "\nhttps://play.google.com/store/apps/details?id=com.example.racingapp";

        // The Android intent calls are skipped when running in the Unity editor.
        if (!Application.isEditor)
        {
            // Start the Android Native share
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            // ACTION_SEND read from the Intent class makes this a share intent.
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareLink);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), ShareSubject);

            // The MIME type tells receiving apps that the stream is a JPEG image.
            intentObject.Call<AndroidJavaObject>("setType", "image/jpeg");

            // The intent is started from Unity's current Android activity.
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("startActivity", intentObject);
        }

        yield return null;
    }
}
