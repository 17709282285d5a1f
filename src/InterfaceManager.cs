/*
 * Runs the in-race interface: the touch and tilt controls, the pause and quit menus, the
 * end-of-race reward screen with the experience bar, and the shop pop-ups. The static instance is
 * set only in startInterfaceManager, so that method has to run before other code reaches
 * InterfaceManager.instance. Touch button handlers write GasInput, BrakeInput, LeftInput and
 * RightInput, and each frame Update passes them to the player's car through MobileControlling.
 * ShowEndScreen works out the reward rows, stores the total on Account and starts a count-up
 * coroutine that ends in AddLevelValue; SkipEndScreen does the same work at once. Panels are
 * cross-faded by the OpacityAnimation coroutine, and the open pop-up is kept in currentPopUpWindow
 * so that Back closes it before it toggles pause.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InterfaceManager : MonoBehaviour{
    /// <summary>
    /// Assigned only in startInterfaceManager, so it stays null until that call.
    /// </summary>
    public static InterfaceManager instance;
    [HideInInspector]
    public bool GasButtonInWarmupPressed, NitroButtonInWarmupPressed;
    [HideInInspector]
    public float GasInput, BrakeInput, RightInput, LeftInput;
    private bool resetSteering;
    public dfSprite Interface;
    public dfSprite NitroTilt, NitroArrow;
    public dfSprite TiltControls,ArrowControls;
    public dfLabel Speed, Placement, PercentageOfTrack, Street;
    public dfButton StartRaceButton;
    public dfLabel RaceCompleted, StopToStartRace, NotEnoughFuel;
    public dfSprite LicenseUpgradeWindow;
    public dfControl TimeBar;
    public dfSprite FuelBar;
    public dfSprite WrongWay;
    public dfLabel RaceEnded;
    public dfLabel RaceEndedText;
    public dfLabel Timer;
    public dfLabel TimesUp;
    public dfLabel CountDown;

    public dfSprite TakeDownText;
    public dfSprite DestroyedText;

    public dfSprite PauseScreen;
    public AudioListener audioListener;

    public dfSprite LoadingScreen;
    public dfSprite QuitConfirmScreen;
    public dfSprite QuitGameConfirmScreen;
    public dfButton PauseRetry;
    public dfControl UseControlsBox, UseTiltBox;
    public dfControl MuteMusic, UnMuteMusic;
    public dfControl MuteSound, UnMuteSound;
    public MonoBehaviour blur;
    public dfSprite PauseOptions;
    public dfSprite PauseGameDescription;
    public TopBar topBar;
    public dfSprite topBarSprite;
    public dfSprite EndScreen;
    public dfButton RetryButton, ContinueButton, NextLevelButton, BackToGarageButton;
    public dfLabel RaceType;
    public dfSprite EntryAnchorStart, EntryAnchorEnd;
    public dfLabel totalLabel;
    public TopBar topBarEndScreen;
    public dfButton VideoAdButton, VideoAdAnimation;
    /// <summary>
    /// Index into RewardEntries of the "Video" row that ShowEndScreen adds last; UpdateDoekoez
    /// relabels and animates that row.
    /// </summary>
    private int currentVideoRewardLabel = 0;
    /// <summary>
    /// Experience from the last race, kept so SkipEndScreen can apply it after stopping the
    /// animation that would otherwise apply it.
    /// </summary>
    private int expEarned = 0;

    public dfSprite RewardScreen, LadderScreen;
    public Ladder ladder;
    public dfLabel ModeReward,ModeLevel;

    public dfSprite Fade;
    public Camera mainCamera;
    public dfSprite worldMapInterface, iconPlayer;
    public Material roadMat;
    public dfLabel raceDescription;
    public AudioSource buttonSound;

    /// <summary>
    /// Update calls Back only when more than escapeCooldown seconds of unscaled time have passed
    /// since escapeStart; starting at -2 lets the first press through at once. Unscaled time keeps
    /// the cooldown running while the pause menu sets timeScale to 0.
    /// </summary>
    private float escapeStart = -2, escapeCooldown = 1;
    private bool shopOpen = false;
    /// <summary>
    /// The pop-up that Back closes first; while it is null, Back toggles the pause menu instead.
    /// </summary>
    private dfSprite currentPopUpWindow;
    public dfSprite GoToShop, GoToShopForFuel, ShopBuyCoins, ShopBuyMoney, ShopRefillGas;
    public dfSprite ShopMoneyPage1, ShopMoneyPage2, ShopCoinsPage1, ShopCoinsPage2;
    public dfLabel FuelPrice;

    public dfLabel EndScreenLevel;
    public dfSprite LevelCircle;
    public dfTweenFloat LevelAmount;
    public dfTweenVector2 LevelAnimation1;
    public dfTweenFloat LevelAnimation2;
    /// <summary>
    /// Set by AddLevelValue when the last experience gain crossed a level; ContinueLevelValue reads
    /// it to choose between the level-up animation and a plain refresh.
    /// </summary>
    private bool hasLeveledUp = false;
    private float startLevel;
    /// <summary>
    /// endLevel and remainder are fill fractions of the level circle, from 0 to 1; remainder is the
    /// part of the next level already earned after a level-up.
    /// </summary>
    private float endLevel, remainder;
    /// <summary>
    /// Pool of reward row labels, each with a child "Price" label that holds its amount.
    /// usedEntries lists the rows filled for this race. RewardsPerEntry holds their amounts in the
    /// same order, but the Video row has no amount in it, so it is one shorter.
    /// </summary>
    public List<dfLabel> RewardEntries = new List<dfLabel>();
    private List<dfLabel> usedEntries = new List<dfLabel>();
    private List<int> RewardsPerEntry = new List<int>();
    public List<dfProgressBar> Stars = new List<dfProgressBar>();
    public List<dfSprite> GangPortraits = new List<dfSprite>();
    public List<dfSprite> BossSmackTalk = new List<dfSprite>();

    #region colors
    /// <summary>
    /// Markup tags that tint text inside dfLabel strings; they wrap the highlighted part of each
    /// label built below.
    /// </summary>
    private string color = "[color #ffcc00]", colorend = "[/color]";
    #endregion

    /// <summary>
    /// Shows the loading screen, hides the overlays, applies the stored control choice and prepares
    /// an interstitial ad.
    /// </summary>
    public void startInterfaceManager() {
        instance = this;

        LoadingScreen.IsVisible = true;
        TimesUp.IsVisible = false;
        PauseScreen.IsVisible = false;
        EndScreen.IsVisible = false;
        GoToShop.IsVisible = false;
        GoToShopForFuel.IsVisible = false;

        mainCamera.enabled = true;
        topBarSprite.IsVisible = false;

        // SetControls also calls Account.MiniSave.
        SetControls();

        AdmobAd.Instance().Init(Account.instance.publicationCodes.InterstitialAndroid);
        AdmobAd.Instance().LoadInterstitialAd(true);
    }

    /// <summary>
    /// GetKey is true on every frame while Escape is held, so only the cooldown check stops Back
    /// from toggling pause on each frame.
    /// </summary>
    private void Update() {
        if (Input.GetKey(KeyCode.Escape) && escapeStart + escapeCooldown < Time.unscaledTime)
            Back();
        // In the editor, or before the game has started, the car takes keyboard input instead of
        // the touch values.
        if (!Application.isEditor && GameManager.instance.gameStarted) {
            MobileControlling();
        } else {
            GameManager.instance.playerController.KeyboardControlling();
        }
    }

    /// <summary>
    /// Closes the open pop-up if there is one. Otherwise it calls OpenPause with openedWithEscape
    /// set, which closes the pause menu if it is already showing, so the same key both opens and
    /// closes it.
    /// </summary>
    public void Back() {
        if (currentPopUpWindow != null) {
            currentPopUpWindow.IsVisible = false;
            currentPopUpWindow = null;
            shopOpen = false;
        } else {
            OpenPause(false, true);
        }
        escapeStart = Time.unscaledTime;
    }

    public void MobileControlling() {

        // Throttle is gas minus brake, from -1 to 1. While the gearbox is shifting, gas is ignored
        // and only braking passes.
        RCCCarControllerV2 CarController = GameManager.instance.playerController;

        //Throttle / Brake
        if (CarController.changingGear == false) {
            CarController.motorInput = GasInput + -BrakeInput;
        } else {
            CarController.motorInput = -BrakeInput;
        }

        // On-screen arrows give (Right - Left) * 0.5, a range of -0.5 to 0.5.
        if (Account.instance.settings.useControls) {
            //Steering
            CarController.steerInput = (RightInput + -LeftInput) * .5f;
        } else {
            //Steering
            Vector3 tiltControl = Vector3.zero;
            tiltControl.x = Input.acceleration.x;
            // Only x is set, so sqrMagnitude is x squared and normalizing clamps x to ±1. The
            // result is then doubled: an x of 0.3 steers 0.6, and an x of 1.4 is clamped to 1 and
            // steers 2.
            if (tiltControl.sqrMagnitude > 1f) {
                tiltControl.Normalize();
            }
            CarController.steerInput = tiltControl.x * 2;
        }
        // Called after motorInput and steerInput are set, so the car reads this frame's values.
        CarController.MobileSteeringInputs();

    }

    public void ShowAd() {
        AdmobAd.Instance().ShowInterstitialAd();
    }

    /// <summary>
    /// Stops SkipEndScreen from running twice. EndScreenAnimation also sets it once it has applied
    /// experience itself, so a skip that comes late does nothing.
    /// </summary>
    private bool skip;
    /// <summary>
    /// Fills every reward row with its final amount, shows the total, applies the stored experience
    /// and does a full Account.Save.
    /// </summary>
    public void SkipEndScreen() {
        if (skip)
            return;

        skip = true;
        // This also halts any OpacityAnimation fade started from this component, not only the
        // count-up.
        StopAllCoroutines();
        for (int i = 0; i < usedEntries.Count; i++) {
            // The Video row has no entry in RewardsPerEntry, so this bound leaves it with the "0"
            // set by ShowEndScreen.
            if (i < RewardsPerEntry.Count) {
                usedEntries[i].transform.FindChild("Price").GetComponent<dfLabel>().Text = RewardsPerEntry[i].ToString();
                usedEntries[i].IsVisible = true;
            }
        }
        totalLabel.Text = "Total: ";
        totalLabel.transform.FindChild("Price").GetComponent<dfLabel>().Text = Account.instance.currentRaceDoekoez.ToString();
        totalLabel.IsVisible = true;
        AddLevelValue(expEarned);
        Account.instance.Save();
        topBar.UpdateTopBar();
        topBarSprite.IsVisible = true;
    }

    /// <summary>
    /// Rows are filled in a fixed order (Base, Time Left, Takedown, Track Time, Placement, Daily
    /// Bonus, Video), each only when its condition holds. The rows start hidden and the animation
    /// reveals them. current indexes RewardEntries directly, so the pool needs one label for every
    /// row that can appear.
    /// </summary>
    public void ShowEndScreen(RaceManager.RaceStats thisRace) {

        RaceType.Text = RaceManager.instance.currentRace.raceType.ToString();
        

        EndScreenLevel.Text = Account.instance.PlayerLevel.ToString();
        // Experience needed for the current level grows with the level. At level 3 with
        // ExpPerLevel 100 the need is 300, and 150 experience gives a fill of 0.5.
        int expPerLevel = Account.instance.PlayerLevel * Account.instance.ExpPerLevel;
        startLevel = (float)Account.instance.Experience / expPerLevel;

        LevelCircle.FillAmount = startLevel;

        usedEntries.Clear();
        RewardsPerEntry.Clear();
        int current = 0;
        int total = 0;
        
        int newReward = 0;
        if (thisRace.PlayerWon) {
            // Paid only on a win: baseReward plus RewardPerLevel for each Level.
            newReward = Account.instance.baseReward + Account.instance.RewardPerLevel * Account.instance.Level;
            RewardEntries[current].Text = "Base " + color + "Reward" + colorend;
            
            RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = newReward.ToString();
            RewardEntries[current].IsVisible = false;
            usedEntries.Add(RewardEntries[current]);
            total += newReward;
            RewardsPerEntry.Add(newReward);
            current++;
        }

        if (thisRace.TimeLeft > 0.0f) {
            // At TimeLeft 10.2 and Level 2: 10.2 * 9 = 91.8, rounded up to 92.
            newReward = Mathf.CeilToInt(thisRace.TimeLeft * (4.5f * Account.instance.Level));
            RewardEntries[current].Text = "Time Left " + color + "Reward" + colorend;
            RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = newReward.ToString();
            RewardEntries[current].IsVisible = false;
            usedEntries.Add(RewardEntries[current]);
            total += newReward;
            RewardsPerEntry.Add(newReward);
            current++;
        }

        if (thisRace.TakeDowns > 0) {
            // At 3 takedowns and Level 2: 3 * 7 = 21.
            newReward = Mathf.CeilToInt(thisRace.TakeDowns * (3.5f * Account.instance.Level));
            RewardEntries[current].Text = "Takedown " + color + "Reward" + colorend;
            RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = newReward.ToString();
            RewardEntries[current].IsVisible = false;
            usedEntries.Add(RewardEntries[current]);
            total += newReward;
            RewardsPerEntry.Add(newReward);
            current++;
        }

        if (thisRace.TrackTime > 0.0f) {
            // At 120 seconds and Level 2: 120 * 0.9 = 108.
            newReward = Mathf.CeilToInt(thisRace.TrackTime * (.45f * Account.instance.Level));
            RewardEntries[current].Text = "Track Time " + color + "Reward" + colorend;
            RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = newReward.ToString();
            RewardEntries[current].IsVisible = false;
            usedEntries.Add(RewardEntries[current]);
            total += newReward;
            RewardsPerEntry.Add(newReward);
            current++;
        }

        if (thisRace.Placement > 0) {
            // Lower placement numbers pay more. At Level 2 and placement 3: 1000 - 3 * 19 = 943.
            newReward = Mathf.CeilToInt((5 * (100 * Account.instance.Level)) - thisRace.Placement * (9.5f * Account.instance.Level));
            RewardEntries[current].Text = "Placement " + color + "Reward" + colorend;
            RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = newReward.ToString();
            RewardEntries[current].IsVisible = false;
            usedEntries.Add(RewardEntries[current]);
            total += newReward;
            RewardsPerEntry.Add(newReward);
            current++;
        }

        // A tenth of the subtotal, by integer division, times the daily reward multiplier, with 0
        // treated as 1. A subtotal of 1164 with a multiplier of 2 gives 116 * 2 = 232. The bonus
        // is added to the total before the row is made.
        int bonus = (total / 10) * (Account.instance.CurrentDailyReward == 0 ? 1 : Account.instance.CurrentDailyReward);
        total += bonus;
        if (bonus > 0) {
            RewardEntries[current].Text = "Daily Bonus " + color + "Reward" + colorend;
            RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = bonus.ToString();
            RewardEntries[current].IsVisible = false;
            usedEntries.Add(RewardEntries[current]);
            RewardsPerEntry.Add(bonus);
            current++;
        }

        // The Video row is always added, showing 0. The index is kept so UpdateDoekoez can fill it
        // after the ad.
        RewardEntries[current].Text = "Video " + color + "Reward" + colorend;
        RewardEntries[current].transform.FindChild("Price").GetComponent<dfLabel>().Text = "0";
        RewardEntries[current].IsVisible = false;
        usedEntries.Add(RewardEntries[current]);
        currentVideoRewardLabel = current;
        current++;
        

        // Hides the pool labels that this race does not use.
        for (int i = RewardEntries.Count-1; i >= current; i--) {
            RewardEntries[i].IsVisible = false;
        }
        LadderScreen.IsVisible = false;
        RewardScreen.IsVisible = true;
        StartCoroutine("OpacityAnimation", new OpacityOptions(null, EndScreen));

        topBar.BackButton.IsVisible = false;
        expEarned = thisRace.Experience;
        // EndScreenAnimation runs up to its first wait inside this call, but it reads the total
        // label's Price text only after every row, so setting that text just below is early
        // enough.
        StartCoroutine(EndScreenAnimation(usedEntries, thisRace.Experience));
        
            // The total is kept on Account; GiveDoekoez is called later when the player leaves
            // through CloseEndScreen or PressRetry.
            Account.instance.currentRaceDoekoez = total;
        

        totalLabel.Text = "Total: ";
        totalLabel.transform.FindChild("Price").GetComponent<dfLabel>().Text = Account.instance.currentRaceDoekoez.ToString();
        totalLabel.IsVisible = false;
        topBarSprite.IsVisible = true;

        // A win in a boss or gang race shows only Continue. Any other win shows Next Level and
        // Garage. A loss shows Retry and Garage.
        if (RaceManager.instance.currentRaceStats.PlayerWon) {
            RetryButton.IsVisible = false;
            if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.BossRace || RaceManager.instance.currentRace.raceType == RaceManager.RaceType.GangRace) {
                ContinueButton.IsVisible = true;
                NextLevelButton.IsVisible = false;
                BackToGarageButton.IsVisible = false;
                RetryButton.IsVisible = false;
            } else {
                //Win
                ContinueButton.IsVisible = false;
                NextLevelButton.IsVisible = true;
                BackToGarageButton.IsVisible = true;
                RetryButton.IsVisible = false;
            }
        } else {
            //Lose
            ContinueButton.IsVisible = false;
            NextLevelButton.IsVisible = false;
            BackToGarageButton.IsVisible = true;
            RetryButton.IsVisible = true;
        }
    }

    /// <summary>
    /// For each row the Price text is parsed as the target. It counts up in steps of money / 75,
    /// about 75 steps, each waiting 1 / money seconds and so at least one frame. The total row
    /// follows with a 0.75 / money wait. After that it refreshes the top bar, marks skip and
    /// applies the experience.
    /// </summary>
    private IEnumerator EndScreenAnimation(List<dfLabel> entries, int experience) {
        int money = 0;
        int amount = 0;
        float speed = 0;
        for (int i = 0; i < entries.Count; i++) {
            // The Price text is still the plain integer from ToString at this point, because
            // ItemAnimation reformats a row only after this parse.
            money = int.Parse(entries[i].transform.FindChild("Price").GetComponent<dfLabel>().Text);
            amount = money / 75;
            speed = 1 / (float)money;
            yield return StartCoroutine(ItemAnimation(entries[i], money, amount, speed));
        }
        money = int.Parse(totalLabel.transform.FindChild("Price").GetComponent<dfLabel>().Text);
        amount = money / 75;
        speed = 0.75f / money;
        yield return StartCoroutine(ItemAnimation(totalLabel, money, amount, speed));
        topBar.UpdateTopBar();
        skip = true;
        AddLevelValue(experience);
        yield return null;
    }

    /// <summary>
    /// Nothing counts when money is 0 or below 75, because then amount is 0; the label jumps
    /// straight to its final text after the loop.
    /// </summary>
    private IEnumerator ItemAnimation(dfLabel item, int money, int amount, float speed) {
        dfLabel amountLabel = item.transform.FindChild("Price").GetComponent<dfLabel>();
        item.IsVisible = true;
        amountLabel.Text = "0";
        int i = 0;
        while (i < money && money > 0 && amount > 0) {
            i += amount;
            // "C" formats with the current culture. The replacements expect a dollar style: 1500
            // becomes "$1,500.00" and then "1.500". The last step can pass money, and the
            // ConvertMoney text below replaces it.
            string cash = i.ToString("C");
            cash = cash.Replace(".00", string.Empty);
            cash = cash.Replace(",", ".");
            cash = cash.Replace("$", string.Empty);
            amountLabel.Text = cash;
            yield return new WaitForSeconds(speed);
        }
        amountLabel.Text = Account.instance.ConvertMoney(money);
        yield return new WaitForSeconds(0.4f);
    }

    /// <summary>
    /// Moves at most one level per call. Example with ExpPerLevel 100 at level 3 (needs 300)
    /// holding 250, gaining 120: 370 crosses 300, the overflow is 70, and the next level needs 400,
    /// so remainder is 0.175. The player becomes level 4 with 70 experience and gains a diamond.
    /// Without a crossing, the fill simply moves to (old + gain) / need.
    /// </summary>
    public void AddLevelValue(int experience) {
        EndScreenLevel.Text = Account.instance.PlayerLevel.ToString();
        int expPerLevel = Account.instance.PlayerLevel * Account.instance.ExpPerLevel;
        startLevel = (float)Account.instance.Experience / expPerLevel;
        if (Account.instance.Experience + experience >= expPerLevel) {
            hasLeveledUp = true;
            endLevel = 1;
            remainder = ((((float)(Account.instance.Experience + experience) - expPerLevel) / (expPerLevel + Account.instance.ExpPerLevel)));
            Account.instance.PlayerLevel++;
            Account.instance.Experience = (Account.instance.Experience + experience) - expPerLevel;
            Account.instance.Diamonds++;
        } else {
            hasLeveledUp = false;
            endLevel = (float)(Account.instance.Experience + experience) / expPerLevel;
            Account.instance.Experience += experience;
        }
        Account.instance.MiniSave();
        // Starts the tween from the old fill; when a level was gained it runs to a full circle.
        AddLevelValueAnimation(startLevel, endLevel);
    }

    public void ContinueLevelValueAnimation() {
        // Fills the circle from empty up to the carried-over part of the new level.
        AddLevelValueAnimation(0, remainder);
    }

    public void AddLevelValueAnimation(float start, float end) {
        LevelAmount.StartValue = start;
        LevelAmount.EndValue = end;
        // Duration grows with the distance covered: 0.5 to 1 takes 1.75 seconds, and a full circle
        // takes 3.5.
        LevelAmount.Length = (end-start)*3.5f;
        LevelAmount.Play();
    }

    /// <summary>
    /// Plays the level-up effect once when AddLevelValue crossed a level and clears the flag, so a
    /// later call only refreshes the top bar.
    /// </summary>
    public void ContinueLevelValue() {
        if (hasLeveledUp) {
            LevelUp();
            hasLeveledUp = false;
        } else {
            topBar.UpdateTopBar();
        }
    }

    public void LevelUp() {
        // The first tween grows to the level circle's own size, and its control is shown before it
        // plays.
        LevelAnimation1.EndValue = LevelCircle.Size;
        LevelAnimation1.GetComponent<dfControl>().IsVisible = true;
        LevelAnimation1.Play();
        LevelAnimation2.Play();
    }

    public void ContinueLevelUp() {
        // PlayerLevel was already raised in AddLevelValue, so this shows the new level.
        EndScreenLevel.Text = Account.instance.PlayerLevel.ToString();
        topBar.UpdateTopBar();
    }

    /// <summary>
    /// Doubles the stored race earnings, hides the ad button and its animation, and replays the
    /// Video row and the total.
    /// </summary>
    public void UpdateDoekoez() {
        Account.instance.currentRaceDoekoez *= 2;
        topBar.UpdateTopBar();
        VideoAdButton.IsVisible = false;
        VideoAdAnimation.IsVisible = false;
        RewardEntries[currentVideoRewardLabel].Text = "Video Bonus: ";
        StartCoroutine(updateDoekoez());
    }

    private IEnumerator updateDoekoez() {
        // Half of the doubled total is the amount before doubling: 1396 becomes 2792, the Video
        // row counts to 1396 and the total counts to 2792.
        int money = Account.instance.currentRaceDoekoez/2;
        int amount = money / 75;
        float speed = 0.75f / money;
        yield return StartCoroutine(ItemAnimation(RewardEntries[currentVideoRewardLabel], money, amount, speed));

        money = Account.instance.currentRaceDoekoez;
        amount = money / 75;
        speed = 0.75f / money;
        yield return StartCoroutine(ItemAnimation(totalLabel, money, amount, speed));
        yield return null;
    }

    /// <summary>
    /// Sets the mute icons from the settings and mutes the audio sources. Every source except Music
    /// is skipped when it is null.
    /// </summary>
    public void SetSounds() {
        MuteMusic.IsVisible = Account.instance.settings.muteMusic;
        UnMuteMusic.IsVisible = !Account.instance.settings.muteMusic;
        MuteSound.IsVisible = Account.instance.settings.muteSound;
        UnMuteSound.IsVisible = !Account.instance.settings.muteSound;
        GameManager.instance.Music.mute = Account.instance.settings.muteMusic;
        if (GameManager.instance.Crash != null)
            GameManager.instance.Crash.mute = Account.instance.settings.muteSound;
        if (GameManager.instance.Button != null)
            GameManager.instance.Button.mute = Account.instance.settings.muteSound;
        if (GameManager.instance.engineAudio != null) {
            GameManager.instance.engineAudio.mute = Account.instance.settings.muteSound;
        }
        if (GameManager.instance.skidAudio != null) {
            GameManager.instance.skidAudio.mute = Account.instance.settings.muteSound;
        }
        if (GameManager.instance.crashAudio != null) {
            GameManager.instance.crashAudio.mute = Account.instance.settings.muteSound;
        }
        Account.instance.MiniSave();
    }

    /// <summary>
    /// Shows the check box and the on-screen controls that match the choice; buttons and tilt never
    /// show together.
    /// </summary>
    public void SetControls() {
        UseControlsBox.IsVisible = Account.instance.settings.useControls;
        UseTiltBox.IsVisible = !Account.instance.settings.useControls;
        ArrowControls.IsVisible = Account.instance.settings.useControls;
        TiltControls.IsVisible = !Account.instance.settings.useControls;

        Account.instance.MiniSave();
    }

    public void SwitchMuteMusic() {
        Account.instance.settings.muteMusic = !Account.instance.settings.muteMusic;
        SetSounds();
    }

    public void SwitchMuteSound() {
        Account.instance.settings.muteSound = !Account.instance.settings.muteSound;
        SetSounds();
    }

    public void SwitchUseControls() {
        Account.instance.settings.useControls = !Account.instance.settings.useControls;
        SetControls();
    }

    public void PlayButtonSound() {
        buttonSound.Play();
    }

    /// <summary>
    /// Gives a label such as "2/8" with the placement tinted.
    /// </summary>
    public void UpdatePlacement(int placement, int max) {
        Placement.Text = color + placement + colorend + "/" + max;
    }

    public void UpdatePercentageLabel(string text) {
        PercentageOfTrack.Text = color + text + colorend + " %";
    }

    public void UpdatePercentageTrack(int index, int end) {
        // end must be nonzero.
        int percentage = index * 100 / end;
        PercentageOfTrack.Text = color + percentage + colorend + " %";
    }

    public void UpdateSpeed() {
            Speed.Text = Mathf.Round(GameManager.instance.playerController.Speed).ToString();
    }

    public void OpenStartRace() {
    }

    /// <summary>
    /// Resumes time, starts the countdown if the race is in warmup, and shows the time bar for
    /// takedown and catch-the-criminal races. Only the TimeBar line belongs to that if; the FuelBar
    /// is hidden for every race type.
    /// </summary>
    public void CloseStartRace() {
        Interface.IsVisible = true;

        Time.timeScale = 1;
        if (RaceManager.instance.RaceWarmup)
            RaceManager.instance.CountDown();
        if (RaceManager.instance.currentRace.raceType == RaceManager.RaceType.TakedownRace || RaceManager.instance.currentRace.raceType == RaceManager.RaceType.TutorialCatchTheCriminal)
            TimeBar.IsVisible = true;
        
            FuelBar.IsVisible = false;
    }

    public void ShareToFacebook() {
        GameManager.instance.ShareToFacebook();
    }

    public void Unstuck() {
        GameManager.instance.ResetCarPosition();
        ClosePause();
    }

    public void UpdateNitroBar() {
        float missingNitro = (GameManager.instance.maxNitro - GameManager.instance.CurrentCar.Nitro);
        // The fill is the nitro left over the maximum: 40 of 100 gives 1 - 60 / 100 = 0.4.
        NitroTilt.FillAmount = 1 - missingNitro / GameManager.instance.maxNitro;
        NitroArrow.FillAmount = 1 - missingNitro / GameManager.instance.maxNitro;
    }

    /// <summary>
    /// Sets up the career ladder, fades from the reward screen to the ladder, fills the stars, and
    /// picks the next mode from the career level.
    /// </summary>
    public void Continue() {
        ladder.SetLadder(Account.instance.LevelCareer);
        StartCoroutine("OpacityAnimation", new OpacityOptions(RewardScreen, LadderScreen));
        int ladderType = 0;
        if (Account.instance.LevelCareer == 1)
            ladderType = 0;
        else if (Account.instance.LevelCareer > 0)
            ladderType = (Account.instance.LevelCareer - 1) % 4;
        else
            ladderType = (Account.instance.LevelCareer) % 4;
        // Each star holds one unit of clamp(starsLeft - i, 0, 1). With MaxLevel 20 and LevelCareer
        // 8, step is 4 and starsLeft is 1.6, so the stars get 1, 0.6, 0, 0, 0.
        int step = Account.instance.MaxLevel / 5;
        float starsLeft = step * ((float)Account.instance.LevelCareer / Account.instance.MaxLevel) ;
        for (int i = 0; i < 5; i++) {
            Stars[i].Value = Mathf.Clamp(starsLeft, 0, 1);
            starsLeft--;
        }
        // Uses LevelCareer here, while ShowEndScreen's base reward uses Level.
        int reward = Account.instance.baseReward + Account.instance.RewardPerLevel * Account.instance.LevelCareer;
        ModeReward.Text = Account.instance.ConvertMoney(reward);

        if (ladderType < 3) {
            Account.instance.gameState = Account.GameState.GangRace;
        } else if (ladderType == 3) {
            Account.instance.gameState = Account.GameState.BossRace;
        }
        ModeLevel.Text = "Level: [color #ffcc00]" + Account.instance.LevelCareer + "[/color]";

        // Integer division puts every four career levels in one group: levels 1 to 4 show portrait
        // 0, and 5 to 8 show portrait 1.
        GangPortraits[Mathf.FloorToInt((Account.instance.LevelCareer - 1) / 4)].IsVisible = true;
    }

    public void NextLevel() {
        // Before a boss race, shows the tutorial container and fades in the boss line for the same
        // group of four levels; other modes start right away through PressRetry.
        if (Account.instance.gameState == Account.GameState.BossRace) {
            TutorialManager.instance.GameTutorialContainer.IsVisible = true;
            int type = Mathf.FloorToInt((Account.instance.LevelCareer - 1) / 4);
            StartCoroutine("OpacityAnimation", new OpacityOptions(null, BossSmackTalk[type]));
        } else {
            PressRetry();
        }
    }

    public void CloseEndScreen() {
        // Pays out the stored race earnings before leaving.
        Account.instance.GiveDoekoez();
        GameManager.instance.Quit();
    }

    public void PressRetry() {
        // The earnings are paid whether or not the retry can go ahead. With no fuel left, the fuel
        // shop prompt opens instead.
        Account.instance.GiveDoekoez();
        if (Account.instance.Fuel > 0) {
            Retry();
        } else {
            OpenGoToShopForFuel();
        }
    }

    public void Retry() {
        GameManager.instance.Retry();
    }

    public void QuitGameConfirm() {
        QuitGameConfirmScreen.IsVisible = true;
    }

    public void CloseQuitGameConfirm() {
        QuitGameConfirmScreen.IsVisible = false;
    }

    public void QuitGame()
    {
        // Does a full save before the application exits.
        Account.instance.Save();
        Application.Quit();
    }

    public void QuitConfirm() {
        QuitConfirmScreen.IsVisible = true;
    }

    public void CloseQuitConfirm() {
        QuitConfirmScreen.IsVisible = false;
    }

    public void Quit() {
        GameManager.instance.Quit();
        PauseScreen.IsVisible = false;
        QuitConfirmScreen.IsVisible = false;
    }

    public void CloseObjectivesList() {
        // When the pause menu is showing, closing the list resumes the race. Otherwise it shows
        // the HUD, removes the blur and starts the run.
        if (PauseScreen.IsVisible) {
            ClosePause();
        } else {
            Interface.IsVisible = true;
            blur.enabled = false;
            GameManager.instance.StartRun();
        }
    }

    public void EndRun() {

    }

    public void ShowOptions() {
        PauseOptions.IsVisible = true;
        PauseGameDescription.IsVisible = false;
    }

    public void OpenPause() {
        OpenPause(false, true);
    }

    /// <summary>
    /// When called from Escape with the menu already open, it closes the menu instead. Opening
    /// freezes time, blurs the view and turns the audio listener off. The settings widgets are
    /// refreshed, and those calls also MiniSave.
    /// </summary>
    public void OpenPause(bool withGarage, bool openedWithEscape) {
        if (PauseScreen.IsVisible && openedWithEscape) {
            ClosePause();
            return;
        }

            PauseScreen.IsVisible = true;
        PauseOptions.IsVisible = false;
        PauseGameDescription.IsVisible = true;
        Interface.IsVisible = false;
        SetControls();
        SetSounds();
        topBar.UpdateTopBar();
        topBarSprite.IsVisible = true;
        
        Time.timeScale = 0;
        blur.enabled = true;
        audioListener.enabled = false;
    }

    public void ClosePause() {
        PauseScreen.IsVisible = false;
        topBarSprite.IsVisible = false;
        // Undoes each step of OpenPause.
        Time.timeScale = 1;
        blur.enabled = false;
        Interface.IsVisible = true;
        audioListener.enabled = true;
        // The first close before the game has started marks it started and pushes the player's
        // rigidbody forward with a force of 250000.
        if (!GameManager.instance.gameStarted) {
            GameManager.instance.gameStarted = true;
            GameManager.instance.playerRigidbody.AddForce(GameManager.instance.Player.transform.forward * 250000);
        }
            
    }

    public void CloseLicenseUpgrade() {
        LicenseUpgradeWindow.IsVisible = false;
    }

    public void OpenGoToShop() {
        GoToShop.IsVisible = true;
    }

    public void OpenGoToShopForFuel() {
        GoToShopForFuel.IsVisible = true;
    }

    public void CloseGoToShop() {
        GoToShop.IsVisible = false;
    }

    public void CloseGoToShopForFuel() {
        GoToShopForFuel.IsVisible = false;
    }

    public void CloseShop() {
        // Clears shopOpen but leaves currentPopUpWindow as it was.
        ShopRefillGas.IsVisible = false;
        shopOpen = false;
    }

    public void OpenShop() {
        // With the shop already open, only a visible refill panel is switched, at once and without
        // a fade, to the money page.
        if (shopOpen) {
            if (ShopRefillGas.IsVisible) {
                GoToShop.IsVisible = false;
                ShopRefillGas.IsVisible = false;
                ShopBuyMoney.IsVisible = true;
                currentPopUpWindow = ShopBuyMoney;
            }
        } else {
            // GoToShop is hidden here, so the check below finds it hidden and ShopBuyMoney fades
            // in with no panel fading out.
            GoToShop.IsVisible = false;
            GoToShopForFuel.IsVisible = false;
            ShopBuyCoins.IsVisible = false;

            if (GoToShop.IsVisible)
                StartCoroutine("OpacityAnimation", new OpacityOptions(GoToShop, ShopBuyMoney));
            else
                StartCoroutine("OpacityAnimation", new OpacityOptions(null, ShopBuyMoney));

            currentPopUpWindow = ShopBuyMoney;
            topBar.UpdateTopBar();
            topBarSprite.IsVisible = true;
            shopOpen = true;
        }
    }

    /// <summary>
    /// Switches between the money and coin panels, opening each on its first page.
    /// </summary>
    public void SwitchCurrency() {
        if (ShopBuyMoney.IsVisible) {
            ShopBuyMoney.IsVisible = false;
            ShopBuyCoins.IsVisible = true;
            ShopCoinsPage1.IsVisible = true;
            ShopCoinsPage2.IsVisible = false;
            currentPopUpWindow = ShopBuyCoins;
        } else {
            ShopBuyMoney.IsVisible = true;
            ShopBuyCoins.IsVisible = false;
            ShopMoneyPage1.IsVisible = true;
            ShopMoneyPage2.IsVisible = false;
            currentPopUpWindow = ShopBuyMoney;
        }
    }

    public void SwitchCoinsPage() {
        if (ShopCoinsPage1.IsVisible) {
            ShopCoinsPage1.IsVisible = false;
            ShopCoinsPage2.IsVisible = true;
        } else {
            ShopCoinsPage1.IsVisible = true;
            ShopCoinsPage2.IsVisible = false;
        }
    }

    public void SwitchMoneyPage() {
        if (ShopMoneyPage1.IsVisible) {
            ShopMoneyPage1.IsVisible = false;
            ShopMoneyPage2.IsVisible = true;
        } else {
            ShopMoneyPage1.IsVisible = true;
            ShopMoneyPage2.IsVisible = false;
        }
    }

    public void OpenBuyCoins() {
        // Cross-fades from whichever shop panel is showing. If the coin panel itself is showing,
        // it only fades out, but it is still recorded as the current pop-up.
        if (ShopRefillGas.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopRefillGas, ShopBuyCoins));
        else if (ShopBuyMoney.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopBuyMoney, ShopBuyCoins));
        else if (ShopBuyCoins.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopBuyCoins, null));
        else
            StartCoroutine("OpacityAnimation", new OpacityOptions(null, ShopBuyCoins));
        currentPopUpWindow = ShopBuyCoins;

        shopOpen = true;
    }

    public void OpenBuyMoney() {
        // Same cross-fade as OpenBuyCoins, but it also starts from the GoToShop prompt when that
        // is showing.
        if (GoToShop.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(GoToShop, ShopBuyMoney));
        else if (ShopRefillGas.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopRefillGas, ShopBuyMoney));
        else if (ShopBuyCoins.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopBuyCoins, ShopBuyMoney));
        else if (ShopBuyMoney.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopBuyMoney, null));
        else
            StartCoroutine("OpacityAnimation", new OpacityOptions(null, ShopBuyMoney));
        currentPopUpWindow = ShopBuyMoney;

        shopOpen = true;
    }

    public void OpenRefillGas() {
        if (GoToShopForFuel.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(GoToShopForFuel, ShopRefillGas));
        else if (ShopBuyMoney.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopBuyMoney, ShopRefillGas));
        else if (ShopBuyCoins.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopBuyCoins, ShopRefillGas));
        else if (ShopRefillGas.IsVisible)
            StartCoroutine("OpacityAnimation", new OpacityOptions(ShopRefillGas, null));
        else
            StartCoroutine("OpacityAnimation", new OpacityOptions(null, ShopRefillGas));
        // The fuel price is read from Account each time the panel opens.
        FuelPrice.Text = Account.instance.ConvertMoney(Account.instance.GetFuelPrice());
        currentPopUpWindow = ShopRefillGas;

        shopOpen = true;
    }

    public void ThrottlePressed() {
        // During the race, gas also releases the handbrake. During warmup it only records that the
        // button is held.
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup) {
            GameManager.instance.playerController.mobileHandbrake = false;
            GasInput = 1;
        } else if (RaceManager.instance.RaceWarmup) {
            GasButtonInWarmupPressed = true;
        }
    }

    public void ThrottleReleased() {
        // Gas is cut only below 50 speed. Released at 50 or more, GasInput stays at 1 until
        // BrakePressed clears it.
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup && GameManager.instance.playerController.Speed < 50) {
            GasInput = 0;
        }
        GasButtonInWarmupPressed = false;
    }

    public void HandbrakePressed() {
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup) {
            GameManager.instance.playerController.mobileHandbrake = true;
        }
    }

    public void HandbrakeReleased() {
    }

    public void BrakePressed() {
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup) {
            GameManager.instance.playerController.mobileHandbrake = false;
            // Braking also cancels gas, so the throttle in MobileControlling becomes -1.
            BrakeInput = 1;
            GasInput = 0;
        }
    }

    public void BrakeReleased() {
        if (GameManager.instance.gameStarted) {
            BrakeInput = 0;
        }
    }

    public void NitroPressed() {
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup) {
            GameManager.instance.playerController.mobileHandbrake = false;
            // Nitro also holds full gas and releases the handbrake.
            GasInput = 1;
            GameManager.instance.BoostNitro();
        } else if (RaceManager.instance.RaceWarmup) {
            NitroButtonInWarmupPressed = true;
        }
    }

    public void NitroReleased() {
        // Nitro is stopped on every release, whatever the race state.
        GameManager.instance.StopNitro();
        NitroButtonInWarmupPressed = false;
    }

    public void LeftPressed() {
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup) {
            LeftInput = 1;
        }
    }

    public void LeftReleased() {
        // Releases zero the input whenever the game has started, warmup included, while presses
        // count only after warmup.
        if (GameManager.instance.gameStarted) {
            LeftInput = 0;
        } 
    }

    public void RightPressed() {
        if (GameManager.instance.gameStarted && !RaceManager.instance.RaceWarmup) {
            RightInput = 1;
        } 
    }

    public void RightReleased() {
        if (GameManager.instance.gameStarted) {
            RightInput = 0;
        }
    }

    /// <summary>
    /// Fades the from panel out, then the to panel in; either may be null. The step is fixed at the
    /// start from one frame's unscaled delta, so each fade lasts about 0.3 seconds at a steady
    /// frame rate. WaitForEndOfFrame lets it run while timeScale is 0.
    /// </summary>
    private IEnumerator OpacityAnimation(OpacityOptions parameters) {
        dfControl from = parameters.from;
        dfControl to = parameters.to;
        float speed = Time.unscaledDeltaTime / 0.3f;

        if (from != null) {
            from.IsVisible = true;
            from.Opacity = 1;
            while (from.Opacity >= 0.01f) {
                from.Opacity -= speed;
                yield return new WaitForEndOfFrame();
            }
            from.IsVisible = false;
            // Opacity goes back to 1 after hiding, so the panel looks normal the next time it is
            // shown directly.
            from.Opacity = 1;
        }

        if (to != null) {
            to.Opacity = 0;
            to.IsVisible = true;
            while (to.Opacity <= 0.99f) {
                to.Opacity += speed;
                yield return new WaitForEndOfFrame();
            }
            // The loop stops just above 0.99, so the opacity is set to exactly 1.
            to.Opacity = 1;
        }

        yield return null;
    }

    /// <summary>
    /// Carries both panels in one object, because StartCoroutine called with a method name passes
    /// only one argument.
    /// </summary>
    public class OpacityOptions {
        public dfControl from, to;

        public OpacityOptions(dfControl _from, dfControl _to) {
            from = _from;
            to = _to;
        }
    }
}
