/*
 * Runs a five-reel slot machine in a Unity scene, from building the symbol grid to paying out
 * wins. At start it reads the pay lines and pay table from saved server JSON, and thresholds from
 * saved lobby JSON, then builds a grid of symbol objects per column. A spin press starts a
 * coroutine that sets the columns moving, which Update scrolls every frame. It then loads the
 * server's reel result, charges the bet and stops the columns one by one. When the last column
 * settles, the pay lines are scored and a chain of coroutines shows big wins, level-ups and free
 * spins, then starts the next auto spin. slotstate, spinstate, bAutoSpin and ScatterSpin are
 * shared by all these steps and decide which branch each one takes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using SimpleJSON;
using TMPro;

public class SlotManager : MonoBehaviour
{
    private const string TAG = "SlotManager";

    /// <summary>
    /// Width and height of one grid cell, set in InitPanel from the area size divided by columns
    /// and rows. InitSlot, SetTobeStopPosition and ScrollSymbols all place symbols with them, so
    /// InitPanel must run first.
    /// </summary>
    private float GapX;
    private float GapY;

    public GameObject[] imgSymbols;
    /// <summary>
    /// Indexed [col][row]. Rows below slotRow are the visible grid. The extra rows exist so a
    /// column can scroll without gaps.
    /// </summary>
    private Symbols[][] objSymbols;
    /// <summary>
    /// Per-column speed cap that ScrollSymbols clamps to, so it needs at least slotCol entries.
    /// </summary>
    public float[] max_speed_spin;
    public float ratio_speed_spin;
    /// <summary>
    /// Current per-column scroll speed. It is allocated in InitSlot and reset to zero by
    /// InitSlotSpinSpeed, so every spin accelerates from rest.
    /// </summary>
    private float[] value_speed_spin;

    public float time_delay_reel_spin_start;
    public float time_default_delay_reel_spin_stop;
    /// <summary>
    /// Pause between one column stopping and the next being told to stop. CheckScatter raises it to
    /// 30 times the default once two scatters are showing, and restores the default otherwise.
    /// </summary>
    private float time_delay_reel_spin_stop;
    public float time_stop_animation;
    public float time_delay_slot_stop;


    public RectTransform area_slots;

    private SlotState slotstate;
    private SpinState spinstate;

    public Button bntLobby;
    public Button bntSpin;
    public Button bntBet;

    public UIManager UIManager;
    private bool bAutoSpin = false;
    private bool bLevelUp = false;

    public Sprite[] imgSpinSprite;

    private Image imgSpin;
    private Image imgLobby;
    private Image imgBet;

    /// <summary>
    /// One entry per pay line. Each holds grid positions in the linear order built by GetWinCoin
    /// (row + slotRow * col), and GetWinCoin reads the first five of each.
    /// </summary>
    private int[][] payIndex;

    public Transform objtableinfo;

    public GameObject objSymbolBase;

    public int slotRow = 3;
    public int slotCol = 5;

    /// <summary>
    /// symbolList keeps these ids in the same order as imgSymbols. The line scoring treats SR as a
    /// scatter that never pays on a line, and WD as matching any symbol.
    /// </summary>
    public static readonly string ST = "ST", CD = "CD", MM = "MM", CY = "CY", EG = "EG", BE = "BE", BD = "BD", SL = "SL", SK = "SK", SR = "SR", WD = "WD";
    /// <summary>
    /// Starting layout of each column. The length of each row sets how many symbol objects that
    /// column gets. Ids not found in symbolList are drawn with a random image by GetSymbolID.
    /// </summary>
    private readonly string[][] reelIndex = new string[][]{
        new string[]{string.Empty,string.Empty,string.Empty,ST,CY,MM,EG},
        new string[]{string.Empty,string.Empty,string.Empty,BE,CY,EG,ST},
        new string[]{string.Empty,string.Empty,string.Empty,CY,BD,ST,BE},
        new string[]{string.Empty,string.Empty,string.Empty,BE,BD,SL,MM},
        new string[]{string.Empty,string.Empty,string.Empty,CY,CD,MM,SK},
    };

    /// <summary>
    /// Bet per line. The total bet is this value times betLine, and GetBetCount limits how far into
    /// the list the player may go.
    /// </summary>
    private readonly int[] betList = new int[] { 1, 5, 10, 20, 40, 60, 100, 200, 400, 600, 800, 1000, 1500, 2000, 2500, 5000, 7000, 10000 };
    /// <summary>
    /// Number of bets open to the player before level 5.
    /// </summary>
    private readonly int maxBaseBetCount = 5;
    private int betIndex = 1;
    /// <summary>
    /// Overwritten in InitPayInfo with the number of pay lines read from the server data.
    /// </summary>
    private int betLine = 9;

    private List<string> symbolList = new List<string>();
    /// <summary>
    /// Maps a symbol id to its pays, indexed by match count minus 2.
    /// </summary>
    private Dictionary<string, int[]> payTable = new Dictionary<string, int[]>();
    /// <summary>
    /// Winning lines from the latest GetWinCoin, animated by OnShowWinObject and cleared when that
    /// display ends.
    /// </summary>
    private List<Symbols[]> listMatchLine = new List<Symbols[]>();

    /// <summary>
    /// Set to -1 during normal play. Zero or more means that many free spins remain: spins are not
    /// charged and wins pile up in ScatterTotalWin until the session ends.
    /// </summary>
    private int ScatterSpin = -1;
    /// <summary>
    /// SR symbols seen as columns stop during the current spin. InitPayLine clears it at every spin
    /// start.
    /// </summary>
    private List<Symbols> listScatter = new List<Symbols>();
    private int ScatterMaxSpin;
    private int ScatterTotalWin;

    /// <summary>
    /// One effect per column index. SetScatterShow shows at most one of them.
    /// </summary>
    public GameObject[] particleScatter;

    public Toggle toggle_wontotal;
    public Toggle toggle_levelup;

    /// <summary>
    /// Values from the lobby data's gameinfo block, used as thresholds and multipliers by
    /// OnBigWinShow and OnShowLevelUp.
    /// </summary>
    private Dictionary<string, int> configure = new Dictionary<string, int>();

 
    /// <summary>
    /// Caches the button images so SetSpinButton can tint them without repeated lookups.
    /// </summary>
    private void Awake()
    {
        imgSpin = bntSpin.transform.GetComponent<Image>();
        imgLobby = bntLobby.transform.GetComponent<Image>();
        imgBet = bntBet.transform.GetComponent<Image>();
    }
    private void Start()
    {
        InitMachine();
        SoundManager.Instance.PlaySoundLoop(SoundManager.SoundIndex.sndBackGround);
        GoogleAnalyticsV4.getInstance().LogScreen("game/" + Application.loadedLevelName);
    }

    /// <summary>
    /// With no network, only the disconnect window opens and nothing else is built. The pay info
    /// must load before InitGame, because InitUIInfo uses the betLine value that InitPayInfo sets.
    /// Dictionary.Add throws on a key that already exists, so this must run once.
    /// </summary>
    private void InitMachine()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            CannotConnectNetwork(null);
            return;
        }

        InitPayInfo(SaveData.GetString(SaveData.keyMachinePayTable));

        InitGame();

        JSONNode configJSON = JSON.Parse(SaveData.GetString(SaveData.keyLobbyData));

        configure.Add("levelupbonusmagni", configJSON["gameinfo"]["levelupbonusmagni"].AsInt);
        configure.Add("bigwin", configJSON["gameinfo"]["bigwin"].AsInt);
        configure.Add("extrawin", configJSON["gameinfo"]["extrawin"].AsInt);
        configure.Add("megabigwin", configJSON["gameinfo"]["megabigwin"].AsInt);
        configure.Add("bigwintimemagni", configJSON["gameinfo"]["bigwintimemagni"].AsInt);
    }

    private void CannotConnectNetwork(string value)
    {
        UIManager.WindowOpen(UIManager.window_disconnect, null);
    }
    /// <summary>
    /// The order matters. InitPanel computes the cell size before InitSlot places symbols, InitSlot
    /// allocates value_speed_spin before InitSlotSpinSpeed fills it, and InitPayLine triggers
    /// animators on objects made by InitSlot.
    /// </summary>
    private void InitGame()
    {
        InitPanel();
        InitSlot();
        InitSlotSpinSpeed();
        InitPayLine();
        InitUIInfo();
        InitScatterEffect();
    }
    private void InitPayLine()
    {
        listScatter.Clear();
        SetTriggerAllSymbol("idle");
    }
    /// <summary>
    /// Restores the saved bet index (default 1) and shows the total bet. For example, with a bet of
    /// 5 and 9 lines the total bet is 45.
    /// </summary>
    private void InitUIInfo()
    {
        UIManager.TopUIInfoInit();
        UIManager.SetUIMode(UIManager.UIMode.NORMAL);
        UIManager.SetLines(betLine);
        betIndex = SaveData.GetInt(SaveData.keyBetIndex, 1);
        UIManager.SetBet(betList[betIndex]);
        UIManager.SetTotalBet(betList[betIndex] * betLine);
        UIManager.SetWin(0, 0.5f);
    }

    /// <summary>
    /// Expects "payindex" to be an array of integer arrays, one per pay line, and "paytable" to be
    /// an array of objects with "id" and "pay". A repeated id makes payTable.Add throw.
    /// </summary>
    private void InitPayInfo(string fromServer)
    {
        JSONNode assetsJSON = JSON.Parse(fromServer);
        JSONArray tarray = assetsJSON["payindex"].AsArray;

        payIndex = new int[tarray.Count][];

        for (int i = 0; i < payIndex.Length; i++)
        {
            JSONArray jarray = tarray[i].AsArray;
            payIndex[i] = new int[jarray.Count];
            for (int j = 0; j < jarray.Count; j++)
            {
                payIndex[i][j] = jarray[j].AsInt;
            }
        }

        listMatchLine.Clear();
        // The number of lines bet always equals the number of pay lines in the data.
        betLine = tarray.Count;
        tarray = assetsJSON["paytable"].AsArray;

        for (int t = 0; t < tarray.Count; t++)
        {
            JSONArray jarray = tarray[t]["pay"].AsArray;
            int[] pays = new int[jarray.Count];
            for (int i = 0; i < jarray.Count; i++)
            {
                pays[i] = jarray[i].AsInt;
            }
            payTable.Add(tarray[t]["id"], pays);
        }

        // update PayTable text

        Transform titem;
        TextMeshProUGUI txtPower;
        // For each child of the pay table panel whose name is a pay table id, every child named
        // txtPower gets a label. The child's index i stands for 2 + i matches, with pays[i] as the
        // payout: at index 1 with a pay of 10, the label reads "3x10".
        for (int m = 0; m < objtableinfo.childCount; m++)
        {
            titem = objtableinfo.GetChild(m);

            if (payTable.ContainsKey(titem.name))
            {
                for (int i = 0; i < titem.childCount; i++)
                {
                    if ("txtPower".Equals(titem.GetChild(i).name))
                    {
                        txtPower = titem.GetChild(i).GetComponent<TextMeshProUGUI>();
                        txtPower.text = 2 + i + "x" + payTable[titem.name][i];
                    }
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Only SPINNING and TOBESTOP move symbols. In READY and RESULT the grid stays still.
        switch (slotstate)
        {
            case SlotState.READY:
                break;
            case SlotState.SPINNING:
            case SlotState.TOBESTOP:
                ScrollSymbols();
                break;
        }

        TestKey();
    }

    private void TestKey()
    {
        switch (slotstate)
        {
            case SlotState.READY:
                
                break;
            case SlotState.SPINNING:
               
                break;
        }
    }

    /// <summary>
    /// The order of symbolList must match the order of imgSymbols, because GetSymbolID returns a
    /// list position that is used as the prefab index.
    /// </summary>
    private void InitSlot()
    {
        symbolList.Clear();
        symbolList.Add(ST);
        symbolList.Add(CD);
        symbolList.Add(MM);
        symbolList.Add(CY);
        symbolList.Add(EG);
        symbolList.Add(BE);
        symbolList.Add(BD);
        symbolList.Add(SL);
        symbolList.Add(SK);
        symbolList.Add(SR);
        symbolList.Add(WD);

        objSymbols = new Symbols[slotCol][];
        Transform transArea = area_slots.transform.FindChild("area");
        GameObject obj = null;
        for (int col = 0; col < slotCol; col++)
        {
            objSymbols[col] = new Symbols[reelIndex[col].Length];
            for (int row = 0; row < objSymbols[col].Length; row++)
            {
                obj = Instantiate(objSymbolBase);
                obj.transform.SetParent(transArea);
                obj.transform.localScale = Vector3.one;
                // Centers each object in its cell. With a width of 500 and 5 columns, GapX is 100,
                // so column 0 sits at 50 - 250 = -200. Rows at or above slotRow fall outside the
                // area and start inactive.
                obj.transform.localPosition = new Vector3(GapX / 2 + GapX * col - area_slots.rect.width / 2, GapY / 2 + GapY * row - area_slots.rect.height / 2, 0);

                objSymbols[col][row] = new Symbols();
                objSymbols[col][row].id = reelIndex[col][row];
                objSymbols[col][row].child = ChangeSymbol(obj, GetSymbolID(reelIndex[col][row]));
                obj.GetComponent<RectTransform>().sizeDelta = new Vector2(GapX, GapY);
                objSymbols[col][row].obj = obj;
                objSymbols[col][row].recttrans = obj.transform.GetComponent<RectTransform>();
                objSymbols[col][row].state = Symbols.SymbolState.STOP;
                objSymbols[col][row].particle = obj.transform.FindChild("Box_particle").gameObject;

                SetTriggerSymbol(objSymbols[col][row], "idle");
                SetTriggerSymbolChild(objSymbols[col][row], "idle");
                obj.SetActive(row < slotRow);
            }
        }
        value_speed_spin = new float[slotCol];
        slotstate = SlotState.READY;
        SetSpinButton(SpinState.SPIN_ENABLE);
    }


    /// <summary>
    /// Swaps the symbol image by destroying the current child named "obj" and placing a fresh
    /// prefab instance named "obj" at the parent's center. Returns the new instance, so the caller
    /// can store it as Symbols.child.
    /// </summary>
    private GameObject ChangeSymbol(GameObject parentObject, int id)
    {
        Transform transDest = parentObject.transform.FindChild("obj");
        if (transDest)
        {
            Destroy(transDest.gameObject);
        }

        GameObject obj = Instantiate(imgSymbols[id]);
        obj.name = "obj";
        obj.transform.SetParent(parentObject.transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;



        return obj;
    }


    /// <summary>
    /// Runs at every spin start, so reels always speed up from zero and the stop pause goes back to
    /// the default after any stretch from the last spin's scatters.
    /// </summary>
    private void InitSlotSpinSpeed()
    {
        for (int i = 0; i < slotCol; i++)
            value_speed_spin[i] = 0;

        time_delay_reel_spin_stop = time_default_delay_reel_spin_stop;

    }

    /// <summary>
    /// Returns the position of the id in symbolList. An unknown id gets a random valid position, so
    /// it still shows an image, while the stored id keeps the unknown string.
    /// </summary>
    private int GetSymbolID(string strSymbol)
    {
        if (strSymbol == null)
            return -1;

        for (int i = 0, size = symbolList.Count; i < size; i++)
        {
            if (strSymbol.Equals(symbolList[i]))
                return i;
        }
        return Random.Range(0, symbolList.Count);
    }

    private void InitPanel()
    {
        GapX = (area_slots.rect.width / slotCol);
        GapY = (area_slots.rect.height / slotRow);
        RiverLogger.Log(TAG + "startGapX = " + GapX);
        RiverLogger.Log(TAG + "startGapY = " + GapY);
    }

    /// <summary>
    /// Shared with CheckAutoPressSpin, which polls it to find out whether the button is still held.
    /// </summary>
    bool isPressed = false;
    /// <summary>
    /// A press outside AUTO starts the hold timer. A press in AUTO clears bAutoSpin before
    /// disabling the button, because SetSpinButton ignores calls while bAutoSpin is set. The
    /// current spin then finishes and OnStartAutoSpin returns to READY. A release while the button
    /// is disabled or in AUTO is ignored, so lifting the finger after a hold that entered auto does
    /// nothing. Otherwise the release starts a spin from READY or stops one that is SPINNING.
    /// </summary>
    public void PressSpin(bool bDown)
    {
        isPressed = bDown;
        RiverLogger.Log(TAG + "PressSpin");
        if (bDown == true)
        {
            if (spinstate != SpinState.AUTO)
            {
                StartCoroutine(CheckAutoPressSpin(Time.realtimeSinceStartup));
            }
            else // is AUTO
            {
                bAutoSpin = false;
                SetSpinButton(SpinState.SPIN_DISABLE);
            }
        }
        else
        {
            if (spinstate == SpinState.SPIN_DISABLE
                || spinstate == SpinState.STOP_DISABLE
                || spinstate == SpinState.AUTO)
                return;

            bAutoSpin = false;
            SetSpinButton(SpinState.SPIN_DISABLE);
            if (slotstate == SlotState.READY)
            {
                StartSpin();
            }
            else if (slotstate == SlotState.SPINNING)
            {
                StopSpin();
            }
        }
    }

    /// <summary>
    /// Checks every frame while the button is held. After more than one real second, it switches to
    /// auto spin, keeps the screen awake and starts a spin. Releasing earlier ends the loop with no
    /// effect.
    /// </summary>
    private IEnumerator CheckAutoPressSpin(float time)
    {
        while (isPressed)
        {
            if (Time.realtimeSinceStartup - time > 1f)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                SetSpinButton(SpinState.AUTO);
                SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndBonus);
                StartSpin();
                isPressed = false;
                yield break;
            }
            yield return null;
        }
    }
   
    /// <summary>
    /// Does nothing while bAutoSpin is true, so callers that need to leave auto mode clear that
    /// flag first. The AUTO case sets bAutoSpin itself, so later state changes are dropped until it
    /// is cleared.
    /// </summary>
    private void SetSpinButton(SpinState _state)
    {
        if (bAutoSpin == true)
            return;

        spinstate = _state;

        Color colorDisable = new Color(186 / 255f, 186 / 255f, 186 / 255f);
        Color colorEnable = new Color(1f, 1f, 1f,1f);
        
        RiverLogger.Log("_state = " + _state.ToString());
        // Any state whose enum name contains DISABLE makes the spin button non-interactable and
        // grey.
        if (_state.ToString().Contains("DISABLE"))
        {
            bntSpin.interactable = false;
            imgSpin.color = colorDisable;
        }
        else
        {
            bntSpin.interactable = true;
            imgSpin.color = colorEnable;
        }


        switch (_state)
        {
            case SpinState.SPIN_ENABLE:
            case SpinState.SPIN_DISABLE:

                bntBet.interactable = _state == SpinState.SPIN_ENABLE;
                bntLobby.interactable = _state == SpinState.SPIN_ENABLE;
                imgSpin.sprite = imgSpinSprite[0];
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                break;
            case SpinState.STOP_ENABLE:
            case SpinState.STOP_DISABLE:
                imgSpin.sprite = imgSpinSprite[1];
                break;
            case SpinState.AUTO:
                bntLobby.interactable = false;
                bntBet.interactable = false;
                imgSpin.sprite = imgSpinSprite[2];
                bAutoSpin = true;

                break;
        }
        imgLobby.color = bntLobby.interactable ? colorEnable : colorDisable;
        imgBet.color = bntBet.interactable ? colorEnable : colorDisable;
    }

    /// <summary>
    /// The cash check uses the total bet across all lines, and a free spin skips it. When cash
    /// falls short, the store opens and the machine returns to READY without charging the player.
    /// </summary>
    private void StartSpin()
    {
        // SPINNING is set before the cash check, which is why the failure path must put the
        // machine back to READY.
        slotstate = SlotState.SPINNING;
        int moneytotal = betLine * betList[betIndex];

        if (ScatterSpin < 0 && Singleton<UserData>.Instance.GetCash() < moneytotal)
        {
            UIManager.Instance.WindowOpenStore();
            bAutoSpin = false;
            SetSpinButton(SpinState.SPIN_ENABLE);
            slotstate = SlotState.READY;
            return;
        }

        SoundManager.Instance.Stop(SoundManager.SoundIndex.sndWin);
        if (!bAutoSpin)
            SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndReelScrollStart);
        InitSlotSpinSpeed();
        InitPayLine();
        StartCoroutine(OnStartSpin(moneytotal));

    }

    /// <summary>
    /// Starts the columns one at a time, time_delay_reel_spin_start apart, and waits one second
    /// before reading the result.
    /// </summary>
    private IEnumerator OnStartSpin(int betMoney)
    {
        int col = 0;
        while (col < slotCol)
        {
            SetSymbolState(col, Symbols.SymbolState.SPINNING);
            yield return new WaitForSeconds(time_delay_reel_spin_start);
            col++;
        }

        yield return new WaitForSeconds(1f);

        float delayTime = Time.realtimeSinceStartup;

        int tryCount = 0;
        // The first check reads whatever result RiverServer already holds. Each failure after that
        // requests a new result. Tracing tryCount from 0: three failures lead to three requests,
        // and a fourth failure opens the disconnect window and ends the coroutine.
        while (SetSymbols() == false)
        {
            if (tryCount > 2)
            {
                CannotConnectNetwork(null);
                yield break;
            }
            tryCount++;
            yield return StartCoroutine(Singleton<RiverServer>.Instance.WaitGetRnd(Application.loadedLevelName));
        }
        SetSpinButton(SpinState.STOP_ENABLE);

        // Makes the wait after the result arrives add up to time_delay_slot_stop. If that is 2
        // seconds and the fetch took 0.5, the wait is 1.5; a fetch that took longer waits 0.
        float intervalTime = time_delay_slot_stop - (Time.realtimeSinceStartup - delayTime);
        yield return new WaitForSeconds(intervalTime < 0 ? 0 : intervalTime);

        // The bet is charged, and experience added, only after a result is in hand. A free spin
        // instead counts down ScatterSpin.
        if (ScatterSpin < 0)
        {
            UIManager.AddUserCash(Application.loadedLevelName + "/spin", -betMoney, string.Empty, .5f);
            bLevelUp = UIManager.AddExp(betMoney, .5f);
        }
        else
        {
            ScatterSpin--;
            UIManager.SetFreeSpins(ScatterSpin, ScatterMaxSpin);
        }

        // If the player already pressed stop, slotstate is TOBESTOP and the stop coroutine is
        // already running, so it must not start twice.
        if (slotstate == SlotState.SPINNING)
            StopSpin();
    }

    /// <summary>
    /// Lists the visible ids row by row in the form {"reel":[...]} and drops the trailing comma.
    /// This order differs from the column-by-column order that SetSymbols reads.
    /// </summary>
    private string GetReelInfoToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("{\"reel\":[");
        for (int row = 0; row < slotRow; row++)
        {
            for (int col = 0; col < slotCol; col++)
            {
                builder.Append("\"" + objSymbols[col][row].id + "\"");
                builder.Append(",");
            }
        }
        builder.Remove(builder.Length - 1, 1);
        builder.Append("]}");
        RiverLogger.Log(TAG + "GetReelInfoToString = " + builder.ToString());
        return builder.ToString();
    }

    private void StopSpin()
    {
        slotstate = SlotState.TOBESTOP;

        StartCoroutine(OnStopSpin());

    }


    /// <summary>
    /// For each column in turn: marks it TOBESTOP, waits until ScrollSymbols snaps it
    /// (SetTobeStopPosition sets row 0 to STOP), then pauses time_delay_reel_spin_stop.
    /// CheckScatter may have just stretched that pause.
    /// </summary>
    private IEnumerator OnStopSpin()
    {
        int col = 0;
        while (col < slotCol)
        {
            SetSymbolState(col, Symbols.SymbolState.TOBESTOP);

            while (objSymbols[col][0].state != Symbols.SymbolState.STOP)
                yield return new WaitForEndOfFrame();
            SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndReelScrollEnd);
            yield return new WaitForSeconds(time_delay_reel_spin_stop);

            col++;
        }

        InitScatterEffect();
        Singleton<UserData>.Instance.IncSpinCount();
        
        // RESULT keeps OnShowWinObject looping until the next spin changes the state.
        slotstate = SlotState.RESULT;
        CalculateWin();
    }

    /// <summary>
    /// Only the visible rows are triggered.
    /// </summary>
    private void SetTriggerAllSymbol(string trigger)
    {
        for (int col = 0; col < slotCol; col++)
            for (int row = 0; row < slotRow; row++)
            {
                SetTriggerSymbol(objSymbols[col][row], trigger);
            }
    }
    private void SetTriggerSymbolChild(Symbols symbol, string trigger)
    {
        GameObject obj = symbol.child;
        Animator targetAni = obj.GetComponent<Animator>();
        if (targetAni)
        {
            targetAni.StopPlayback();
            targetAni.SetTrigger(trigger);
        }
    }

    private void SetTriggerSymbol(Symbols symbol, string trigger)
    {
        GameObject obj = symbol.obj;
        Animator targetAni = obj.GetComponent<Animator>();
        if (targetAni)
        {
            targetAni.StopPlayback();
            targetAni.SetTrigger(trigger);
        }

        SetTriggerSymbolChild(symbol, trigger);

    }

    /// <summary>
    /// Runs as each column snaps. It records visible SR symbols and plays their win animation. Once
    /// two or more have been seen and a column is still to stop, it lights the next column's effect
    /// and stretches the next pause; otherwise it hides the effects and restores the default pause.
    /// </summary>
    private bool CheckScatter(int col)
    {
        for (int row = 0; row < slotRow; row++)
        {
            if (objSymbols[col][row].id.Equals(SR))
            {
                listScatter.Add(objSymbols[col][row]);
                SetTriggerSymbolChild(objSymbols[col][row], "win");
            }
        }

        if (listScatter.Count > 1 && col < slotCol - 1)
        {
            time_delay_reel_spin_stop = 30 * time_default_delay_reel_spin_stop;
            SetScatterShow(col + 1);

            SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndFreeSpins);
            return true;
        }
        else
        {
            time_delay_reel_spin_stop = time_default_delay_reel_spin_stop;
            SetScatterShow(-1);
        }

        return false;
    }

    /// <summary>
    /// Scores with the per-line bet, then runs the win-line animation and the after-spin chain side
    /// by side.
    /// </summary>
    private void CalculateWin()
    {
        // check WIN
        int totalEarn = GetWinCoin(betList[betIndex]);

        StartCoroutine(OnShowWinObject());

        StartCoroutine(OnProcessAfterSpinStop(totalEarn));
    }

    /// <summary>
    /// When auto spin is still on, including during free spins, it starts the next spin after
    /// yielding once. Otherwise it hands control back to the player.
    /// </summary>
    private IEnumerator OnStartAutoSpin()
    {
        if (bAutoSpin == true)
        {
            yield return new WaitForSeconds(0);
            StartSpin();
        }
        else
        {
            SetSpinButton(SpinState.SPIN_ENABLE);
            slotstate = SlotState.READY;
        }
    }

    /// <summary>
    /// Each step waits for the one before, so the win popups, the level-up window and the free-spin
    /// windows never overlap, and the next auto spin starts only after all of them.
    /// </summary>
    private IEnumerator OnProcessAfterSpinStop(int earn)
    {
        yield return StartCoroutine(OnBigWinShow(earn));

        yield return StartCoroutine(OnShowLevelUp());

        yield return StartCoroutine(OnShowScatter());

        yield return StartCoroutine(OnStartAutoSpin());
    }

    /// <summary>
    /// In normal play the win is credited at once, with the reel layout attached. During free spins
    /// it only adds to ScatterTotalWin, and the total is credited when the session ends in
    /// OnShowScatter.
    /// </summary>
    private void UpdateUserCashFromWin(int earn)
    {
        if (ScatterSpin < 0)
        {
            UIManager.AddUserCash(Application.loadedLevelName + "/earn", earn, GetReelInfoToString(), .5f);
            UIManager.SetWin(earn, 0.5f);
        }
        else
        {
            ScatterTotalWin += earn;
            UIManager.SetFreeWin(earn);
            UIManager.SetFreeTotalWin(ScatterTotalWin - earn, ScatterTotalWin, 0.5f);
        }
    }

    private IEnumerator OnBigWinShow(int earn)
    {
        Animator animator = null;
        Dictionary<string, int> values = new Dictionary<string, int>();

        values["totalwin"] = earn;
        int numBigWin = configure["bigwin"];
        int numExtraWin = configure["extrawin"];
        int numMegaWin = configure["megabigwin"];
        int totalbet = betList[betIndex];
        // The multiple is measured against the per-line bet. A bet of 10 with 250 earned gives
        // times = 25, which is then compared with the configured thresholds.
        int times = earn / totalbet;

        // Wins below the big-win threshold, and zero wins, skip the popups. Any non-zero win is
        // credited, and auto mode pauses three seconds so it can be seen.
        if (times < numBigWin)
        {
            if (earn != 0)
            {
                UpdateUserCashFromWin(earn);
                SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndWin);
                if (spinstate == SpinState.AUTO)
                {
                    yield return new WaitForSeconds(3f);
                }
            }

            yield break;
        }

        // Each tier shown in turn lasts up to timeMagniSize seconds. Showtime tells the window how
        // many tiers will play: one, two or three times the base.
        int timeMagniSize = configure["bigwintimemagni"];

        if (times >= numMegaWin)
        {
            values["showtime"] = timeMagniSize * 3;
        }
        else if (times >= numExtraWin)
        {
            values["showtime"] = timeMagniSize * 2;
        }
        else if (times >= numBigWin)
        {
            values["showtime"] = timeMagniSize;
        }
        animator = UIManager.window_bigwin.GetComponent<Animator>();
        
        UIManager.WindowOpen(UIManager.window_bigwin, values);

        float beforeTime = Time.realtimeSinceStartup;
        float afterTime = 0f;
        if (times >= numBigWin)
        {
            animator.SetTrigger("big");
            GoogleAnalyticsV4.getInstance().LogEvent("game/" + Application.loadedLevelName, "bigwin", "earn", earn);
            SoundManager.Instance.PlaySoundLoop(SoundManager.SoundIndex.sndCoinDrop);
            SoundManager.Instance.PlaySoundLoop(SoundManager.SoundIndex.sndBigWin);

            // Closing the big-win window ends a tier stage early. After that, each later stage's
            // loop exits at once.
            while (UIManager.window_bigwin.activeInHierarchy == true)
            {
                afterTime = Time.realtimeSinceStartup - beforeTime;
                if (afterTime < timeMagniSize)
                {
                    yield return null;
                }
                else
                {
                    break;
                }
            }
        }

        beforeTime = Time.realtimeSinceStartup;

        if (times >= numExtraWin)
        {
            animator.SetTrigger("extra");
            GoogleAnalyticsV4.getInstance().LogEvent("game/" + Application.loadedLevelName, "extrabigwin", "earn", earn);
            while (UIManager.window_bigwin.activeInHierarchy == true)
            {
                afterTime = Time.realtimeSinceStartup - beforeTime;
                if (afterTime < timeMagniSize)
                {
                    yield return null;
                }
                else
                {
                    break;
                }
            }
        }


        beforeTime = Time.realtimeSinceStartup;
        if (times >= numMegaWin)
        {
            animator.SetTrigger("mega");
            GoogleAnalyticsV4.getInstance().LogEvent("game/" + Application.loadedLevelName, "megabigwin", "earn", earn);
            while (UIManager.window_bigwin.activeInHierarchy == true)
            {
                afterTime = Time.realtimeSinceStartup - beforeTime;
                if (afterTime < timeMagniSize)
                {
                    yield return null;
                }
                else
                {
                    break;
                }
            }
        }

        UIManager.window_bigwin.SetActive(false);
        UIManager.WindowOpen(UIManager.window_wontotal, values);
        toggle_wontotal.isOn = true;

        // Cash is credited only after the player closes the won-total window, and the win is
        // shared if the toggle is still on.
        while (UIManager.window_wontotal.activeInHierarchy == true)
        {
            yield return null;
        }

        UpdateUserCashFromWin(earn);

        if (toggle_wontotal.isOn)
            ShareManager.Instance.ShareWin(earn, Application.loadedLevelName);

        if (spinstate == SpinState.AUTO)
        {
            yield return new WaitForSeconds(3f);
        }

        SoundManager.Instance.Stop(SoundManager.SoundIndex.sndWin);
        SoundManager.Instance.Stop(SoundManager.SoundIndex.sndCoinDrop);
        SoundManager.Instance.Stop(SoundManager.SoundIndex.sndBigWin);
    }

    /// <summary>
    /// Three or more scatters award free spins. The branch is checked first, so scatters landing on
    /// the last free spin add spins instead of ending the session. SetSpinButton(AUTO) turns on
    /// bAutoSpin, and that flag is what keeps the free spins running through OnStartAutoSpin.
    /// </summary>
    private IEnumerator OnShowScatter()
    {
        //  scatter win
        if (listScatter.Count > 2)
        {
            yield return new WaitForSeconds(1f);
            Dictionary<string, int> values = new Dictionary<string, int>();
            values["freespins"] = GetFreeSpinCount();

            UIManager.WindowOpen(UIManager.window_freespinget, values);
            GoogleAnalyticsV4.getInstance().LogEvent("game/" + Application.loadedLevelName, "freespin", "get", GetFreeSpinCount());
            while (UIManager.window_freespinget.activeInHierarchy == true)
            {
                yield return null;
            }
            SetSpinButton(SpinState.AUTO);
            if (ScatterSpin < 0)
            {
                SetScatterSpin(false);
            }
            else
            {
                SetScatterSpin(true);
            }

        }
        else if (ScatterSpin == 0)
        {

            if (bAutoSpin)
            {
                bAutoSpin = false;
                SetSpinButton(SpinState.SPIN_ENABLE);
            }
            Dictionary<string, int> values = new Dictionary<string, int>();

            toggle_wontotal.isOn = true;
            values["totalwin"] = ScatterTotalWin;
            UIManager.WindowOpen(UIManager.window_wontotal, values);

            while (UIManager.window_wontotal.activeInHierarchy == true)
            {
                yield return null;
            }

            if (toggle_wontotal.isOn)
                ShareManager.Instance.ShareWin(ScatterTotalWin, Application.loadedLevelName);

            UIManager.AddUserCash(Application.loadedLevelName + "/bonusspin", ScatterTotalWin, string.Empty, .5f);
            SetFreeToNormal();
        }

    }
    /// <summary>
    /// bLevelUp comes from the AddExp call made when a bet is charged. Every fifth level also shows
    /// the newly opened top bet: at level 10, GetBetCount gives 5 + 6 = 11, so betList[10] = 800.
    /// The bonus credited is level times the configured multiplier.
    /// </summary>
    private IEnumerator OnShowLevelUp()
    {
        if (bLevelUp)
        {
            bLevelUp = false;

            int magni = configure["levelupbonusmagni"];
            Dictionary<string, int> values = new Dictionary<string, int>();
            values["level"] = Singleton<UserData>.Instance.GetLevel();
            values["levelupbonusmagni"] = magni;
            if (Singleton<UserData>.Instance.GetLevel() % 5 == 0)// level up 5
            {
                values["maxbet"] = betList[GetBetCount() - 1];
            }
            else
            {
                values["maxbet"] = 0;
            }

            UIManager.WindowOpen(UIManager.window_levelup, values);
            toggle_levelup.isOn = true;

            while (UIManager.window_levelup.activeInHierarchy == true)
            {
                yield return null;
            }

            UIManager.AddUserCash(Application.loadedLevelName + "/levelup", Singleton<UserData>.Instance.GetLevel() * magni, "level : " + Singleton<UserData>.Instance.GetLevel(), .5f);


            if (toggle_levelup.isOn)
                ShareManager.Instance.ShareLevelup(Singleton<UserData>.Instance.GetLevel());

        }

    }

    /// <summary>
    /// Plays "win" on every symbol of every line in listMatchLine at once.
    /// </summary>
    private void SetShowMatchLine(int index)
    {
        Symbols symbol = null;
        string trigger = "win";

        for (int j = 0; j < listMatchLine.Count; j++)
        {
            for (int i = 0; i < listMatchLine[j].Length; i++)
            {
                symbol = listMatchLine[j][i];
                SetTriggerSymbol(symbol, trigger);
            }
        }
    }

    /// <summary>
    /// Scatters animate as a win only when there are enough for free spins (three or more).
    /// Otherwise they go back to idle.
    /// </summary>
    private void SetScatterTrigger()
    {

        Symbols symbol = null;
        string trigger = string.Empty;
        if (listScatter.Count > 2)
        {
            trigger = "win";
        }
        else
        {
            trigger = "idle";
        }
        for (int i = 0; i < listScatter.Count; i++)
        {
            symbol = listScatter[i];

            SetTriggerSymbol(symbol, trigger);
        }
    }
    /// <summary>
    /// While the machine stays in RESULT, it replays the line animations each second. Once a new
    /// spin moves the state on, it clears the stored lines.
    /// </summary>
    private IEnumerator OnShowWinObject()
    {
        int index = 0;
        SetScatterTrigger();

        if (listMatchLine.Count > 0)
        {
            while (slotstate == SlotState.RESULT)
            {
                SetShowMatchLine(index);
                index = (index + 1) / listMatchLine.Count;
                yield return new WaitForSeconds(1f);
            }
            listMatchLine.Clear();
        }
    }

    /// <summary>
    /// Puts every symbol of the column back into its grid cell, using the same formula as InitSlot.
    /// The first three rows bounce into place, and the rest jump directly. Marking each one STOP is
    /// what OnStopSpin waits for.
    /// </summary>
    private void SetTobeStopPosition(int col)
    {
        float x = GapX / 2 + GapX * col - area_slots.rect.width / 2;

        float y = 0;

        for (int row = 0; row < objSymbols[col].Length; row++)
        {
            y = (GapY - area_slots.rect.height) * 0.5f + GapY * row;
            objSymbols[col][row].state = Symbols.SymbolState.STOP;

            if (row < 3)
            {
                objSymbols[col][row].recttrans.DOAnchorPos(new Vector2(x, y), time_stop_animation).SetEase(Ease.OutBack);
            }
            else
            {
                objSymbols[col][row].recttrans.anchoredPosition = new Vector2(x, y);
            }
        }
    }

    private void SetSymbolState(int col, Symbols.SymbolState state)
    {
        for (int row = 0; row < objSymbols[col].Length; row++)
        {
            objSymbols[col][row].state = state;
        }
    }

    /// <summary>
    /// Each frame the column's speed grows by smoothDeltaTime * ratio_speed_spin up to its cap, and
    /// each moving symbol drops by smoothDeltaTime * ratio * speed.
    /// </summary>
    private void ScrollSymbols()
    {
        Symbols symbol;
        // Half a cell below the bottom edge. With a height of 300 and GapY of 100, minY is -200.
        float minY = (-area_slots.rect.height - GapY) * 0.5f;
        for (int col = 0; col < slotCol; col++)
        {
            value_speed_spin[col] += Time.smoothDeltaTime * ratio_speed_spin;
            if (max_speed_spin[col] < value_speed_spin[col])
            {
                value_speed_spin[col] = max_speed_spin[col];
            }

            for (int row = 0; row < objSymbols[col].Length; row++)
            {
                symbol = objSymbols[col][row];
                if ((symbol.state == Symbols.SymbolState.TOBESTOP || symbol.state == Symbols.SymbolState.SPINNING))
                {
                    symbol.recttrans.anchoredPosition -= Time.smoothDeltaTime * ratio_speed_spin * Vector2.up * value_speed_spin[col];

                    if (symbol.recttrans.anchoredPosition.y < minY)
                    {
                        // A stopping column snaps only when its row 0 passes minY, so it always
                        // settles whole. The break skips the remaining rows for this frame, since
                        // they were just placed.
                        if (symbol.state == Symbols.SymbolState.TOBESTOP && row == 0)
                        {
                            SetTobeStopPosition(col);
                            CheckScatter(col);
                            break;
                        }
                        // Wraps a symbol back to the top by the column's full height: seven rows
                        // of 100 gives 700. It is hidden until it comes back inside the top edge.
                        symbol.recttrans.anchoredPosition += (Vector2.up * (objSymbols[col].Length * GapY));

                        symbol.obj.SetActive(false);
                    }
                    else if (symbol.recttrans.anchoredPosition.y < (area_slots.rect.height + symbol.recttrans.rect.height) * 0.5f)
                    {
                        if (symbol.obj.activeInHierarchy == false)
                        {
                            symbol.obj.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when no result is available, and OnStartSpin then retries. The server array is
    /// column-major: col 1, row 2 reads index 1 * 3 + 2 = 5. Only visible rows get new ids and
    /// images.
    /// </summary>
    private bool SetSymbols()
    {
        Symbols symbol;
        string[] strSlots = ConvertJsonToReel();
        if (strSlots == null)
        {
            RiverLogger.Log(TAG + "SetSymbols Error symbols is null");
            return false;
        }
        for (int col = 0; col < slotCol; col++)
            for (int row = 0; row < slotRow; row++)
            {
                symbol = objSymbols[col][row];
                symbol.id = strSlots[col * slotRow + row];
                objSymbols[col][row].child = ChangeSymbol(symbol.obj, GetSymbolID(symbol.id));
            }
        return true;
    }

    /// <summary>
    /// Returns null for an empty reply or a failed parse, and otherwise returns the "reel" entries
    /// as strings.
    /// </summary>
    private string[] ConvertJsonToReel()
    {
        string strJSON = Singleton<RiverServer>.Instance.GetJSONDataFromServer();
        if (string.IsNullOrEmpty(strJSON))
        {
            return null;
        }

        JSONNode jsonNode = JSON.Parse(strJSON);
        if (jsonNode == null) { return null; }
        JSONArray tarray = jsonNode["reel"].AsArray;
        string[] slots = new string[tarray.Count];
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = tarray[i];
        }
        return slots;
    }

    /// <summary>
    /// Scores each pay line from its first position onward. A leading WD takes on the next symbol,
    /// WD matches anything after that, and the first mismatch ends the run. For example, WD, CY,
    /// CY, WD, MM scores CY with count 4 and pays pays[2]. A line of five WD looks up WD itself.
    /// </summary>
    public int GetWinCoin(int bet)
    {
        int count = 0;
        int earn = 0;
        string strSym = string.Empty;
        List<Symbols> nowMatchLine = new List<Symbols>();
        Symbols[] symbolsLinear = new Symbols[slotRow * slotCol];
        for (int row = 0; row < slotRow; row++)
        {
            for (int col = 0; col < slotCol; col++)
            {
                // Column-major linear index: col 2, row 1 becomes 1 + 3 * 2 = 7. payIndex entries
                // refer to this order.
                symbolsLinear[row + slotRow * col] = objSymbols[col][row];
            }
        }
        for (int i = 0; i < payIndex.Length; i++)
        {
            nowMatchLine.Clear();
            count = 0;
            strSym = string.Empty;

            for (int j = 0; j < 5; j++)
            {
                int line = payIndex[i][j];
                if (string.Empty.Equals(strSym))
                {
                    strSym = symbolsLinear[line].id;
                }
                else if (WD.Equals(strSym))
                {
                    strSym = symbolsLinear[line].id;
                }
                else if (!strSym.Equals(symbolsLinear[line].id) && !WD.Equals(symbolsLinear[line].id))
                {
                    break;
                }
                count++;
                nowMatchLine.Add(symbolsLinear[line]);
            }

            int earnBet = CalculatePayTable(strSym, count);
            earn += bet * earnBet;

            if (earnBet != 0)
                listMatchLine.Add(nowMatchLine.ToArray());
        }
        return earn;
    }
    /// <summary>
    /// ST pays from 2 matches; every other symbol pays from 3. Scatters never pay on a line. The
    /// pay array is indexed by count - 2, so 3 matches reads pays[1]. An all-wild line looks up WD
    /// itself.
    /// </summary>
    private int CalculatePayTable(string sym, int count)
    {
        if (ST.Equals(sym) && count < 2)
        {
            return 0;
        }
        else if (!ST.Equals(sym) && count < 3)
        {
            return 0;
        }
        if (SR.Equals(sym))
        {
            return 0;
        }
        int[] pays = payTable[sym];

        return pays[count - 2];
    }

    /// <summary>
    /// Cycles through the unlocked bets and wraps to the first. With 5 unlocked, index 4 goes to 0.
    /// The choice is saved for the next session.
    /// </summary>
    public void ChangeBet()
    {
        betIndex = (betIndex + 1) % GetBetCount();
        UIManager.SetBet(betList[betIndex]);
        UIManager.SetTotalBet(betList[betIndex] * betLine);
        SaveData.SetInt(SaveData.keyBetIndex, betIndex);
        SoundManager.Instance.PlaySound(SoundManager.SoundIndex.sndBetChange);
    }

    /// <summary>
    /// Five bets open below level 5, one more opens per level from 5 onward, and the count is
    /// capped at the list length. Level 5 gives 6, and level 17 or higher gives all 18.
    /// </summary>
    private int GetBetCount()
    {
        int count = maxBaseBetCount;
        int level = Singleton<UserData>.Instance.GetLevel();

        if (level >= 5)
            count += level - 4;

        if (betList.Length < count)
            count = betList.Length;

        return count;
    }

    private void SetScatterShow(int col)
    {
        for (int i = 0; i < particleScatter.Length; i++)
        {
            particleScatter[i].SetActive(i == col);
        }
    }

    private void InitScatterEffect()
    {
        for (int i = 0; i < particleScatter.Length; i++)
        {
            particleScatter[i].SetActive(false);
        }

    }

    /// <summary>
    /// Reads the SR pay table by scatter count minus 2: three scatters read pays[1]. Fewer than
    /// three gives 0.
    /// </summary>
    private int GetFreeSpinCount()
    {
        int freeSpinCount = 0;
        int scatterCount = listScatter.Count;
        if (scatterCount >= 3)
        {
            int[] pays = payTable[SR];
            freeSpinCount = pays[scatterCount - 2];
        }

        return freeSpinCount;
    }

    /// <summary>
    /// With bAdd false, a new session starts, the count is set and the running total is reset. With
    /// bAdd true, the count and the maximum are extended and the total is kept. Either way, the UI
    /// switches to free mode and the award window closes.
    /// </summary>
    public void SetScatterSpin(bool bAdd)
    {
        int freeSpinCount = GetFreeSpinCount();


        if (bAdd)
        {
            ScatterSpin += freeSpinCount;
            ScatterMaxSpin += freeSpinCount;
        }
        else
        {
            ScatterSpin = freeSpinCount;
            ScatterMaxSpin = freeSpinCount;
            ScatterTotalWin = 0;
        }
        UIManager.SetUIMode(UIManager.UIMode.FREE);

        UIManager.SetFreeTotalWin(ScatterTotalWin, ScatterTotalWin, .5f);
        UIManager.SetFreeWin(0);
        UIManager.SetFreeTotalBet(betList[betIndex] * betLine);

        UIManager.SetFreeSpins(ScatterSpin, ScatterMaxSpin);

        UIManager.WindowClose(UIManager.window_freespinget);
    }

    /// <summary>
    /// Setting ScatterSpin back to -1 makes later spins charge the bet again.
    /// </summary>
    public void SetFreeToNormal()
    {
        ScatterSpin = -1;
        UIManager.SetUIMode(UIManager.UIMode.NORMAL);
        UIManager.SetLines(betLine);
        UIManager.SetBet(betList[betIndex]);
        UIManager.SetTotalBet(betList[betIndex] * betLine);
        UIManager.SetWin(0, 0.5f);
        SetSpinButton(SpinState.SPIN_ENABLE);
    }


    /// <summary>
    /// One cell object. state drives ScrollSymbols and OnStopSpin, and child is the current image
    /// instance that ChangeSymbol replaces.
    /// </summary>
    public class Symbols
    {
        public enum SymbolState { STOP, TOBESTOP, SPINNING }
        public GameObject obj;
        public GameObject particle;
        public GameObject child;
        public RectTransform recttrans;
        public string id;
        public SymbolState state;
    }
    /// <summary>
    /// A spin moves READY, SPINNING, TOBESTOP, RESULT, then either back to READY or on to SPINNING
    /// when auto spin continues.
    /// </summary>
    public enum SlotState { READY, SPINNING, TOBESTOP, RESULT };
    /// <summary>
    /// Spin button modes. SetSpinButton reads any name containing DISABLE as non-interactable.
    /// </summary>
    public enum SpinState { SPIN_ENABLE, STOP_ENABLE, AUTO, SPIN_DISABLE, STOP_DISABLE }

}
