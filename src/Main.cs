/*
 * Runs the game's menus, race flow, touch and tilt steering, saved settings, local Wi-Fi lobby
 * voting, ads and image sharing from one MonoBehaviour. Start loads saved preferences, keeps this
 * object and the KeepOnLoad objects alive across scene loads, and opens the menu scene. Menu
 * button handlers swap panels and set MenuState, which Back() and Update read to decide what
 * happens next. A level load is followed by OnLevelLoaded or OnBeginCountDown, which starts the
 * three-second countdown in Update; from then on Update feeds the static mCar each frame until
 * FinishedRace shows results or hands them to NetworkManager. BackToMainMenu clears the session
 * state, including the public statics that other classes can reach.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class Main : MonoBehaviour
{

    /// <summary>
    /// Replaced in Start by the saved "PlayerName" value; shown on the name labels and finish
    /// lists, and compared with the derpy winner's name.
    /// </summary>
    public static string PlayerName = "Player1";
    /// <summary>
    /// Lets the first non-finish ShowAds call show an ad without waiting out the 60-second gap;
    /// cleared once that ad is shown.
    /// </summary>
    public static bool firstAd = true;
    /// <summary>
    /// Steering sensitivity from the sliders, saved under "Slider". Every use clamps it to 0.1..1,
    /// so slider values outside that range steer no differently.
    /// </summary>
    public static float Sens = 1;


    [SerializeField]
    public GameObject EditorMenu;
    public GameObject CreatorMenu;
    public GameObject PopUpRate;
    public GameObject Resetter;
    public GameObject FinishMenu;
    public GameObject HostNexter;
    public GameObject HostNexter2;
    public GameObject BBack;
    public GameObject TBack;
    public GameObject JBack;
    public GameObject LBack;
    public GameObject HBack;
    public GameObject JoyBack;
    public GameObject PauseMenu;
    public GameObject Restarter;
    public GameObject ButtonBack;
    public GameObject TiltBack;
    public GameObject JoyStickBack;
    public GameObject LowBack;
    public GameObject LowBack2;
    public GameObject HighBack;
    public GameObject HighBack2;
    public GameObject LoadingText;
    public GameObject CarInterface;
    public GameObject CarGas;
    public GameObject CarBrake;
    public GameObject CarLeft;
    public GameObject CarRight;
    public GameObject Background;
    public GameObject PopUp;
    public GameObject PopOk;
    public GameObject PopCancel;
    public GameObject PopKoK;
    public GameObject MultiplayerRoom;
    public GameObject InputMenu;
    public GameObject MainMenu;
    public GameObject SingleWindow;
    public GameObject WifiWindow;
    public GameObject WifiSearch;
    public GameObject WifiReady;
    public GameObject VoteWindow;
    public GameObject SettingsMenu;
    public Text hostIP;
    public Text curIP;
    public Text IPField;
    public Text Connecting;
    public Text VoteAll;
    public Text VoteDerp;
    public Text VoteRace;
    public Text FinishTitle;
    public Text FinishList;
    public Text WifiPList;
    public Text pTitle;
    public Text pOk;
    public Text pCancel;
    public Text PKok;
    public Text inputField;
    public Text pName1;
    public Text pName2;
    /// <summary>
    /// Car prefabs indexed by car ID; GetCar makes a new instance on each call, so the ID must be a
    /// valid index.
    /// </summary>
    public GameObject[] Cars;
    /// <summary>
    /// Marked DontDestroyOnLoad in Start so they survive scene changes together with this object.
    /// </summary>
    public GameObject[] KeepOnLoad;
    public InputField mIp;
    public NetworkManager mNetworkManager;
    /// <summary>
    /// Set by the social sign-in callback in Start.
    /// </summary>
    bool SignedIn;
    /// <summary>
    /// Callbacks run by OnPoK; Start points them at the rate handlers when the rate popup is shown.
    /// </summary>
    PopUpMethod mPopUpOk;
    PopUpMethod mPopUpCancel;
    public AudioSource audioSource;
    public AudioClip Beep;
    public AudioClip Button;
    public AudioClip CarSwitchSound;
    public AudioClip CheckPointSound;
    /// <summary>
    /// The local player's car. Update's countdown branch and the input, respawn and finish methods
    /// dereference it, so it must be set before a countdown starts.
    /// </summary>
    public static Car mCar;

    /// <summary>
    /// Time.time at the end of the countdown; race times are Time.time minus this, truncated to
    /// whole seconds.
    /// </summary>
    public float startTime;
    public int raceTime;
    /// <summary>
    /// 0 selects the left/right buttons, 1 the joystick, any other value tilt steering; saved under
    /// "Control".
    /// </summary>
    public static int ControlType;
    /// <summary>
    /// Whole second of the countdown that last beeped. A beep fires whenever the count differs from
    /// it, and it is not reset between countdowns.
    /// </summary>
    int lastCount = 0;
    SpawnHolder mSpawner;
    /// <summary>
    /// Time.time of the last ad decision; menu ads need more than 60 seconds since this.
    /// </summary>
    public static float lastAds;
    /// <summary>
    /// Flips on each finish-time ad call, so finish ads are shown on every other call.
    /// </summary>
    public static bool lastShown;

    /// <summary>
    /// Time.time the current countdown began; Update compares elapsed time against 3 seconds.
    /// </summary>
    float mCountDowner;
    bool CountingDown;

    private delegate void PopUpMethod();

    /// <summary>
    /// Current screen. Back() picks the panel to return to from it, and Update only steers the car
    /// in InGame and only quits on Escape in MainMenu.
    /// </summary>
    private enum MenuStates
    {
        MapEditor,
        CreatorMode,
        InputMenu,
        MainMenu,
        MultiplayerMenu,
        SinglePlayerMenu,
        WifiSearch,
        WifiMenu,
        InGame,
        MultiplayerRoom,
        WifiHostMenu,
        Settings,

    }

    MenuStates MenuState = MenuStates.MainMenu;
    /// <summary>
    /// Debounce flag for the achievements UI, cleared for 3 seconds after it is opened.
    /// </summary>
    bool CanShowAch = true;

    /// <summary>
    /// Both sliders always show the same Sens value; UpdateSliders keeps them in step.
    /// </summary>
    public Slider Slider1;
    public Slider Slider2;


    /// <summary>
    /// Turns the typed host number into a value 0..255 and hands it to NetworkManager.setCustomIP.
    /// Text that fails to parse gives 0, and out-of-range numbers are clamped, e.g. "300" becomes
    /// 255. The clamped number is written back into the parent InputField so the field shows the
    /// value that was used.
    /// </summary>
    public void OnIpChanged()
    {
        int HostNumber;
        int.TryParse(IPField.text, out HostNumber);

        if (HostNumber > 255)
        {
            HostNumber = 255;
        }
        else if (HostNumber < 0)
        {
            HostNumber = 0;
        }

        IPField.transform.parent.GetComponent<InputField>().text = HostNumber + "";
        NetworkManager.setCustomIP(HostNumber);
    }

    public Transform GetCar(int ID)
    {
        return Instantiate(Cars[ID]).transform;
    }


    public void CarSwitched()
    {
        audioSource.PlayOneShot(CarSwitchSound);
    }

    /// <summary>
    /// In the editor the finish goes to MapMaker. Otherwise the car's input is zeroed and its
    /// Rigidbody made kinematic so it stops in place, and RaceFinished is set. Offline, the time is
    /// compared with the saved best; online, the time is only recorded and NetworkManager builds
    /// the results.
    /// </summary>
    public void FinishedRace()
    {
        if (MapMaker.InEditor)
        {
            CarInterface.SetActive(false);
            MapMaker.Finished();
        }
        else
        {

            mCar.InputAxis.x = 0;
            mCar.InputAxis.y = 0;
            mCar.GetComponent<Rigidbody>().isKinematic = true;
            RaceFinished = true;
            if (!NetworkManager.Networking)
            {

                FinishMenu.SetActive(true);

                // Best times are keyed by the scene's build index as a string; 10000 is the
                // default that means no time has been saved yet.
                int LastTime = PlayerPrefs.GetInt("" + SceneManager.GetActiveScene().buildIndex, 10000);
                int TimeTaken = (int)(Time.time - startTime);

                // Only a strictly slower time keeps the old record, so equal times count as a new
                // best. Example: best 45, time 50 gives the "Race" title; time 40 gives "New
                // Best", lists the old 45 and saves 40.
                if (TimeTaken > LastTime)
                {
                    FinishTitle.text = "Race\n<color=#00ff00ff>" + SceneManager.GetActiveScene().name + "</color>";
                    FinishList.text = "\nTime\n" + PlayerName + ": <color=#00ff00ff>" + TimeTaken + "</color>";
                }
                else
                {
                    FinishTitle.text = "New Best\n<color=#00ff00ff>" + SceneManager.GetActiveScene().name + "</color>";
                    // On a first finish LastTime is still 10000, so no old time is listed.
                    if (LastTime != 10000)
                    {
                        FinishList.text = "\nTime\n" + PlayerName + ": <color=#00ff00ff>" + TimeTaken + "</color>\n\nOld Time\n" + PlayerName + ": " + LastTime;
                    }
                    else
                    {
                        FinishList.text = "\nTime\n" + PlayerName + ": <color=#00ff00ff>" + TimeTaken + "</color>";
                    }
                    PlayerPrefs.SetInt("" + SceneManager.GetActiveScene().buildIndex, TimeTaken);
                }

                HostNexter.SetActive(true);
                CarInterface.SetActive(false);
                PauseMenu.SetActive(false);
                // Counts as a finish-time ad call, so an ad appears on every other finish when one
                // is ready.
                ShowAds(true);
            }
            else
            {
                // Held for the network code; the results screen arrives later through
                // FinishedRace(string).
                raceTime = (int)(Time.time - startTime);
                NetworkManager.OnFinishedRace();
            }
        }
    }

    /// <summary>
    /// Shows results built elsewhere; Data is used as the list text unchanged. Only the Wi-Fi host
    /// gets the next button.
    /// </summary>
    public void FinishedRace(string Data)
    {
        FinishMenu.SetActive(true);
        FinishTitle.text = "Race:\n<color=#00ff00ff>" + SceneManager.GetActiveScene().name + "</color>";
        FinishList.text = Data;
        Background.SetActive(true);
        CarInterface.SetActive(false);
        PauseMenu.SetActive(false);
        if (NetworkManager.isHostingWifi)
        {
            HostNexter.SetActive(true);
        }
        else
        {
            HostNexter.SetActive(false);
        }
    }

    /// <summary>
    /// The host opens the vote window and moves straight to OnHostLoadLevel. Everyone else advances
    /// to the next build index, treating indices above LevelManager.RaceCount as past the last
    /// track and returning to the menu instead.
    /// </summary>
    public void OnHostFinishedNextPressed()
    {
        if (NetworkManager.isHostingWifi)
        {

            VoteWindow.SetActive(true);
            WifiReady.SetActive(false);
            FinishMenu.SetActive(false);
            OnHostLoadLevel();
        }
        else
        {

            int Level = SceneManager.GetActiveScene().buildIndex + 1;

            if (Level > LevelManager.RaceCount)
            {
                BackToMainMenu(true);
            }
            else
            {
                OnLoadLevel(Level);
            }
        }
    }

    /// <summary>
    /// A win by the local player raises the "WinDerp" counter, but only while the new value is
    /// below 5, so it stops at 4. Example: stored 3 becomes 4; stored 4 stays 4.
    /// </summary>
    public void OnDerpyFinished(string Winner)
    {
        if (Winner.Equals(PlayerName))
        {
            int Achieve = PlayerPrefs.GetInt("WinDerp", 0);
            if (Achieve + 1 < 5)
            {
                PlayerPrefs.SetInt("WinDerp", Achieve + 1);
            }

        }

        FinishMenu.SetActive(true);
        FinishTitle.text = "Derpy\n<color=#00ff00ff>Winner</color>";
        FinishList.text = "\n\n" + Winner;
        Background.SetActive(true);
        CarInterface.SetActive(false);
        PauseMenu.SetActive(false);
        if (!NetworkManager.isHostingWifi)
        {
            HostNexter.SetActive(false);
        }
        else
        {
            HostNexter.SetActive(true);
        }
    }

    public void OnFinishBack()
    {

    }

    /// <summary>
    /// Ignores respawn requests for any object other than the local car, and all requests outside
    /// race mode. The checkpoint holder is looked up by tag on every call, so a scene without a
    /// "CheckPointHolder" object cannot respawn.
    /// </summary>
    public void OnRespawn(GameObject Who)
    {
        if (Who != mCar.gameObject || !NetworkManager.isRacing)
            return;

        CheckPointManager mCheckPoints = GameObject.FindGameObjectWithTag("CheckPointHolder").GetComponent<CheckPointManager>();

        mCheckPoints.Respawn(mCar.gameObject);
        mCar.StopMoving();
        GetComponent<Follow>().CenterCamera();
    }


    /// <summary>
    /// Same respawn path without the car and race-mode checks.
    /// </summary>
    public void OnRespawn()
    {

        CheckPointManager mCheckPoints = GameObject.FindGameObjectWithTag("CheckPointHolder").GetComponent<CheckPointManager>();

        mCheckPoints.Respawn(mCar.gameObject);
        mCar.StopMoving();
        GetComponent<Follow>().CenterCamera();
    }

    public void OnResume()
    {
        Background.SetActive(false);
        PauseMenu.SetActive(false);
        CarInterface.SetActive(true);
    }

    /// <summary>
    /// In the editor the pause goes to the MapMaker on the main camera instead of the pause menu.
    /// </summary>
    public void OnPause()
    {
        if (MapMaker.InEditor)
        {
            CarInterface.SetActive(false);
            Camera.main.GetComponent<MapMaker>().Paused();
        }
        else
        {
            Background.SetActive(true);
            PauseMenu.SetActive(true);
            CarInterface.SetActive(false);
        }
    }

    /// <summary>
    /// Reloads the current scene by build index and starts the countdown at once, so the three
    /// seconds are measured from this call rather than from the end of loading. MenuState must be
    /// InGame for Update to run the countdown.
    /// </summary>
    public void OnRestart()
    {
        audioSource.PlayOneShot(Button);
        OnControlChange();
        MenuState = MenuStates.InGame;
        GetComponent<Follow>().enabled = false;
        Connecting.gameObject.SetActive(true);
        LoadingText.transform.parent.gameObject.SetActive(true);
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        CountingDown = true;
        mCountDowner = Time.time;
        audioSource.PlayOneShot(Beep, 0.7f);
        PauseMenu.SetActive(false);
        Background.SetActive(false);
    }

    public void OnQuit()
    {
        BackToMainMenu(true);
    }

    public void OnRateAccept()
    {
        PopUpRate.SetActive(false);
        OnRate();
        MainMenu.SetActive(true);
    }

    public void OnRateDecline()
    {
        PopUpRate.SetActive(false);
        MainMenu.SetActive(true);
    }

    // Use this for initialization
    void Start()
    {
        // Initializes ads before anything can call ShowAds.
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");

        //Is this player's first time using the game?
        if (PlayerPrefs.GetInt("FirstLoad", 0) == 0)
        {
            // First launch: random name Player5 to Player554 (Random.Range excludes its upper
            // bound) and low graphics through OnGraphics(1).
            PlayerPrefs.SetInt("FirstLoad", 1);
            PlayerName = "Player" + UnityEngine.Random.Range(5, 555);
            OnGraphics(1);
            PlayerPrefs.SetString("PlayerName", PlayerName);
        }
        else if (PlayerPrefs.GetInt("RatedBefore", 0) == 0)
        {
            // The rate popup appears once, on the first launch after the very first one, and
            // routes its buttons to the rate handlers.
            PlayerPrefs.SetInt("RatedBefore", 1);
            PopUpRate.SetActive(true);
            MainMenu.SetActive(false);
            mPopUpOk = OnRateAccept;
            mPopUpCancel = OnRateDecline;
        }
        // Flushes the first-launch and rate flags to disk.
        PlayerPrefs.Save();
        Sens = PlayerPrefs.GetFloat("Slider", 1f);
        UpdateSliders();

        // Read back from storage so the random name from a first launch and a name saved earlier
        // are handled the same way.
        PlayerName = PlayerPrefs.GetString("PlayerName");
        UpdateNames();

        LoadControls();

        // This object holds the menu state, so it and the KeepOnLoad objects must survive the
        // scene load that follows.
        DontDestroyOnLoad(gameObject);
        for (int i = 0; i < KeepOnLoad.Length; i++)
        {
            DontDestroyOnLoad(KeepOnLoad[i].gameObject);
        }
        // Sign-in runs asynchronously; SignedIn is only set when the callback fires.
        Social.localUser.Authenticate((bool success) => {
            SignedIn = success;

        });

        SceneManager.LoadScene(LevelManager.MainMenu);

        curIP.text = "Enter Host # to connect faster " + NetworkManager.GetSplitIP();
    }

    /// <summary>
    /// A local PlayerPrefs flag keyed by the achievement id stops repeat reports. The flag is only
    /// set when the report succeeds, so a failed report is tried again on the next call. 100.0
    /// reports full completion.
    /// </summary>
    public void UnlockAchievement(string id)
    {
        //check if achivement was achieved before
        if (PlayerPrefs.GetInt(id, 0) != 0)
            return;

        Social.ReportProgress(id, 100.0, (bool success) =>
        {
            if (success)
            {
                PlayerPrefs.SetInt(id, 1);
            }

        });
    }

    /// <summary>
    /// A second tap within 3 seconds is ignored, though the button sound still plays. The coroutine
    /// is started by name, so it depends on EnableSettings keeping that name.
    /// </summary>
    public void OnShowAcheivements()
    {
        if (CanShowAch)
        {
            Social.ShowAchievementsUI();
            StartCoroutine("EnableSettings");
            CanShowAch = false;
        }
        audioSource.PlayOneShot(Button);
    }

    public IEnumerator EnableSettings()
    {
        yield return new WaitForSeconds(3f);
        CanShowAch = true;
    }

    /// <summary>
    /// Applies the saved control type and quality level and shows which choice is selected. Every
    /// highlight is first made transparent, then the chosen pair is set to alpha 0.5. LowBack2 and
    /// HighBack2 are left to OnGraphics.
    /// </summary>
    public void LoadControls()
    {
        ControlType = PlayerPrefs.GetInt("Control", 0);
        int Graphic = PlayerPrefs.GetInt("mQuality", 0);
        // Shadow distance is forced to 5 after every quality change, overriding the level's own
        // value.
        QualitySettings.SetQualityLevel(Graphic);
        QualitySettings.shadowDistance = 5;

        // All three highlights reuse ButtonBack's colour; only the alpha differs between selected
        // and not selected.
        Color BackColor = ButtonBack.GetComponent<Image>().color;
        BackColor.a = 0;
        ButtonBack.GetComponent<Image>().color = BackColor;
        JoyStickBack.GetComponent<Image>().color = BackColor;
        TiltBack.GetComponent<Image>().color = BackColor;

        BBack.GetComponent<Image>().color = BackColor;
        JBack.GetComponent<Image>().color = BackColor;
        TBack.GetComponent<Image>().color = BackColor;
        BackColor.a = 0.5f;


        if (ControlType == 0)
        {
            ButtonBack.GetComponent<Image>().color = BackColor;
            BBack.GetComponent<Image>().color = BackColor;
        }
        else if (ControlType == 1)
        {
            JoyStickBack.GetComponent<Image>().color = BackColor;
            JBack.GetComponent<Image>().color = BackColor;
        }
        else
        {
            TiltBack.GetComponent<Image>().color = BackColor;
            TBack.GetComponent<Image>().color = BackColor;
        }

        BackColor = HighBack.GetComponent<Image>().color;
        BackColor.a = 0;
        LowBack.GetComponent<Image>().color = BackColor;
        LBack.GetComponent<Image>().color = BackColor;
        HighBack.GetComponent<Image>().color = BackColor;
        HBack.GetComponent<Image>().color = BackColor;
        BackColor.a = 0.5f;
        // Quality 0 lights the High highlight and 1 the Low one; any other saved level leaves both
        // cleared.
        if (Graphic == 0)
        {
            HighBack.GetComponent<Image>().color = BackColor;
            HBack.GetComponent<Image>().color = BackColor;
        }
        else if (Graphic == 1)
        {
            LowBack.GetComponent<Image>().color = BackColor;
            LBack.GetComponent<Image>().color = BackColor;
        }
    }



    /// <summary>
    /// Saves the control type, shows the matching on-screen controls, then calls LoadControls to
    /// redraw the highlights from the saved value. That call also re-applies the saved quality
    /// level.
    /// </summary>
    public void OnControll(int Type)
    {
        audioSource.PlayOneShot(Button);
        ControlType = Type;
        Color BackColor = ButtonBack.GetComponent<Image>().color;
        BackColor.a = 0;
        ButtonBack.GetComponent<Image>().color = BackColor;
        JoyStickBack.GetComponent<Image>().color = BackColor;
        TiltBack.GetComponent<Image>().color = BackColor;
        BackColor.a = 0.5f;
        if (Type == 0)
        {
            ButtonBack.GetComponent<Image>().color = BackColor;
            PlayerPrefs.SetInt("Control", Type);
            CarLeft.SetActive(true);
            CarRight.SetActive(true);
            JoyBack.SetActive(false);
        }
        else if (Type == 1)
        {
            JoyStickBack.GetComponent<Image>().color = BackColor;
            PlayerPrefs.SetInt("Control", Type);
            CarLeft.SetActive(false);
            CarRight.SetActive(false);
            JoyBack.SetActive(true);
        }
        else
        {
            CarLeft.SetActive(false);
            CarRight.SetActive(false);
            JoyBack.SetActive(false);
            TiltBack.GetComponent<Image>().color = BackColor;
            PlayerPrefs.SetInt("Control", Type);
        }
        LoadControls();
    }

    /// <summary>
    /// Type is passed straight to QualitySettings, so index 0 is treated as High and 1 as Low.
    /// Outside the Settings menu the first directional light's shadows are also switched between
    /// soft and none.
    /// </summary>
    public void OnGraphics(int Type)
    {
        QualitySettings.SetQualityLevel(Type);
        QualitySettings.shadowDistance = 5;
        audioSource.PlayOneShot(Button);
        Color BackColor = HighBack.GetComponent<Image>().color;
        BackColor.a = 0;
        LowBack.GetComponent<Image>().color = BackColor;
        HighBack.GetComponent<Image>().color = BackColor;
        LowBack2.GetComponent<Image>().color = BackColor;
        HighBack2.GetComponent<Image>().color = BackColor;
        BackColor.a = 0.5f;
        if (Type == 0)
        {
            HighBack.GetComponent<Image>().color = BackColor;
            HighBack2.GetComponent<Image>().color = BackColor;
            PlayerPrefs.SetInt("mQuality", Type);
            PlayerPrefs.Save();
            if (MenuState != MenuStates.Settings)
            {
                Light Sun = Light.GetLights(LightType.Directional, 0)[0];
                if (Sun)
                {
                    Sun.shadows = LightShadows.Soft;
                }
            }
        }
        else if (Type == 1)
        {
            LowBack.GetComponent<Image>().color = BackColor;
            LowBack2.GetComponent<Image>().color = BackColor;
            if (MenuState != MenuStates.Settings)
            {
                Light Sun = Light.GetLights(LightType.Directional, 0)[0];
                if (Sun)
                {
                    Sun.shadows = LightShadows.None;
                }
            }
            PlayerPrefs.SetInt("mQuality", Type);
            PlayerPrefs.Save();
        }
    }

    public void OnCheckPoint()
    {
        audioSource.PlayOneShot(CheckPointSound, 0.7f);
    }


    // Update is called once per frame
    void Update()
    {
        // While in game, the countdown runs first, then steering from the chosen control type is
        // written to the car each frame.
        if (MenuState == MenuStates.InGame)
        {
            if (CountingDown)
            {

                // Count goes 0, 1, 2 over the three seconds and the label shows 3, 2, 1.
                // reloadAnchor is called every frame during this time.
                if ((Time.time - mCountDowner) < 3)
                {

                    int Count = (int)(Time.time - mCountDowner);
                    if (Count != lastCount)
                    {
                        lastCount = Count;
                        audioSource.PlayOneShot(Beep, 0.7f);
                    }
                    mCar.reloadAnchor();
                    Connecting.text = (3 - Count) + "";
                }
                else
                {
                    // Resets the shared label's text for its next use before hiding it.
                    Connecting.text = "Connecting :O";
                    Connecting.gameObject.SetActive(false);
                    RaceFinished = false;
                    if (NetworkManager.isRacing)
                    {
                        Resetter.SetActive(true);
                    }
                    else
                    {
                        Resetter.SetActive(false);
                    }
                    audioSource.PlayOneShot(CarSwitchSound, 0.7f);
                    startTime = Time.time;
                    CountingDown = false;
                    CarInterface.SetActive(true);
                    // Tags the car's collider "Player" only once the countdown ends, choosing the
                    // bike collider or the CollisionBox child.
                    if (mCar.isBike)
                    {
                        mCar.BikeCollider.tag = "Player";
                    }
                    else
                    {
                        mCar.transform.FindChild("CollisionBox").tag = "Player";
                    }
                    mCar.reloadAnchor();
                }
            }

            if (!mCar)
                return;

            if (ControlType == 2)
            {
                // Tilt: the sideways acceleration is multiplied by 3 and by the clamped Sens, then
                // limited to -1..1. Example: Sens 0.5 with a tilt of 0.4 gives 0.6; Sens 1 with a
                // tilt of 0.5 gives 1.5, clamped to 1. TorqueAxis gets the unclamped values.
                mCar.InputAxis.x = Mathf.Clamp(Input.acceleration.x * 3 * Mathf.Clamp(Sens, 0.1f, 1f), -1, 1);
                mCar.LerpedInputAxis.x = Mathf.Clamp(Input.acceleration.x * 3 * Mathf.Clamp(Sens, 0.1f, 1f), -1, 1);
                mCar.TorqueAxis.x = Input.acceleration.x * 3 * Mathf.Clamp(Sens, 0.1f, 1f);
                mCar.TorqueAxis.y = Input.acceleration.y * 3 * Mathf.Clamp(Sens, 0.1f, 1f);
            }
            else if (ControlType == 1)
            {
                mCar.InputAxis.x = mCar.LerpedInputAxis.x = JoyStick.InputAxis.x * Mathf.Clamp(Sens, 0.1f, 1f);
                mCar.TorqueAxis = JoyStick.InputAxis;
            }
            else
            {
                // Button mode: while neither of the first two WheelStatus flags is set, the
                // joystick replaces the left/right buttons and steering is zeroed. The controls
                // can therefore swap from one frame to the next.
                mCar.TorqueAxis = JoyStick.InputAxis;
                if (!mCar.WheelStatus[0] && !mCar.WheelStatus[1])
                {
                    JoyBack.SetActive(true);
                    CarLeft.SetActive(false);
                    CarRight.SetActive(false);
                    mCar.InputAxis.x = 0;
                    mCar.LerpedInputAxis.x = 0;

                }
                else
                {
                    JoyBack.SetActive(false);
                    CarLeft.SetActive(true);
                    CarRight.SetActive(true);
                }
            }

            // Keyboard axes, when non-zero, override whatever touch or tilt input set earlier in
            // the same frame.
            if (Input.GetAxisRaw("Horizontal") != 0)
            {
                mCar.InputAxis.x = Input.GetAxis("Horizontal");
                mCar.TorqueAxis.x = Input.GetAxis("Horizontal");
            }

            if (Input.GetAxisRaw("Vertical") != 0)
            {
                mCar.InputAxis.y = Input.GetAxis("Vertical");
                mCar.TorqueAxis.y = Input.GetAxis("Vertical");
            }
        }
        else if (VoteWindow.activeSelf)
        {
            // Five-second vote: the label counts 5 down to 1 from mVoteBegin.
            if ((Time.time - mVoteBegin) < 5)
            {
                VoteAll.text = "Vote GameMode: " + (5 - (int)(Time.time - mVoteBegin));
            }
            else
            {
                if (NetworkManager.isHostingWifi)
                {
                    VoteWindow.SetActive(false);
                    NetworkManager.isRacing = false;
                    // Race mode is chosen only when race votes strictly outnumber derpy votes, so
                    // a tie goes to derpy.
                    if (TotalRace > TotalDerpy)
                    {
                        NetworkManager.isRacing = true;
                    }

                    OnHostLoadLevel();
                }
                else
                {
                    VoteAll.text = "Host is choosing Track...";
                }
            }
        }

        else if (MenuState == MenuStates.MainMenu && Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Steering from the on-screen buttons, scaled by the clamped Sens. A value of 0 marks release
    /// and also clears the smoothed axis and recentres the joystick.
    /// </summary>
    public void mInputX(float value)
    {
        mCar.InputAxis.x = value * Mathf.Clamp(Sens, 0.1f, 1f);
        if (value == 0)
        {
            mCar.LerpedInputAxis.x = 0;
            JoyBack.GetComponent<JoyStick>().ResetJoyStick();
        }
    }

    /// <summary>
    /// Gas and brake are passed through unscaled.
    /// </summary>
    public void mInputY(float value)
    {
        mCar.InputAxis.y = value;
    }

    public void DisableAll()
    {
        MainMenu.SetActive(false);
        SettingsMenu.SetActive(false);
        WifiWindow.SetActive(false);
    }

    /// <summary>
    /// IDs 0 and 1 both run the OK callback; any other ID runs the cancel callback.
    /// </summary>
    public void OnPoK(int ID)
    {
        audioSource.PlayOneShot(Button);
        if (ID == 0)
        {
            mPopUpOk();
        }
        else if (ID == 1)
        {
            mPopUpOk();
        }
        else
        {
            mPopUpCancel();
        }
    }

    /// <summary>
    /// Build indices above LevelManager.RaceCount load in non-race mode. A Wi-Fi host in race mode
    /// tells clients the level before loading it locally.
    /// </summary>
    public void OnLoadLevel(int LevelID)
    {
        if (LevelID > LevelManager.RaceCount)
        {
            NetworkManager.isRacing = false;
        }
        else
        {
            NetworkManager.isRacing = true;
        }

        audioSource.PlayOneShot(Button);
        OnControlChange();
        MenuState = MenuStates.InGame;
        VoteWindow.SetActive(false);
        FinishMenu.SetActive(false);
        SingleWindow.SetActive(false);
        WifiWindow.SetActive(false);
        WifiReady.SetActive(false);
        Background.SetActive(false);
        LoadingText.transform.parent.gameObject.SetActive(true);
        if (NetworkManager.isHostingWifi && NetworkManager.isRacing)
        {
            mNetworkManager.SendLoadLevel(LevelID);
        }
        SceneManager.LoadScene(LevelID);
    }

    public void ConnectionFailedBack()
    {
        BackToMainMenu(true);
        Connecting.gameObject.SetActive(false);
    }

    /// <summary>
    /// Loads LevelManager.EmptyLevel for the map editor after closing every menu panel.
    /// </summary>
    public void LoadLevelEmpty()
    {
        audioSource.PlayOneShot(Button);
        OnControlChange();
        MenuState = MenuStates.InGame;
        VoteWindow.SetActive(false);
        FinishMenu.SetActive(false);
        SingleWindow.SetActive(false);
        WifiWindow.SetActive(false);
        WifiReady.SetActive(false);
        Background.SetActive(false);
        EditorMenu.SetActive(false);
        CreatorMenu.SetActive(false);
        LoadingText.transform.parent.gameObject.SetActive(true);
        SceneManager.LoadScene(LevelManager.EmptyLevel);
    }

    /// <summary>
    /// Shows the on-screen controls for ControlType. The button branch leaves JoyBack as it is,
    /// since Update switches it per frame.
    /// </summary>
    public void OnControlChange()
    {
        if (ControlType == 2)
        {
            JoyBack.SetActive(false);
            CarLeft.SetActive(false);
            CarRight.SetActive(false);
        }
        else if (ControlType == 1)
        {
            JoyBack.SetActive(true);
            CarLeft.SetActive(false);
            CarRight.SetActive(false);
        }
        else
        {
            CarLeft.SetActive(true);
            CarRight.SetActive(true);
        }
    }

    /// <summary>
    /// Called once a level has loaded: clears checkpoint progress and starts the countdown. The
    /// reset button shows offline or in race mode.
    /// </summary>
    public void OnLevelLoaded()
    {

        CountingDown = true;
        mCountDowner = Time.time;
        audioSource.PlayOneShot(Beep, 0.7f);
        CheckPointManager.gotCheckPoint = false;
        CheckPointManager.lastCheckPoint = 0;
        Connecting.gameObject.SetActive(true);
        LoadingText.transform.parent.gameObject.SetActive(false);
        if (!NetworkManager.Networking || NetworkManager.isRacing)
        {
            Resetter.SetActive(true);
        }
    }

    public void OnLevelLoadedNoCountDown()
    {
        CheckPointManager.gotCheckPoint = false;
        CheckPointManager.lastCheckPoint = 0;
        Connecting.gameObject.SetActive(false);
        LoadingText.transform.parent.gameObject.SetActive(false);
    }

    public void EditorSpawned()
    {
        MenuState = MenuStates.InGame;
        CarInterface.SetActive(true);
    }

    /// <summary>
    /// Passes the loaded level to NetworkManager; this method starts no countdown, which
    /// OnBeginCountDown does when it is called.
    /// </summary>
    public void OnLevelLoadedMulti()
    {
        mNetworkManager.OnLevelLoaded();
        Connecting.gameObject.SetActive(true);
        LoadingText.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Offline play always uses race mode.
    /// </summary>
    public void OnSinglePlayer()
    {
        StartLevel.Multi = false;
        NetworkManager.Networking = false;
        NetworkManager.isRacing = true;
        audioSource.PlayOneShot(Button);
        Resetter.SetActive(true);
        MainMenu.SetActive(false);
        SingleWindow.SetActive(true);
        MenuState = MenuStates.SinglePlayerMenu;
    }


    /// <summary>
    /// Static entry point that finds this component on the main camera, so Main must sit on the
    /// object tagged MainCamera.
    /// </summary>
    public static void ButtonPressed()
    {
        Camera.main.GetComponent<Main>().pressButton();
    }

    public void pressButton()
    {
        audioSource.PlayOneShot(Button);
    }

    /// <summary>
    /// Does nothing and changes no state while no ad is ready. Finish calls alternate between
    /// showing and skipping, and each one also updates lastAds, so a finish delays menu ads by 60
    /// seconds. Menu calls show an ad the first time, then only after more than 60 seconds since
    /// lastAds.
    /// </summary>
    public void ShowAds(bool Finished)
    {
        if (Advertisement.IsReady())
        {
            if (Finished)
            {
                lastAds = Time.time;
                if (!lastShown)
                {
                    Advertisement.Show();
                    lastShown = true;
                    lastAds = Time.time;
                }
                else
                {
                    lastShown = false;
                }

            }
            else
            {
                if (firstAd || Time.time - lastAds > 60)
                {
                    Advertisement.Show();
                    firstAd = false;
                    lastAds = Time.time;
                }
            }
        }
    }

    public void OnMultiPlayer()
    {
        // Opens a store page through a market URL.
        Application.OpenURL("market://details?id=com.obvotix.freeroamcity");
        audioSource.PlayOneShot(Button);
    }

    public void OnWifiPlayer()
    {
        // Each visit to the Wi-Fi menu starts with an empty connection list.
        NetworkManager.mConnections = new List<NetworkManager.Connection>();
        MainMenu.SetActive(false);
        WifiWindow.SetActive(true);
        MenuState = MenuStates.WifiMenu;
        audioSource.PlayOneShot(Button);
    }

    public void OnRoomJoined()
    {
        WifiSearch.SetActive(false);
        WifiReady.SetActive(true);
        hostIP.gameObject.SetActive(false);
    }

    public void OnBeginCountDown()
    {
        CountingDown = true;
        mCountDowner = Time.time;
        audioSource.PlayOneShot(Beep, 0.7f);
    }

    public void OnHostGame()
    {
        HostNexter2.SetActive(true);
        mNetworkManager.HostGame();
        WifiReady.SetActive(true);
        WifiWindow.SetActive(false);
        MenuState = MenuStates.WifiHostMenu;
        audioSource.PlayOneShot(Button);
        // Shows the fourth dot-separated part of the local IPv4 address, the number joining
        // players type into IPField, where OnIpChanged clamps it to 0..255.
        hostIP.text = "# HOST: " + NetworkManager.LocalIPAddress().Split('.')[3];
        hostIP.gameObject.SetActive(true);
    }

    public void OnJoinGame()
    {
        mNetworkManager.JoinLocalAuto();
        WifiSearch.SetActive(true);
        WifiWindow.SetActive(false);
        MenuState = MenuStates.WifiSearch;
        HostNexter2.SetActive(false);
        audioSource.PlayOneShot(Button);
    }

    public void OnGameJoined()
    {
        MenuState = MenuStates.WifiHostMenu;
        WifiReady.SetActive(true);
        WifiSearch.SetActive(false);
    }

    public void UpdateNames()
    {
        pName1.text = pName2.text = PlayerName;
    }

    /// <summary>
    /// Every Back press closes both editor panels first. CreatorMode then steps back one level to
    /// the map editor, WifiHostMenu to the Wi-Fi menu, InGame leaves through BackToMainMenu, and
    /// the other states return to the main menu.
    /// </summary>
    public void Back()
    {
        audioSource.PlayOneShot(Button);
        EditorMenu.SetActive(false);
        CreatorMenu.SetActive(false);
        switch (MenuState)
        {
            case MenuStates.InputMenu:

                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);
                InputMenu.SetActive(false);

                break;

            case MenuStates.MapEditor:

                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);

                break;
            case MenuStates.CreatorMode:

                MenuState = MenuStates.MapEditor;
                EditorMenu.SetActive(true);

                break;
            case MenuStates.Settings:
                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);
                SettingsMenu.SetActive(false);
                // Leaving Settings, multiplayer or single-player menus asks for a menu ad, subject
                // to the 60-second gap.
                ShowAds(false);
                break;
            case MenuStates.MultiplayerMenu:
                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);
                ShowAds(false);

                break;
            case MenuStates.SinglePlayerMenu:
                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);
                SingleWindow.SetActive(false);
                ShowAds(false);

                break;

            case MenuStates.MultiplayerRoom:
                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);
                MultiplayerRoom.SetActive(false);

                // A connected host leaves its room; a connected client stops instead.
                if (NetworkManager.isConnected)
                {
                    if (NetworkManager.isHostingWifi)
                    {
                        mNetworkManager.LeaveRoom();
                    }
                    else
                    {
                        mNetworkManager.StopClient();
                    }
                }

                break;
            case MenuStates.WifiHostMenu:
                MenuState = MenuStates.WifiMenu;
                WifiWindow.SetActive(true);
                WifiReady.SetActive(false);
                NetworkManager.isHostingWifi = false;
                mNetworkManager.LeaveRoom();


                break;
            case MenuStates.WifiMenu:
                MenuState = MenuStates.MainMenu;
                MainMenu.SetActive(true);
                WifiWindow.SetActive(false);
                WifiReady.SetActive(false);
                NetworkManager.isHostingWifi = false;
                break;

            case MenuStates.WifiSearch:
                MenuState = MenuStates.MainMenu;
                mNetworkManager.CancelSearch();
                MainMenu.SetActive(true);
                WifiSearch.SetActive(false);
                WifiReady.SetActive(false);
                NetworkManager.isHostingWifi = false;
                break;

            case MenuStates.InGame:
                BackToMainMenu(true);
                break;
        }
    }

    /// <summary>
    /// Resets the session: vote tallies, checkpoints, network flags, connection list and every game
    /// panel. SceneManager.LoadScene finishes on a later frame, so the reset below still runs in
    /// the current scene.
    /// </summary>
    public void BackToMainMenu(bool LoadMenuLevel)
    {
        SingleWindow.SetActive(false);

        if (LoadMenuLevel)
        {
            SceneManager.LoadScene(LevelManager.MainMenu);
        }

        TotalDerpy = 0;
        CheckPointManager.gotCheckPoint = false;
        CheckPointManager.lastCheckPoint = 0;
        TotalRace = 0;
        WifiPList.text = "<color=#00ff00ff>Players:</color>\nNone";
        VoteRace.text = "Race: " + TotalRace;
        VoteDerp.text = "Derpy: " + TotalDerpy;
        // Counts as a finish-time ad call for the alternation in ShowAds.
        ShowAds(true);
        MenuState = MenuStates.MainMenu;
        NetworkManager.Networking = false;
        NetworkManager.InGame = false;
        Background.SetActive(false);
        MultiplayerRoom.SetActive(false);
        WifiReady.SetActive(false);
        VoteWindow.SetActive(false);
        FinishMenu.SetActive(false);
        WifiReady.SetActive(false);
        RaceFinished = false;
        CarInterface.SetActive(false);
        PauseMenu.SetActive(false);
        MainMenu.SetActive(true);
        MenuState = MenuStates.MainMenu;
        NetworkManager.isConnected = false;
        if (NetworkManager.mConnections != null)
        {
            NetworkManager.mConnections.Clear();
        }
        NetworkManager.isHostingWifi = false;
        // Each stop call is wrapped separately so a failure in one still lets the other run and
        // the reset complete; exceptions are discarded.
        try
        {
            mNetworkManager.StopHosting();
        }
        catch
        {

        }
        try
        {
            mNetworkManager.StopClient();
        }
        catch
        {

        }
    }

    /// <summary>
    /// Slider 1 is read when SliderNumber is 1, slider 2 for any other number; both are then synced
    /// and the value saved.
    /// </summary>
    public void OnSensitivty(int SliderNumber)
    {
        if (SliderNumber == 1)
        {
            Sens = Slider1.value;
        }
        else
        {
            Sens = Slider2.value;
        }
        UpdateSliders();
        PlayerPrefs.SetFloat("Slider", Sens);
        PlayerPrefs.Save();
    }

    public void UpdateSliders()
    {
        Slider1.value = Sens;
        Slider2.value = Sens;
    }

    public Texture2D ShareImage;

    public void OnShare()
    {
        takeScreenShotAndShare();
    }

    void takeScreenShotAndShare()
    {
        StartCoroutine(takeScreenshotAndSave());
    }

    /// <summary>
    /// Waits for the end of the frame, then encodes the ShareImage texture as PNG; no screen pixels
    /// are read. The texture must be readable for EncodeToPNG. The file is overwritten on every
    /// share, and CreateDirectory does nothing when the folder already exists.
    /// </summary>
    private IEnumerator takeScreenshotAndSave()
    {

        string path = "";
        yield return new WaitForEndOfFrame();

        byte[] imageBytes = ShareImage.EncodeToPNG();

        System.IO.Directory.CreateDirectory(Application.persistentDataPath + "/ClashMetalShare");
        path = Application.persistentDataPath + "/ClashMetalShare/Share.png";
        System.IO.File.WriteAllBytes(path, imageBytes);
        StartCoroutine(shareScreenshot(path));
    }

    /// <summary>
    /// Outside the editor, builds an Android ACTION_SEND intent through JNI with the PNG path as a
    /// file Uri plus text and subject extras, and starts it from the current Unity activity.
    /// </summary>
    IEnumerator shareScreenshot(string destination)
    {
        string ShareSubject = "Stunt Racing";
        string shareLink = "I am playing #StuntRacing by @indig0dev, download from: \nhttps://play.google.com/store/apps/details?id=com.obvotix.clashmetal";
        Debug.Log(destination);
        if (!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);

            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareLink);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), ShareSubject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");

            var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

            currentActivity.Call("startActivity", intentObject);
        }
        yield return null;

    }

    public void OnFollow()
    {
        Application.OpenURL("https://twitter.com/indig0dev");
    }

    /// <summary>
    /// Also switches mIp's character validation to alphanumeric.
    /// </summary>
    public void OnNamePress()
    {
        audioSource.PlayOneShot(Button);
        MenuState = MenuStates.InputMenu;
        MainMenu.SetActive(false);
        SettingsMenu.SetActive(false);
        InputMenu.SetActive(true);
        mIp.characterValidation = InputField.CharacterValidation.Alphanumeric;
    }

    /// <summary>
    /// The placeholder text "Enter Name" is ignored, and the input menu stays open.
    /// </summary>
    public void OnNameChange()
    {
        string mValue = inputField.text;
        if (mValue.Equals("Enter Name"))
            return;

        PlayerName = mValue;
        PlayerPrefs.SetString("PlayerName", PlayerName);
        PlayerPrefs.Save();
        UpdateNames();
        MenuState = MenuStates.MainMenu;
        MainMenu.SetActive(true);
        InputMenu.SetActive(false);
        audioSource.PlayOneShot(Button);
    }

    public void OnRate()
    {
        audioSource.PlayOneShot(Button);
        Application.OpenURL("market://details?id=com.obvotix.clashmetal");
    }

    public void RefreshVote()
    {
        VoteDerp.text = "Derpy: " + TotalDerpy;
        VoteRace.text = "Race: " + TotalRace;
    }

    public void OnMapEditor()
    {
        MainMenu.SetActive(false);
        EditorMenu.SetActive(true);
        MenuState = MenuStates.MapEditor;
        audioSource.PlayOneShot(Button);
    }

    /// <summary>
    /// Turns on the MapEditor component before filling the interface with maps.
    /// </summary>
    public void OnCreatorMode()
    {
        EditorMenu.SetActive(false);
        CreatorMenu.SetActive(true);
        MenuState = MenuStates.CreatorMode;
        GetComponent<MapEditor>().enabled = true;
        GetComponent<MapEditor>().LoadMapsToInterface();
        audioSource.PlayOneShot(Button);
    }

    public void OnHostCustomWifi()
    {

    }

    public void OnCommunityMaps()
    {

    }

    /// <summary>
    /// Mode 1 is a derpy vote and any other value a race vote. The local tally is updated first;
    /// the vote is also sent when networking.
    /// </summary>
    public void SelectMode(int Mode)
    {
        if (Mode == 1)
        {
            TotalDerpy++;
        }
        else
        {
            TotalRace++;
        }
        RefreshVote();

        audioSource.PlayOneShot(Button);
        if (NetworkManager.Networking)
        {
            mNetworkManager.OnVote(Mode);
        }
    }

    public IEnumerator EnableInvite()
    {

        yield return new WaitForSeconds(5);
    }

    public void WifiSearchFailed()
    {
        WifiSearch.SetActive(false);
        WifiWindow.SetActive(false);
        MainMenu.SetActive(true);
    }

    /// <summary>
    /// Opens the five-second vote with zeroed tallies; Update times it from mVoteBegin.
    /// </summary>
    public void onBeginVote()
    {
        MenuState = MenuStates.MultiplayerRoom;
        VoteWindow.SetActive(true);
        TotalRace = TotalDerpy = 0;
        WifiReady.SetActive(false);
        RefreshVote();
        FinishMenu.SetActive(false);
        mVoteBegin = Time.time;
    }

    /// <summary>
    /// Static start time of the current vote, read by Update.
    /// </summary>
    public static float mVoteBegin;

    /// <summary>
    /// A host with clients starts a vote and tells the clients; a host without clients does
    /// nothing. Offline, it advances to the next track like OnHostFinishedNextPressed.
    /// </summary>
    public void OnHostStart()
    {
        audioSource.PlayOneShot(Button);
        if (NetworkManager.isHostingWifi && mNetworkManager.hasClients())
        {
            VoteWindow.SetActive(true);
            WifiReady.SetActive(false);
            mVoteBegin = Time.time;
            mNetworkManager.SendLoadVote();
        }
        else if (!NetworkManager.isHostingWifi)
        {
            int Level = SceneManager.GetActiveScene().buildIndex + 1;

            if (Level > LevelManager.RaceCount)
            {
                BackToMainMenu(true);
            }
            else
            {
                OnLoadLevel(Level);
            }
        }

    }

    /// <summary>
    /// Picks the next host level. In race mode the first pick is random from 1 to 22, and later
    /// picks step forward, wrapping past LevelManager.RaceCount to 1; the host then gets the level
    /// panel without any level being sent. In derpy mode the first pick is 23 or 24, and later
    /// picks alternate between them (24 goes to 25, which wraps to 23) and are sent to clients.
    /// </summary>
    public void OnHostLoadLevel()
    {

        if (NetworkManager.isRacing)
        {
            if (LevelID == 0)
            {
                LevelID = UnityEngine.Random.Range(1, 23);
            }
            else
            {
                LevelID++;
                if (LevelID > LevelManager.RaceCount)
                {
                    LevelID = 1;
                }
            }
            VoteWindow.SetActive(false);
            SingleWindow.SetActive(true);
            MenuState = MenuStates.MultiplayerRoom;
        }
        else
        {
            if (LevelID == 0)
            {
                LevelID = UnityEngine.Random.Range(23, 25);
            }
            else
            {
                LevelID++;
                if (LevelID > 24)
                {
                    LevelID = 23;
                }
            }

            if (NetworkManager.isHostingWifi)
            {
                mNetworkManager.SendLoadLevel(LevelID);
            }
        }
    }

    /// <summary>
    /// Instance field kept between calls, so the rotation continues across rounds; BackToMainMenu
    /// does not reset it.
    /// </summary>
    int LevelID = 0;
    /// <summary>
    /// True from a finish until the next countdown ends or the menu is reached.
    /// </summary>
    public static bool RaceFinished;
    /// <summary>
    /// Vote tallies shown by RefreshVote, zeroed by onBeginVote and BackToMainMenu.
    /// </summary>
    public static int TotalRace = 0;
    public static int TotalDerpy = 0;

    public void OnSettings()
    {
        MenuState = MenuStates.Settings;
        MainMenu.SetActive(false);
        SettingsMenu.SetActive(true);
        audioSource.PlayOneShot(Button);
    }

    public class Player
    {
        string Name;
        int CarID;
        GameObject Car;
        bool Dead;
        Vector3 Position;
        Vector3 Rotation;
        Vector3 Velocity;
        Vector2 Input;
    }
}
