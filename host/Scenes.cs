// The scenes that Unity would load from the game's build, as set-ups: each creates just the
// objects, children, prefabs and field values that the scripts look up or are given, fields
// set before Awake. Art and sounds are blank placeholders.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class Scenes
{
    /// <summary>
    /// Scene names that Find checks; every other name builds a machine.
    /// </summary>
    public const string LoaderGame = "LoaderGame";
    public const string Lobby = "lobby";

    /// <summary>
    /// The order matters: symbol prefab i and paytable item i are both named from entry i.
    /// </summary>
    static readonly string[] symbolIds = { "ST", "CD", "MM", "CY", "EG", "BE", "BD", "SL", "SK", "SR", "WD" };
    /// <summary>
    /// Each name becomes a store item "item_" plus the name.
    /// </summary>
    static readonly string[] packs = { "extra", "bronze", "silver", "gold", "plantinum", "diamond", "royal" };

    /// <summary>The set-up of a scene: the loader, the lobby, or a machine for any other name.</summary>
    public static Action Find(string name)
    {
        if (name == LoaderGame)
        {
            return SetUpLoader;
        }
        if (name == Lobby)
        {
            return SetUpLobby;
        }
        // Any unknown name, for example a machine's scene name, gets the machine set-up.
        return SetUpMachine;
    }

    /// <summary>What Resources.Load hands out: the loading overlay.</summary>
    public static void RegisterAssets()
    {
        GameObject loading = new GameObject("Loading").AsAsset();
        Make<Image>(loading.transform, "imgLoading");
        // Kept across scene loads, so the overlay registered once at start serves every later
        // scene.
        UnityEngine.Object.DontDestroyOnLoad(loading);
        Engine.Assets["Prefabs/loading/Loading"] = loading;
    }

    static void SetUpLoader()
    {
        // Every set-up roots its objects under a new "Canvas".
        Transform canvas = new GameObject("Canvas").transform;
        GameLoader loader = Make<GameLoader>(canvas, "GameLoader");
        loader.objTitle = Make<Image>(canvas, "imgTitle");
        // Both loading sliders run to 100, so a value can be shown directly as a percent.
        loader.sliderLoading = Slider(canvas, "sliderLoading", 100);
        loader.txtPercent = Make<TextMeshProUGUI>(canvas, "txtPercent");
        loader.window_disconnect = Window(canvas, "window_disconnect");
        loader.window_update = Window(canvas, "window_update");
        // This ShareManager sits inside the update window and starts inactive with it.
        Make<ShareManager>(loader.window_update.transform, "ShareManager");
        loader.window_facebook = Window(canvas, "window_facebook");
        Make<FileFromS3DonwLoader>(canvas, "FileFromS3DonwLoader");
    }

    static void SetUpLobby()
    {
        Transform canvas = new GameObject("Canvas").transform;
        // Common runs first, because the lobby's fields below point at its UIManager and texts.
        UIManager ui = Common(canvas);
        ui.txtBonus = Make<TextMeshProUGUI>(canvas, "txtBonus");
        ui.window_gifts = Window(canvas, "window_gifts");
        ui.window_dailyspinresult = Window(canvas, "window_dailyspinresult");
        ui.txtDailyspinresult = Make<TextMeshProUGUI>(ui.window_dailyspinresult.transform, "txtDailyspinresult");
        // The roulette uses the "Window_UTD" controller; most other windows keep the default
        // "Window_LTR".
        ui.window_roulette = Window(canvas, "window_roulette", "Window_UTD");
        ui.window_event = Window(canvas, "window_event");
        Make<Image>(ui.window_event.transform, "img_event");
        LobbyEvent lobbyEvent = Make<LobbyEvent>(ui.window_event.transform, "script");
        // The button sits on the script's own object, so calling the event object's TouchButton
        // mirrors a tap on the event.
        lobbyEvent.gameObject.AddComponent<Button>().onClick.AddListener(lobbyEvent.TouchButton);

        LobbyManager lobby = Make<LobbyManager>(canvas, "LobbyManager");
        lobby.UIManager = ui;
        lobby.panel_loading = new GameObject("panel_loading");
        lobby.panel_loading.transform.SetParent(canvas);
        // The coin is made as an asset with only an Image, and the fly target is the same
        // transform as the cash text.
        lobby.objCoin = new GameObject("coin").AsAsset();
        lobby.objCoin.AddComponent<Image>();
        lobby.objCoinParent = new GameObject("coins").transform;
        lobby.objCoinParent.SetParent(canvas);
        lobby.objCoinTarget = ui.txtUserCash.transform;
        // The wheel is a Rigidbody2D with angular drag 1 inside the roulette window, and the eight
        // sector texts are its children.
        lobby.rigiSpinner = Make<Rigidbody2D>(ui.window_roulette.transform, "wheel");
        lobby.rigiSpinner.angularDrag = 1f;
        lobby.bonusText = new Text[8];
        for (int i = 0; i < lobby.bonusText.Length; i++)
        {
            lobby.bonusText[i] = Make<Text>(lobby.rigiSpinner.transform, "sector" + i);
            // (i % 4 + 1) * 5000 gives 5000, 10000, 15000, 20000 for i 0 to 3 and repeats them for
            // i 4 to 7.
            lobby.bonusText[i].text = ((i % 4 + 1) * 5000).ToString();
        }
        lobby.bntSpin = Make<Button>(ui.window_roulette.transform, "bntSpin");
        // bntSpin is wired to StartDailySpin, so a typed "bntSpin onClick" or a direct
        // StartDailySpin call starts the wheel.
        lobby.bntSpin.onClick.AddListener(lobby.StartDailySpin);
        lobby.bonusToggles = new Toggle[5];
        for (int i = 0; i < lobby.bonusToggles.Length; i++)
        {
            // Five toggles named bonus1 to bonus5.
            lobby.bonusToggles[i] = Make<Toggle>(canvas, "bonus" + (i + 1));
        }
        Button bonusButton = Make<Button>(canvas, "bntBonus");
        bonusButton.onClick.AddListener(lobby.GetFreeBonus);
        lobby.bonusButton = bonusButton.gameObject;
        lobby.bonusTimeDefaltMax = 600;
        lobby.txtBonusTime = Make<TextMeshProUGUI>(canvas, "txtBonusTime");
        // The lobby's earned-bonus text is the very object the UIManager holds as txtBonus.
        lobby.txtBonusEarn = ui.txtBonus;

        lobby.notice_contents = new GameObject("notice_contents").transform;
        lobby.notice_contents.SetParent(canvas);
        // Two notices, each a LobbyEvent with its own button wired to TouchButton and an image
        // child.
        for (int i = 0; i < 2; i++)
        {
            LobbyEvent notice = Make<LobbyEvent>(lobby.notice_contents, "notice" + (i + 1));
            notice.gameObject.AddComponent<Button>().onClick.AddListener(notice.TouchButton);
            Make<Image>(notice.transform, "imgNotice");
        }
        ScrollRect scroll = Make<ScrollRect>(canvas, "slotscroll");
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(1080, 1200);
        lobby.slotscroll = scroll.transform;
        scroll.content = (RectTransform)new GameObject("contents").transform;
        scroll.content.pivot = new Vector2(0, 0.5f);
        scroll.content.SetParent(scroll.transform);
        lobby.slotscroll_contents = scroll.content;
        lobby.slotscroll_contents_page_feature = new GameObject("page_feature").transform;
        lobby.slotscroll_contents_page_feature.SetParent(scroll.content);
        // The two feature entries have no lock; the eight entries on the page_normal prefab below
        // each have one.
        for (int i = 0; i < 2; i++)
        {
            SlotEntry(lobby.slotscroll_contents_page_feature, "feature" + (i + 1), false);
        }
        // page_normal is an asset, not a child of the canvas.
        lobby.slotscroll_contents_page_normal_prefab = new GameObject("page_normal").AsAsset();
        for (int i = 0; i < 8; i++)
        {
            SlotEntry(lobby.slotscroll_contents_page_normal_prefab.transform, "slot" + (i + 1), true);
        }
        HorizontalScrollSnap snap = scroll.gameObject.AddComponent<HorizontalScrollSnap>();
        // The snap component starts disabled, set to auto-scroll every 5, with next and previous
        // buttons and three pagination bullets.
        snap.enabled = false;
        snap.AutoScroll = true;
        snap.TimeAutoScroll = 5;
        snap.NextButton = Make<Button>(canvas, "bntNext").gameObject;
        snap.PrevButton = Make<Button>(canvas, "bntPrev").gameObject;
        snap.Pagination = new GameObject("pagination");
        snap.Pagination.transform.SetParent(canvas);
        for (int i = 0; i < 3; i++)
        {
            Make<Toggle>(snap.Pagination.transform, "bullet" + (i + 1));
        }

        MachineLoader machineLoader = Make<MachineLoader>(canvas, "MachineLoader");
        machineLoader.UIManager = ui;
        machineLoader.window_loadingMachine = Window(canvas, "window_loadingMachine");
        machineLoader.imgLoadingTitle = Make<Image>(machineLoader.window_loadingMachine.transform, "imgLoadingTitle");
        machineLoader.sliderLoading = Slider(machineLoader.window_loadingMachine.transform, "sliderLoading", 100);
        machineLoader.txtPercent = Make<TextMeshProUGUI>(machineLoader.window_loadingMachine.transform, "txtPercent");

        // Settings gets the cash text as its coin target, the same transform as the lobby's coin
        // target.
        Settings(ui, canvas, lobby.objCoinTarget);
    }

    static void SetUpMachine()
    {
        Transform canvas = new GameObject("Canvas").transform;
        UIManager ui = Common(canvas);
        ui.NormalSpinUI = new GameObject("NormalSpinUI");
        ui.NormalSpinUI.transform.SetParent(canvas);
        // The normal and free-spin panels reuse the names txtTotalBet and txtWin, so only the
        // parent path tells them apart.
        ui.txtNTotalBet = Make<TextMeshProUGUI>(ui.NormalSpinUI.transform, "txtTotalBet");
        ui.txtNWin = Make<TextMeshProUGUI>(ui.NormalSpinUI.transform, "txtWin");
        ui.txtNBet = Make<TextMeshProUGUI>(ui.NormalSpinUI.transform, "txtBet");
        ui.txtNLines = Make<TextMeshProUGUI>(ui.NormalSpinUI.transform, "txtLines");
        ui.FreeSpinUI = new GameObject("FreeSpinUI");
        ui.FreeSpinUI.transform.SetParent(canvas);
        ui.txtFTotalBet = Make<TextMeshProUGUI>(ui.FreeSpinUI.transform, "txtTotalBet");
        ui.txtFSpins = Make<TextMeshProUGUI>(ui.FreeSpinUI.transform, "txtSpins");
        ui.txtFWin = Make<TextMeshProUGUI>(ui.FreeSpinUI.transform, "txtWin");
        ui.txtFTotalWin = Make<TextMeshProUGUI>(ui.FreeSpinUI.transform, "txtTotalWin");
        ui.window_freespinget = Window(canvas, "window_freespinget");
        ui.txtGetFreeSpins = Make<TextMeshProUGUI>(ui.window_freespinget.transform, "txtGetFreeSpins");
        ui.window_wontotal = Window(canvas, "window_wontotal");
        ui.txtWonCash = Make<TextMeshProUGUI>(ui.window_wontotal.transform, "txtWonCash");
        // The big win window also uses the "Window_UTD" controller.
        ui.window_bigwin = Window(canvas, "window_bigwin", "Window_UTD");
        ui.txtBigWinCash = Make<TextMeshProUGUI>(ui.window_bigwin.transform, "txtBigWinCash");
        ui.window_levelup = Window(canvas, "window_levelup");
        ui.txtLevelUpNum = Make<TextMeshProUGUI>(ui.window_levelup.transform, "txtLevelUpNum");
        ui.txtYouGotNum = Make<TextMeshProUGUI>(ui.window_levelup.transform, "txtYouGotNum");
        ui.txtMaxBet = Make<TextMeshProUGUI>(ui.window_levelup.transform, "txtMaxBet");
        ui.txtMaxBetDes = Make<TextMeshProUGUI>(ui.window_levelup.transform, "txtMaxBetDes");
        // The only text in the machine given a fixed value at set-up.
        ui.txtMaxBetDes.text = "MAX BET";
        ui.txtLevelupMessage = Make<TextMeshProUGUI>(ui.window_levelup.transform, "txtLevelupMessage");
        ui.imgUnlockSlot = Make<Image>(ui.window_levelup.transform, "imgUnlockSlot");
        ui.spriteLevelup = new Sprite();

        SlotManager slot = Make<SlotManager>(canvas, "SlotManager");
        slot.UIManager = ui;
        slot.bntSpin = Make<Button>(canvas, "bntSpin");
        slot.bntSpin.gameObject.AddComponent<Image>();
        slot.bntBet = Make<Button>(canvas, "bntBet");
        // The bet and lobby buttons are wired here; bntSpin gets no listener in this set-up.
        slot.bntBet.onClick.AddListener(slot.ChangeBet);
        slot.bntBet.gameObject.AddComponent<Image>();
        slot.bntLobby = Make<Button>(canvas, "bntLobby");
        slot.bntLobby.onClick.AddListener(ui.LoadLobbyScene);
        slot.bntLobby.gameObject.AddComponent<Image>();
        // Index 0 is "spin", 1 "stop" and 2 "auto"; while one of them is on the spin button's
        // Image, Show prints it in brackets.
        slot.imgSpinSprite = new[] { new Sprite { name = "spin" }, new Sprite { name = "stop" }, new Sprite { name = "auto" } };
        slot.area_slots = (RectTransform)new GameObject("area_slots").transform;
        slot.area_slots.sizeDelta = new Vector2(1000, 600);
        slot.area_slots.SetParent(canvas);
        RectMask2D area = Make<RectMask2D>(slot.area_slots, "area");
        ((RectTransform)area.transform).sizeDelta = slot.area_slots.sizeDelta;
        // The symbol base is an asset with an Animator and a "Box_particle" child.
        slot.objSymbolBase = new GameObject("symbol").AsAsset();
        slot.objSymbolBase.AddComponent<Animator>();
        new GameObject("Box_particle").transform.SetParent(slot.objSymbolBase.transform);
        slot.imgSymbols = new GameObject[symbolIds.Length];
        // The paytable window gets one item per symbol, named by its id, with four txtPower texts
        // each.
        slot.objtableinfo = Window(canvas, "window_paytable").transform;
        for (int i = 0; i < symbolIds.Length; i++)
        {
            slot.imgSymbols[i] = new GameObject(symbolIds[i]).AsAsset();
            // Each sprite is named by the symbol id, so a visible symbol is listed by Show as
            // "[ID]".
            slot.imgSymbols[i].AddComponent<Image>().sprite = new Sprite { name = symbolIds[i] };
            slot.imgSymbols[i].AddComponent<Animator>();
            Transform item = new GameObject(symbolIds[i]).transform;
            item.SetParent(slot.objtableinfo);
            for (int j = 0; j < 4; j++)
            {
                Make<TextMeshProUGUI>(item, "txtPower");
            }
        }
        // Five speeds of 30, and below five scatter objects under area_slots: both arrays have
        // five entries.
        slot.max_speed_spin = new float[] { 30, 30, 30, 30, 30 };
        slot.ratio_speed_spin = 60;
        slot.time_delay_reel_spin_start = 0.1f;
        slot.time_default_delay_reel_spin_stop = 0.1f;
        slot.time_stop_animation = 0.3f;
        slot.time_delay_slot_stop = 1f;
        slot.particleScatter = new GameObject[5];
        for (int i = 0; i < slot.particleScatter.Length; i++)
        {
            slot.particleScatter[i] = new GameObject("particleScatter" + i);
            slot.particleScatter[i].transform.SetParent(slot.area_slots);
        }
        slot.toggle_wontotal = Make<Toggle>(ui.window_wontotal.transform, "toggleShare");
        // Both toggles are named toggleShare and differ only by their parent window.
        slot.toggle_levelup = Make<Toggle>(ui.window_levelup.transform, "toggleShare");
    }

    /// <summary>What the lobby and the machines both have: the top bar (cash, level, experience),
    /// the windows, sounds, sharing and the "Panel" for the loading overlay.</summary>
    static UIManager Common(Transform canvas)
    {
        // "Panel" is a plain, empty child of the canvas.
        new GameObject("Panel").transform.SetParent(canvas);
        UIManager ui = Make<UIManager>(canvas, "UIManager");
        ui.txtUserCash = Make<TextMeshProUGUI>(canvas, "txtUserCash");
        ui.txtLevel = Make<Text>(canvas, "txtLevel");
        ui.txtLevelPercent = Make<TextMeshProUGUI>(canvas, "txtLevelPercent");
        // The experience slider runs to 1, unlike the loading sliders' 100, so its value lies
        // between 0 and 1.
        ui.sliderExpGauge = Slider(canvas, "sliderExpGauge", 1);
        ui.timeGuageUp = 0.5f;
        ui.objBGforDisable = new GameObject("objBGforDisable");
        ui.objBGforDisable.transform.SetParent(canvas);
        // The object is made inactive at set-up.
        ui.objBGforDisable.SetActive(false);
        ui.window_disconnect = Window(canvas, "window_disconnect");
        ui.window_exit = Window(canvas, "window_exit");
        ui.window_loading = Window(canvas, "window_loading");
        ui.window_store = Window(canvas, "window_store");
        Transform items = new GameObject("store_items").transform;
        items.SetParent(ui.window_store.transform);
        // Seven packs give seven items with four texts each, 28 texts in all.
        foreach (string pack in packs)
        {
            Transform item = new GameObject("item_" + pack).transform;
            item.SetParent(items);
            Make<Text>(item, "txtCoins");
            Make<Text>(item, "txtBonusPercent");
            Make<Text>(item, "txtTotalCoins");
            Make<TextMeshProUGUI>(item, "txtCash");
        }
        Make<ShareManager>(canvas, "ShareManager");
        SoundManager sound = Make<SoundManager>(canvas, "SoundManager");
        // GetNames lists names in order of their values, so clip i matches SoundIndex i when the
        // values run 0, 1, 2 and so on.
        string[] clips = Enum.GetNames(typeof(SoundManager.SoundIndex));
        sound.audioClips = new AudioClip[clips.Length];
        for (int i = 0; i < clips.Length; i++)
        {
            sound.audioClips[i] = new AudioClip(clips[i], 1f);
        }
        return ui;
    }

    static void Settings(UIManager ui, Transform canvas, Transform coinTarget)
    {
        GameObject window = Window(canvas, "window_setting");
        Transform w = window.transform;
        SettingManager settings = Make<SettingManager>(canvas, "SettingManager");
        settings.toggleSoundOn = Make<Toggle>(w, "toggleSoundOn");
        settings.toggleSoundOff = Make<Toggle>(w, "toggleSoundOff");
        settings.toggleNotiOn = Make<Toggle>(w, "toggleNotiOn");
        settings.toggleNotiOff = Make<Toggle>(w, "toggleNotiOff");
        // Both On toggles start on, and each On and Off pair shares one ToggleGroup, so turning
        // one on turns its partner off.
        settings.toggleSoundOn.isOn = true;
        settings.toggleNotiOn.isOn = true;
        ToggleGroup sound = Make<ToggleGroup>(w, "groupSound");
        settings.toggleSoundOn.group = sound;
        settings.toggleSoundOff.group = sound;
        ToggleGroup noti = Make<ToggleGroup>(w, "groupNoti");
        settings.toggleNotiOn.group = noti;
        settings.toggleNotiOff.group = noti;
        // Only the On toggles have listeners; each ignores the new bool and passes the On toggle
        // itself.
        settings.toggleSoundOn.onValueChanged.AddListener(on => settings.SoundToggle(settings.toggleSoundOn));
        settings.toggleNotiOn.onValueChanged.AddListener(on => settings.NotificationToggle(settings.toggleNotiOn));
        settings.targetCoin = coinTarget;
        settings.window_gifts_rateus = Window(w, "window_gifts_rateus");
        // The gift windows sit inside the closed settings window but are made active themselves,
        // so they appear as soon as that window opens.
        settings.window_gifts_rateus.SetActive(true);
        settings.bntRateus = Make<Button>(settings.window_gifts_rateus.transform, "bntRateus");
        settings.bntRateus.onClick.AddListener(settings.GiftsRateUsBonus);
        settings.window_gifts_videowatch = Window(w, "window_gifts_videowatch");
        settings.window_gifts_videowatch.SetActive(true);
        settings.bntVideo = Make<Button>(settings.window_gifts_videowatch.transform, "bntVideo");
        settings.bntVideo.onClick.AddListener(settings.ShowUnityAds);
        Make<TextMeshProUGUI>(settings.bntVideo.transform, "Text");
        settings.window_gifts_facebook = Window(w, "window_gifts_facebook");
        settings.window_setting_facebook_login = Window(w, "window_setting_facebook_login");
        settings.bntFacebook = Make<Button>(settings.window_setting_facebook_login.transform, "bntFacebook");
        settings.bntFacebook.onClick.AddListener(settings.FaceBookLogin);
        settings.window_setting_facebook_logout = Window(w, "window_setting_facebook_logout");
        settings.txtUID = Make<TextMeshProUGUI>(w, "txtUID");
        settings.txtVersion = Make<TextMeshProUGUI>(w, "txtVersion");
        // UIManager is given the very same three gift windows, not copies.
        ui.window_gifts_rateus = settings.window_gifts_rateus;
        ui.window_gifts_videowatch = settings.window_gifts_videowatch;
        ui.window_gifts_facebook = settings.window_gifts_facebook;
    }

    /// <summary>A lobby machine entry: the slot, its button, icon, "new" badge and level lock.</summary>
    static void SlotEntry(Transform page, string name, bool locks)
    {
        LobbySlot slot = Make<LobbySlot>(page, name);
        // The entry's own button starts its machine through LobbySlot.StartGame.
        slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.StartGame);
        Make<Image>(slot.transform, "slotIcon");
        new GameObject("boxnew").transform.SetParent(slot.transform);
        if (locks)
        {
            GameObject imgLock = Make<Image>(slot.transform, "imgLock").gameObject;
            // Only locked entries get the lock image with a level text under it.
            Make<TextMeshProUGUI>(imgLock.transform, "txtLevel");
        }
    }

    /// <summary>A closed window with its open and close animation.</summary>
    static GameObject Window(Transform parent, string name, string controller = "Window_LTR")
    {
        Animator animator = Make<Animator>(parent, name);
        animator.runtimeAnimatorController = new RuntimeAnimatorController(controller);
        // Every window starts closed: its object is made inactive.
        animator.gameObject.SetActive(false);
        return animator.gameObject;
    }

    static Slider Slider(Transform parent, string name, float maxValue)
    {
        Slider slider = Make<Slider>(parent, name);
        slider.maxValue = maxValue;
        return slider;
    }

    static T Make<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        // The object is parented before the component is added, so the component has its parent
        // from the start.
        return go.AddComponent<T>();
    }
}
