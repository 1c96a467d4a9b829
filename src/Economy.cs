/*
 * Keeps the player's cash, diamonds, lives, XP and a daily delivery in static fields, so any code
 * can read and change them through static methods. Every change is also written to StorageUtil
 * under "eco." keys. Start loads the saved values and both timer deadlines, so the static getters
 * return zero until an Economy has started in the scene. Each frame, Update drives two UTC
 * countdowns: one adds a life every hour up to the cap of three, and the other makes a delivery
 * ready after 24 hours. The delivery countdown then stays stopped until ClaimDelivery restarts it.
 */
using System;
using UnityEngine;

public class Economy : MonoBehaviour {
    /// <summary>
    /// XP needed per level; AddXp subtracts it once for each level gained, and GetXpPercentage
    /// divides by it.
    /// </summary>
    public const int XP_LEVEL = 100;

    public Sprite spriteCash;
    public Sprite spriteDiamonds;
    public Color colorCash;
    public Color colorDiamonds;

    protected static int _cash;
    protected static int _diamonds;
    protected static int _xp;
    protected static int _xpLevel;

    protected static int _lives;
    protected static float _timeForNewLive = 3600; // 1 hour
    /// <summary>
    /// UTC moment the next life is due; it only has meaning while _timerOn is true, and SaveTimer
    /// persists it.
    /// </summary>
    protected static DateTime _timeToUnlock;
    protected static Boolean _timerOn;

    protected static float _timeForNewDelivery = (60*60)*24f; // 24 hours
    /// <summary>
    /// Delivery countdown state, kept and persisted the same way as the lives timer.
    /// </summary>
    protected static DateTime _timeToDelivery;
    protected static Boolean _timeDeliveryrOn;

    // Use this for initialization
    void Start() {
        // Defaults apply only when no value has been saved yet, e.g. a first launch starts with
        // 50000 cash and 3 lives.
        _cash = StorageUtil.GetValueInt("eco.cash", 50000);
        _diamonds = StorageUtil.GetValueInt("eco.diamonds", 10);
        _lives = StorageUtil.GetValueInt("eco.lives", 3);
        _xp = StorageUtil.GetValueInt("eco.xp", 20);
        _xpLevel = StorageUtil.GetValueInt("eco.xplevel", 0);

        // Restores deadlines saved earlier, so time that passed while the game was closed counts
        // when Update next runs.
        LoadTimer();
        LoadDeliveryTimer();
    }

    void Update() {
        UpdateLives();
        UpdateDelivery();
    }

    /// <summary>
    /// Each call grants at most one life. The next deadline is chained from the old one rather than
    /// from now, so offline time is caught up over consecutive frames. Example: with 0 lives and a
    /// deadline 2.5 hours past, three frames each add a life (the new deadlines are then 1.5 h and
    /// 0.5 h past), and the third frame reaches the cap and stops the timer.
    /// </summary>
    protected void UpdateLives() {
        if (_timerOn) {
            if (DateTime.UtcNow.CompareTo(_timeToUnlock) >= 0) {
                AddLives(1);

                FireOnLiveRegen();

                if (GetLives() < GetMaxLives()) {
                    // START NEW REGEN TIMER
                    _timeToUnlock = _timeToUnlock.AddSeconds(GetLiveRegenTotalTime());
                    SaveTimer();
                } else { // Max lives reached, stop timer
                    _timerOn = false;
                    SaveTimer();
                }
            }
        } else {
            // Covers a count below the cap with no running timer, e.g. a saved count below three
            // with no saved deadline.
            if (!HasMaxLives()) { // No timer running, restart one
                StartNewLiveTimer();
            }
        }
    }

    /// <summary>
    /// When the deadline passes, the stored counters are updated and the timer stops. No new
    /// countdown starts while HasDeliveryReady is true, so the next 24 hours begin only at
    /// ClaimDelivery.
    /// </summary>
    protected void UpdateDelivery() {
        if (_timeDeliveryrOn) {
            if (DateTime.UtcNow.CompareTo(_timeToDelivery) >= 0) {
                // Reads delivery-count, writes that value plus one to delivery-ready, and the next
                // line copies it back, e.g. a count of 2 leaves both keys at 3.
                StorageUtil.SetValueInt("eco.delivery-ready", StorageUtil.GetValueInt("eco.delivery-count", 0) + 1);
                StorageUtil.SetValueInt("eco.delivery-count", StorageUtil.GetValueInt("eco.delivery-ready", 0));

                FireOnDelivery();

                _timeDeliveryrOn = false;
                SaveDeliveryTimer();
            }
        } else {
            if (!HasDeliveryReady()) {
                StartDeliveryTimer();
            }
        }
    }

    #region DELIVERY
    /// <summary>
    /// Clears the ready flag and forces a fresh 24-hour countdown even if one is running.
    /// </summary>
    public static void ClaimDelivery() {
        StorageUtil.SetValueInt("eco.delivery-ready", 0);

        StartDeliveryTimer(true);
    }

    public static int GetDeliveryCount() {
        return StorageUtil.GetValueInt("eco.delivery-count", 0);
    }

    public static Boolean HasDeliveryReady() {
        return StorageUtil.GetValueInt("eco.delivery-ready", 0) > 0;
    }
    #endregion

    #region CASH
    public static int GetCash() {
        return _cash;
    }

    public static void AddCash(int cash) {
        _cash += cash;

        StorageUtil.SetValueInt("eco.cash", _cash);
    }

    /// <summary>
    /// Clamps at zero rather than failing, so CanSpendCash has to be checked first where an
    /// unaffordable purchase must be refused.
    /// </summary>
    public static void SpendCash(int cash) {
        _cash -= cash;
        if (_cash < 0) _cash = 0;

        StorageUtil.SetValueInt("eco.cash", _cash);
    }

    public static Boolean CanSpendCash(int cash) {
        return cash <= _cash;
    }
    #endregion

    #region DIAMONDS
    public static int GetDiamonds() {
        return _diamonds;
    }

    public static void AddDiamonds(int dmd) {
        _diamonds += dmd;
        StorageUtil.SetValueInt("eco.diamonds", _diamonds);
    }

    /// <summary>
    /// Clamps at zero the same way SpendCash does.
    /// </summary>
    public static void SpendDiamonds(int dmd) {
        _diamonds -= dmd;
        if (_diamonds < 0) _diamonds = 0;
        StorageUtil.SetValueInt("eco.diamonds", _diamonds);
    }

    public static Boolean CanSpendDiamonds(int dmd) {
        return dmd <= _diamonds;
    }
    #endregion

    #region LIVES
    public static int GetLives() {
        return _lives;
    }

    public static int GetMaxLives() {
        return 3;
    }

    /// <summary>
    /// Uses exact equality; AddLives clamps at GetMaxLives, so lives changed through this class
    /// never exceed it.
    /// </summary>
    public static Boolean HasMaxLives() {
        return GetLives() == GetMaxLives();
    }

    public static float GetLiveRegenTotalTime() {
        return _timeForNewLive;
    }

    /// <summary>
    /// Clamps to the maximum, e.g. 2 lives plus 5 gives 3.
    /// </summary>
    public static void AddLives(int lives) {
        _lives += lives;

        if (_lives > GetMaxLives()) {
            _lives = GetMaxLives();
        }

        StorageUtil.SetValueInt("eco.lives", _lives);
    }

    /// <summary>
    /// Clamps at zero, then starts the regen countdown only if none is running, so an earlier
    /// deadline is kept.
    /// </summary>
    public static void TakeLives(int lives = 1) {
        _lives -= lives;

        if (_lives < 0) {
            _lives = 0;
        }

        StorageUtil.SetValueInt("eco.lives", _lives);

        StartNewLiveTimer();
    }

    /// <summary>
    /// Formats the time to the next life as HH:MM:SS with zero padding, e.g. 0 h 5 min 7 s gives
    /// "00:05:07". Days are left out, and a passed deadline reads "00:00:00".
    /// </summary>
    public static String GetLiveRegenRamainingString() {
        int days;
        int hours;
        int minutes;
        int seconds;

        GetNewLiveTimeLeft(out days, out hours, out minutes, out seconds);

        String sSeconds = ":" + (seconds<10?"0":String.Empty);
        String sMinutes = ":" + (minutes<10?"0":String.Empty);
        String sHours = String.Empty + (hours<10?"0":String.Empty);

        String r = sHours + hours + sMinutes + minutes + sSeconds + seconds;

        return r;
    }

    public static Boolean CanTakeLives(int lives = 1) {
        return lives <= _lives;
    }
    #endregion

    #region XP
    public static int GetXpLevel() {
        return _xpLevel;
    }

    public static int GetXp() {
        return _xp;
    }

    /// <summary>
    /// Fraction of the way to the next level, e.g. 20 XP gives 0.2; AddXp leaves _xp below
    /// XP_LEVEL.
    /// </summary>
    public static float GetXpPercentage() {
        float xp = _xp;
        float level = XP_LEVEL;

        return xp / level;
    }

    /// <summary>
    /// Loops so that one large award can raise several levels, firing once per level. Example: 90
    /// XP plus 230 passes through 320, 220 and 120, and ends at 20 XP with three levels gained.
    /// </summary>
    public static void AddXp(int xp) {
        _xp += xp;
        StorageUtil.SetValueInt("eco.xp", _xp);

        // Upgrade Level?
        while (_xp >= XP_LEVEL) {
            _xp -= XP_LEVEL;
            StorageUtil.SetValueInt("eco.xp", _xp);

            _xpLevel++;
            StorageUtil.SetValueInt("eco.xplevel", _xpLevel);

            FireOnLevelUp();
        }
    }
    #endregion

    #region TIMER
    /// <summary>
    /// Same HH:MM:SS format as the lives string, with days dropped.
    /// </summary>
    public static String GetDeliveryRamainingString() {
        int days;
        int hours;
        int minutes;
        int seconds;

        GetDeliveryTimeLeft(out days, out hours, out minutes, out seconds);

        String sSeconds = ":" + (seconds < 10 ? "0" : String.Empty);
        String sMinutes = ":" + (minutes < 10 ? "0" : String.Empty);
        String sHours = String.Empty + (hours < 10 ? "0" : String.Empty);
       
        String r = sHours + hours + sMinutes + minutes + sSeconds + seconds;

        return r;
    }

    // Lives
    public static void GetNewLiveTimeLeft(out int days, out int hours, out int minutes, out int seconds) {
        // Each component is clamped separately, so a passed deadline gives all zeros instead of
        // negative parts.
        TimeSpan t = _timeToUnlock - DateTime.UtcNow;

        days = Math.Max(0, t.Days);
        hours = Math.Max(0, t.Hours);
        minutes = Math.Max(0, t.Minutes);
        seconds = Math.Max(0, t.Seconds);
    }

    /// <summary>
    /// Without forceReset, a running countdown keeps its deadline.
    /// </summary>
    static void StartNewLiveTimer(Boolean forceReset = false) {
        if (!_timerOn || forceReset) {
            _timeToUnlock = DateTime.UtcNow.AddSeconds(GetLiveRegenTotalTime());
            _timerOn = true; // Start the timer

            SaveTimer();
        }

        Debug.Log(_timeToUnlock.ToString());
    }

    /// <summary>
    /// The deadline is stored as text, which LoadTimer reads back with DateTime.Parse; an empty
    /// string marks that no timer is running.
    /// </summary>
    static void SaveTimer() {
        if (_timerOn) {
            StorageUtil.SetValue("eco.lives-timer", _timeToUnlock.ToString());
        } else {
            StorageUtil.SetValue("eco.lives-timer", String.Empty); // remove
        }
    }

    static void LoadTimer() {
        String timer = StorageUtil.GetValue("eco.lives-timer", String.Empty);

        if (string.IsNullOrEmpty(timer)) {
            _timerOn = false;
        } else {
            _timeToUnlock = DateTime.Parse(timer);
            _timerOn = true;

            Debug.Log("Timer resume... "+_timeToUnlock);
        }
    }

    // Delivery
    public static void GetDeliveryTimeLeft(out int days, out int hours, out int minutes, out int seconds) {
        TimeSpan t = _timeToDelivery - DateTime.UtcNow;

        days = Math.Max(0, t.Days);
        hours = Math.Max(0, t.Hours);
        minutes = Math.Max(0, t.Minutes);
        seconds = Math.Max(0, t.Seconds);
    }

    /// <summary>
    /// Without forceReset, a running countdown is left alone; ClaimDelivery passes true to restart
    /// it.
    /// </summary>
    static void StartDeliveryTimer(Boolean forceReset = false) {
        if (!_timeDeliveryrOn || forceReset) {
            _timeToDelivery = DateTime.UtcNow.AddSeconds(_timeForNewDelivery);
            _timeDeliveryrOn = true; // Start the timer

            SaveDeliveryTimer();
        }
    }

    static void SaveDeliveryTimer() {
        if (_timeDeliveryrOn) {
            StorageUtil.SetValue("eco.delivery-timer", _timeToDelivery.ToString());
        } else {
            StorageUtil.SetValue("eco.delivery-timer", String.Empty); // remove
        }
    }

    static void LoadDeliveryTimer() {
        String timer = StorageUtil.GetValue("eco.delivery-timer", String.Empty);

        if (string.IsNullOrEmpty(timer)) {
            _timeDeliveryrOn = false;
        } else {
            _timeToDelivery = DateTime.Parse(timer);
            _timeDeliveryrOn = true;
        }
    }
    #endregion

    #region AUX
    /// <summary>
    /// Shows the level-up panel only if a UiLevelUp exists in the loaded scene; otherwise the level
    /// still rises without any display.
    /// </summary>
    protected static void FireOnLevelUp() {
        UiLevelUp ui = FindObjectOfType<UiLevelUp>();
        if (ui) ui.ShowLevelUpUI();
    }

    protected static void FireOnLiveRegen() {
        Debug.Log("ON LIVE REGEN");
    }

    protected static void FireOnDelivery() {
        Debug.Log("ON DELIVERY");
    }
    #endregion
}
