/*
 * Runs one race at a time on a randomly chosen Race from the scene. StartRaceManager picks the
 * race. StartRace then calls CreateRace, and ConstructRoute lays out the blocks, the finish and
 * the waypoint progress markers before opponents spawn for the race type. An intro camera
 * animation ends in EndRaceAnimation, which sets RaceStarted. While a race runs, FixedUpdate
 * refreshes the arrow, percentage and placement HUD, and Marked Man style races keep spawning and
 * culling traffic around the player. EndRace shows a result message, then EndRaceLogic records the
 * outcome, account counters and analytics and saves, while ClearRace resets the state for the next
 * race.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Reached through the static instance field, which is assigned in StartRaceManager rather than in
/// a Unity lifecycle method.
/// </summary>
public class RaceManager : MonoBehaviour {
    /// <summary>
    /// Set only by StartRaceManager, so anything reading RaceManager.instance (SpawnAI reads
    /// instance.navigationTarget) depends on that call having run.
    /// </summary>
    public static RaceManager instance;

    /// <summary>
    /// Race objects placed in the scene; StartRaceManager deactivates every one and then
    /// reactivates a single random pick.
    /// </summary>
    public List<Race> Races = new List<Race>();
    public List<string> RaceDescriptions = new List<string>();

    /// <summary>
    /// Prefabs for the traffic that SpawnAI places behind the player in MarkedMan and
    /// TutorialPrisonerTransport races.
    /// </summary>
    public List<Transform> AIPool = new List<Transform>();
    public List<GameObject> BlockObjects = new List<GameObject>();

    /// <summary>
    /// Set to null by ClearRace, which is why FixedUpdate checks it before reading raceType.
    /// </summary>
    public Race currentRace;
    public int currentIndex = -1;
    /// <summary>
    /// Gates UpdateLogic and UpdateArrow; set true by EndRaceAnimation and by the countDown
    /// coroutine.
    /// </summary>
    public bool RaceStarted;
    public bool RaceWarmup;

    public int BlockSize = 150;
    /// <summary>
    /// Seconds between traffic checks in UpdateLogic; lastTime starts at -100 so the first check
    /// runs at once.
    /// </summary>
    private float checkTime = 1;
    private float lastTime = -100;

    public RaceStats currentRaceStats;
    public bool endRace;

    /// <summary>
    /// Kept equal to the AIsInScene count by SpawnAI, CheckAIPositioning and RemoveAllAI, and
    /// compared against density, the traffic cap of 4.
    /// </summary>
    private int AIsPresent;
    private float density = 4;

    private List<Transform> AIsInScene = new List<Transform>();

    /// <summary>
    /// True while a SpawnAIs coroutine runs, so CheckAI cannot start a second one.
    /// </summary>
    private bool spawningAI;

    /// <summary>
    /// Round-robin cursor into AIsInScene; CheckAIPositioning tests one car per call and then
    /// advances it.
    /// </summary>
    private int checkIndex;

    public Transform navigationTarget;

    /// <summary>
    /// The finish BrakeZone flagged by ConstructRoute; ClearRace clears the flag again.
    /// </summary>
    private BrakeZone currentFinish;

    /// <summary>
    /// Index into currentRace.Waypoints of the waypoint the HUD arrow points at, advanced by
    /// UpdateArrow.
    /// </summary>
    private int currentArrowTarget;
    /// <summary>
    /// Percentage worth of one waypoint step, set by ConstructRoute; -1 until then.
    /// </summary>
    private float singlePerc = -1;

    /// <summary>
    /// First AI waypoint of the start block; placement and distance-from-start figures are measured
    /// from it.
    /// </summary>
    private Transform startArrowTarget;
    private int startArrowIndex;
    /// <summary>
    /// Index of the finish block's second AI waypoint in currentRace.Waypoints, marking 100
    /// percent.
    /// </summary>
    private int endArrowTarget;

    public List<RRCCSmartAI> raceAIs = new List<RRCCSmartAI>();
    /// <summary>
    /// Starts at -1 so the first UpdateArrow pass always sends a placement to the HUD.
    /// </summary>
    private int PlayerPlacement = -1;

    private int trackLength;

    /// <summary>
    /// trackDistance is the straight line from the start to the waypoint before the end;
    /// curTrackDistance is the length of the segment ending at currentArrowTarget.
    /// </summary>
    private float trackDistance;
    private float curTrackDistance;

    /// <summary>
    /// Highest percentage shown so far; the label is only updated when progress exceeds it.
    /// </summary>
    private float lastPerc;

    /// <summary>
    /// Lets UpdateArrow do its work on one FixedUpdate call in four.
    /// </summary>
    private int ArrowUpdateCounter;

    /// <summary>
    /// Textures one of which is put on a spawned criminal's or boss's body material.
    /// </summary>
    public List<Texture2D> AIColors = new List<Texture2D>();

    /// <summary>
    /// Values line up with Account.instance.gameState, which CreateRace and StartRace cast straight
    /// to this enum.
    /// </summary>
    [System.Serializable]
    public enum RaceType { 
        TakedownRace = 0,
        MarkedMan = 1,
        GangTutorial = 2,
        GangRace = 3,
        BossRace = 4,
        TutorialCatchTheCriminal = 5,
        TutorialPrisonerTransport = 6
    }

    /// <summary>
    /// Must run before any race starts, since it sets the singleton and chooses currentRace.
    /// </summary>
    public void StartRaceManager() {
        instance = this;
        
        // Passes this method's own name, "StartRaceManager", so the tutorial check can react to
        // this step.
        TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);

        foreach (Race race in Races) {
            race.gameObject.SetActive(false);
        }

        // The integer Random.Range excludes its upper bound, so the index is 0 to Count-1; with an
        // empty Races list the indexing on the next line throws.
        var randomIndex = UnityEngine.Random.Range(0, this.Races.Count);

        currentRace = Races[randomIndex];
        currentRace.gameObject.SetActive(true);
    }

    void Update() {
        if (RaceStarted) {
            UpdateLogic();
        }
    }

    /// <summary>
    /// The traffic check runs on every physics step for these race types whenever a race is
    /// selected, even before RaceStarted.
    /// </summary>
    void FixedUpdate() {
        if (currentRace != null) {
            if (currentRace.raceType == RaceType.MarkedMan || currentRace.raceType == RaceType.TutorialPrisonerTransport) {
                CheckAIPositioning();
            }
        }
        if (RaceStarted) {
            UpdateArrow();
        }
    }

    /// <summary>
    /// Steers the arrow through the waypoints, shows the wrong-way warning, and computes track
    /// percentage and player placement.
    /// </summary>
    void UpdateArrow() {
        // Returns on three calls and works on the fourth, since the counter is reset at the end of
        // the method.
        if (ArrowUpdateCounter < 3) {
            ArrowUpdateCounter++;
            return;
        }
        Transform currentTarget = currentRace.Waypoints[currentArrowTarget];
        // Moves on to the next waypoint once the player is within 75 units, but never past the
        // last one, and by at most one step per pass.
        if (Vector3.Distance(GameManager.instance.Player.transform.position, currentTarget.position) < 75 && currentArrowTarget < currentRace.Waypoints.Count - 1) {
            currentArrowTarget++;
            // Sets the new segment length, between the previous and the new target waypoint, for
            // distFromWaypointValue below.
            curTrackDistance = Vector3.Distance(currentRace.Waypoints[currentArrowTarget - 1].position, currentRace.Waypoints[currentArrowTarget].position);
        }

        float dist = -100;

        // The dot product is the distance to the waypoint times the cosine of the angle off the
        // player's heading, so the warning shows only when it falls below -100. Facing straight
        // away from a point 200 units off gives -200 and shows the warning; facing away from one
        // 50 units off gives -50 and hides it.
        if (InterfaceManager.instance.WrongWay.IsVisible && Vector3.Dot(GameManager.instance.Player.transform.forward, currentRace.Waypoints[currentArrowTarget].position - GameManager.instance.Player.transform.position) >= dist) {
            InterfaceManager.instance.WrongWay.IsVisible = false;
        }
        else if (Vector3.Dot(GameManager.instance.Player.transform.forward, currentRace.Waypoints[currentArrowTarget].position - GameManager.instance.Player.transform.position) < dist) {
            InterfaceManager.instance.WrongWay.IsVisible = true;
        }
        
        // SpawnAI also reads this to aim new traffic.
        navigationTarget = currentRace.Waypoints[currentArrowTarget];

        // Straight-line distance from the start waypoint; the placement loop below compares the
        // opponents' distances to this one.
        float playerStart = Vector3.Distance(GameManager.instance.Player.transform.position, startArrowTarget.position);
        float playerStartPerc = (100f / trackDistance) * playerStart;

        // Each waypoint step from the start is worth 100/(end-start). For
        // example, 8 steps give 12.5 each, so being 3 steps in counts as 37.5.
        float currentWaypointValue = (100f / (endArrowTarget - startArrowIndex)) * (currentArrowTarget - startArrowIndex);
        // Remaining distance to the target waypoint as a percentage of the current segment: 40
        // units left on an 80 unit segment gives 50.
        float distFromWaypointValue = (100 / curTrackDistance) * Vector3.Distance(GameManager.instance.Player.transform.position, currentRace.Waypoints[currentArrowTarget].position);
        // Adds the share of the current segment already covered. Halfway to the next waypoint with
        // singlePerc 12.5 gives 37.5 + 12.5 - 6.25 = 43.75.
        float totalActualPerc = currentWaypointValue + singlePerc - (singlePerc * (distFromWaypointValue / 100f));


        // Progress that goes backward, such as reversing, never lowers the label.
        if (lastPerc < totalActualPerc) {
            string value = Mathf.Round(totalActualPerc).ToString();
            InterfaceManager.instance.UpdatePercentageLabel(value);
            lastPerc = totalActualPerc;
        }

        // Starts the player in last place and moves up one for each opponent no farther from the
        // start in a straight line. With 3 opponents and 2 of them behind, 4 - 2 gives 2nd.
        int placementInRace = raceAIs.Count + 1;
        foreach (RRCCSmartAI ai in raceAIs) {
            var aiStart = Vector3.Distance(ai.transform.position, startArrowTarget.position);

            if (aiStart <= playerStart) {
                placementInRace--;
            }
        }

        // Calls the HUD only when the placement changes.
        if (placementInRace != PlayerPlacement) {
            PlayerPlacement = placementInRace;
            InterfaceManager.instance.UpdatePlacement(PlayerPlacement, raceAIs.Count + 1);
        }

        ArrowUpdateCounter = 0;
    }

    /// <summary>
    /// Removes only the traffic cars, not the race opponents in raceAIs. It iterates a copy, then
    /// empties the list and zeroes the counter so CheckAI can spawn again.
    /// </summary>
    public void RemoveAllAI() {
        List<Transform> localAIs = new List<Transform>(AIsInScene);
        localAIs.ForEach(child => Destroy(child.gameObject));
        AIsInScene.Clear();
        AIsPresent = 0;
    }

    /// <summary>
    /// Checks one traffic car per call. A car is destroyed if it is behind the player (negative dot
    /// with the heading) and more than 35 units away, or more than 160 units away in any direction.
    /// </summary>
    void CheckAIPositioning() {
        if (AIsInScene.Count == 0) {
            return;
        }

        // Once the cursor passes the end, including after removals shrink the list, it restarts at
        // a random index rather than 0.
        if (checkIndex >= AIsInScene.Count) {
            checkIndex = UnityEngine.Random.Range(0, AIsInScene.Count);
        }

        var ai = AIsInScene[checkIndex];

        var heading = GameManager.instance.Player.transform.TransformDirection(Vector3.forward);
        var diff = (ai.position - GameManager.instance.Player.transform.position);

        if ((Vector3.Dot(heading, diff) < 0 && Vector3.Distance(ai.position, GameManager.instance.Player.transform.position) > 35) || Vector3.Distance(ai.position, GameManager.instance.Player.transform.position) > 160) {
            AIsInScene.Remove(ai);
            // Removed from the list first and destroyed at once, so AIsInScene and AIsPresent stay
            // in step within this frame.
            DestroyImmediate(ai.gameObject);
            AIsPresent--;
        }

        checkIndex++;
    }
    
    /// <summary>
    /// For traffic race types, once per checkTime second it tops up traffic and runs one more
    /// culling check on top of FixedUpdate's.
    /// </summary>
    void UpdateLogic() {
        if (currentRace.raceType == RaceType.MarkedMan || currentRace.raceType == RaceType.TutorialPrisonerTransport) {
            if (lastTime + checkTime < Time.time) {
                CheckAI(false);

                CheckAIPositioning();
                lastTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Does nothing while a spawn coroutine is running or when traffic is already at density.
    /// </summary>
    public void CheckAI(bool aggressive) {
        if (spawningAI) {
            return;
        }

        if (AIsPresent < density) {
            StartCoroutine(SpawnAIs(AIsPresent, aggressive));
        }
    }

    /// <summary>
    /// Tries one spawn per second until traffic reaches density. SpawnAI adds nothing while the
    /// player is under speed 30, so the loop keeps waiting until the player speeds up.
    /// </summary>
    private IEnumerator SpawnAIs(int _currentAIs, bool aggressive) {
        spawningAI = true;

        while (AIsPresent < density) {
            SpawnAI(aggressive);

            yield return new WaitForSeconds(1);
        }

        spawningAI = false;
    }

    public void SpawnAI(bool aggressive) {
        // No traffic appears while the player drives slower than 30.
        if (GameManager.instance.playerController.Speed < 30) {
            return;
        }
        // A random prefab from AIPool; an empty pool makes the indexing throw.
        var car = AIPool[UnityEngine.Random.Range(0, AIPool.Count)];
        var randomSpawnAI = GameObject.Instantiate(car, Vector3.zero, Quaternion.identity) as Transform;

        var randomSign = (UnityEngine.Random.Range(0, 2) == 1) ? 1 : -1;

        // The spawn point is 7.5 units behind the player, with a 5 unit offset to a random side
        // along the player's forward turned a right angle on the ground.
        Vector3 spawn = GameManager.instance.Player.transform.position + (GameManager.instance.Player.transform.forward * -7.5f) + (new Vector3(GameManager.instance.Player.transform.forward.z, 0, -GameManager.instance.Player.transform.forward.x) * (5 * randomSign));
        randomSpawnAI.position = spawn + new Vector3(0, 0.5f, 0);
        // Faces the new car toward the waypoint the player's arrow targets.
        randomSpawnAI.transform.LookAt(instance.navigationTarget.position);
        var ai = randomSpawnAI.GetComponent<RRCCSmartAI>();
        // Traffic may go 25 percent faster than the player's top speed: a player maximum of 200
        // gives 250.
        ai.maxspeed = GameManager.instance.playerController.maxspeed * 1.25f;
        // The AI follows the waypoints from the player's current target onward.
        ai.currentWaypoint = this.currentArrowTarget;
        AIsInScene.Add(randomSpawnAI);
        AIsPresent++;
        // A push scaled by the player's speed, so traffic enters already moving; at speed 40 the
        // force along the car's forward is 2,000,000.
        randomSpawnAI.GetComponent<Rigidbody>().AddForce(randomSpawnAI.transform.forward * (GameManager.instance.playerController.Speed * 50000));
    }

    /// <summary>
    /// Marks the player as finished before ending, so the result screens take the finished or won
    /// branches.
    /// </summary>
    public void CheckTakedowns() {
        GameManager.instance.playerFinished = true;
        EndRace();
    }
    
    /// <summary>
    /// Runs as a coroutine so the result message stays on screen before EndRaceLogic runs.
    /// </summary>
    public void EndRace() {
        StartCoroutine(EndRaceScreen());
    }

    IEnumerator EndRaceScreen() {
        if (currentRace.raceType == RaceType.GangRace || currentRace.raceType == RaceType.GangTutorial || currentRace.raceType == RaceType.BossRace) {
            // Placement is one more than the number of opponents that finished first; only places
            // 1 to 4 get a suffix text, and any other place leaves it empty.
            int place = currentRaceStats.AIFinished + 1;
            currentRaceStats.Placement = place;
            string placement = string.Empty;
            if (place == 1) { placement = "1st"; }
            else if (place == 2) { placement = "2nd"; }
            else if (place == 3) { placement = "3rd"; }
            else if (place == 4) { placement = "4th"; }

            InterfaceManager.instance.RaceEndedText.Text = "You finished " + placement + " place!";
        }
        else if (currentRace.raceType == RaceType.TakedownRace || currentRace.raceType == RaceType.TutorialCatchTheCriminal) {
            var timediff = Time.time - currentRaceStats.StartTime;
            if (GameManager.instance.playerFinished) {
                // Formats seconds as minutes and zero-padded seconds: 125.7 seconds gives "2:05".
                InterfaceManager.instance.RaceEndedText.Text = "You finished in " + string.Format("{0:0}:{1:00}", Mathf.Floor(timediff / 60), Mathf.Floor(timediff % 60));
            } else {
                InterfaceManager.instance.RaceEndedText.Text = "You failed to catch the criminal";
            }
        }
        else if (currentRace.raceType == RaceType.MarkedMan || currentRace.raceType == RaceType.TutorialPrisonerTransport) {
            var timediff = Time.time - currentRaceStats.StartTime;
            InterfaceManager.instance.RaceEndedText.Text = "You survived!";
        }

        // Finishing earns 100 experience, otherwise 50.
        currentRaceStats.Experience = (GameManager.instance.playerFinished) ? 100 : 50;

        InterfaceManager.instance.RaceEnded.IsVisible = true;
        yield return new WaitForSeconds(2.5f); 

        // Runs 2.5 seconds after the message appears.
        EndRaceLogic();
        yield return null;
    }

    /// <summary>
    /// Records the outcome for the current race type. The endRace latch makes later calls return at
    /// once, so counters, analytics and the save happen once while it stays set.
    /// </summary>
    public void EndRaceLogic() {
        if (endRace) {
            return;
        }

        endRace = true;
        
        // With no race selected, only the game manager's race data is reset; the rate counter and
        // save below are skipped.
        if (currentRace == null) {
            GameManager.instance.ResetRaceData();
            return;
        }
        // Timed race: the timer stops and the end screen shows either way, and only a finish
        // raises LevelTimed.
        if (currentRace.raceType == RaceType.TakedownRace) {
            GameManager.instance.StopTimer();
            if (GameManager.instance.playerFinished) {
                currentRaceStats.PlayerWon = true;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Account.instance.LevelTimed++;
                Analytics.gua.sendEventHit("End TakedownRace", "Won"); 
            }
            else {
                currentRaceStats.PlayerWon = false;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Analytics.gua.sendEventHit("End TakedownRace", "Lose");
            }
        }
        else if (currentRace.raceType == RaceType.MarkedMan) {
            if (GameManager.instance.playerFinished) {
                currentRaceStats.PlayerWon = true;
                currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Account.instance.LevelMarked++;
                Analytics.gua.sendEventHit("End MarkedMan", "Won"); 
            }
            else {
                currentRaceStats.PlayerWon = false;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Analytics.gua.sendEventHit("End MarkedMan", "Lose");
            }
        }
        else if (currentRace.raceType == RaceType.GangTutorial) {
            // Finishing is a win only in 1st place; otherwise PlayerWon keeps the false it had
            // when the RaceStats was created. No end screen is shown when the player did not
            // finish.
            if (GameManager.instance.playerFinished) {
                currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
                if (currentRaceStats.Placement == 1) {
                    currentRaceStats.PlayerWon = true;
                }
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Analytics.gua.sendEventHit("End GangTutorial", currentRaceStats.PlayerWon ? "Won" : "Lose"); 
            }
            else {
                currentRaceStats.PlayerWon = false;
                Analytics.gua.sendEventHit("End GangTutorial", "Lose");
            }
        }
        else if (currentRace.raceType == RaceType.GangRace) {
            // Only a 1st-place finish raises LevelCareer; other finishes show the end screen as a
            // loss.
            if (GameManager.instance.playerFinished) {
                currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
                if (currentRaceStats.Placement == 1) {
                    currentRaceStats.PlayerWon = true;
                    Account.instance.LevelCareer++;
                }
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Analytics.gua.sendEventHit("End GangRace", currentRaceStats.PlayerWon ? "Won" : "Lose"); 
            }
            else {
                currentRaceStats.PlayerWon = false;
                Analytics.gua.sendEventHit("End GangRace", "Lose");
            }
        }
        else if (currentRace.raceType == RaceType.BossRace) {
            if (GameManager.instance.playerFinished) {
                currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
                currentRaceStats.PlayerWon = true;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Account.instance.LevelCareer++;
                Analytics.gua.sendEventHit("End BossRace", "Won"); 
            }
            else {
                currentRaceStats.PlayerWon = false;
                Analytics.gua.sendEventHit("End BossRace", "Lose");
            }
        }
        else if (currentRace.raceType == RaceType.TutorialCatchTheCriminal) {
            GameManager.instance.StopTimer();
            if (GameManager.instance.playerFinished) {
                currentRaceStats.PlayerWon = true;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Account.instance.LevelTimed++;
                Analytics.gua.sendEventHit("End TutorialCatchTheCriminal", "Won");
            }
            else {
                currentRaceStats.PlayerWon = false;
                InterfaceManager.instance.ShowEndScreen(currentRaceStats);
                Analytics.gua.sendEventHit("End TutorialCatchTheCriminal", "Lose");
            }
        }
        else if (currentRace.raceType == RaceType.TutorialPrisonerTransport) {
            if (GameManager.instance.playerFinished) {
                currentRaceStats.PlayerWon = true;
                currentRaceStats.TrackTime = Time.time - currentRaceStats.StartTime;
                Account.instance.LevelMarked++;
                Analytics.gua.sendEventHit("End TutorialPrisonerTransport", "Won");
            }
            else {
                currentRaceStats.PlayerWon = false;
                Analytics.gua.sendEventHit("End TutorialPrisonerTransport", "Lose");
            }
        }

        // GetInt yields 0 for a missing key, so the first finished race stores 1.
        var RateCounter = PlayerPrefs.GetInt("RateCounter");
        PlayerPrefs.SetInt("RateCounter", ++RateCounter);

        // Saves after the level counters above have been updated.
        Account.instance.Save();
        
        // Passes "EndRaceLogic" to the tutorial check.
        TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Activates a run of blocks from a chosen start block, places the finish on the next block
    /// that may hold one, hides blocks beyond it, and sets up the waypoint markers UpdateArrow
    /// uses.
    /// </summary>
    public void ConstructRoute() {
        int max = 0;
        // The route is the player's level plus 2 blocks before the finish, so level 3 gives 5.
        int count = Account.instance.Level + 2 + max;

        // The start block is the default and is replaced only when the track has more blocks than
        // the route needs.
        currentRace.startPoint = currentRace.startBlock.GetComponent<BlockObject>();
        if (count < currentRace.Blocks.Count) {
            List<BlockObject> tempBlocksForSelection = new List<BlockObject>();
            foreach (BlockObject block in currentRace.Blocks) {
                // A start candidate needs more than count blocks after its index. With 12 blocks
                // and count 5, index 6 leaves 6 and qualifies, while index 7 leaves 5 and does
                // not.
                if (block.thisBlock.canBeStart && currentRace.Blocks.Count - block.thisBlock.index > count) {
                    tempBlocksForSelection.Add(block);
                }
            }
            // When no block qualifies, the default start block stays.
            if (tempBlocksForSelection.Count > 0) {
                currentRace.startPoint = tempBlocksForSelection[UnityEngine.Random.Range(0, tempBlocksForSelection.Count)];
            }
        }
        
        int currentCount = 0;
        int startIndex = currentRace.startPoint.thisBlock.index;
        bool placedFinish = false;
        bool finishBlockPlaced = false;
        // Walks forward from the start index; the first count blocks are simply activated.
        for (int i = startIndex; i < currentRace.Blocks.Count; i++) {
            if (currentCount < count) {
                currentRace.Blocks[i].gameObject.SetActive(true);
                currentCount++;
            }
            else if (placedFinish || currentCount == count || (!finishBlockPlaced && i == currentRace.Blocks.Count - 1)) {
                if(currentRace.Blocks[i].thisBlock.cantBeFinish) {
                    placedFinish = true;
                    currentRace.Blocks[i].gameObject.SetActive(true);
                }
                else {
                    placedFinish = false;
                    // Moves the shared FinishBlock onto this block and remembers its index for the
                    // end waypoint below.
                    currentRace.FinishBlock.transform.position = currentRace.Blocks[i].transform.position;
                currentRace.finishBlockIndex = i;
                float prevAngle = -1;
                Transform targetTransform = currentRace.FinishBlock.transform;
                GameObject targetFinish = targetTransform.FindChild("BrakeZone").gameObject;
                currentFinish = targetFinish.GetComponent<BrakeZone>();
                currentFinish.isFinish = true;
                float dist = 0;
                // Tries yaw 0, 90, 180 and 270 and keeps the angle that puts the BrakeZone closest
                // to the previous block, so the finish faces the incoming route.
                for (int j = 0; j < 4; j++) {
                    Vector3 rotation = new Vector3(targetTransform.eulerAngles.x, j * 90, targetTransform.eulerAngles.z);
                    targetTransform.eulerAngles = rotation;
                    if (prevAngle == -1 || Vector3.Distance(targetFinish.transform.position, currentRace.Blocks[i - 1].transform.position) < dist) {
                        prevAngle = rotation.y;
                        dist = (Vector3.Distance(targetFinish.transform.position, currentRace.Blocks[i - 1].transform.position));
                    }
                }
                targetTransform.eulerAngles = new Vector3(targetTransform.eulerAngles.x, prevAngle, targetTransform.eulerAngles.z);
                
                //set finish
                currentRace.Blocks[i].gameObject.SetActive(true);
                finishBlockPlaced = true;
                // Lifts currentCount above count, so every later block falls into the hiding
                // branch below.
                currentCount++;
                    
                }
            }
            else if (currentCount > count) {
                // Blocks past the finish are deactivated.
                currentRace.Blocks[i].gameObject.SetActive(false);
                currentCount++;
            }
        }

        // Allows 15 seconds per block: a 5 block route gives 75 seconds.
        currentRace.timeToComplete = (count - max) * 15;      

        // The arrow starts at the start block's first waypoint in the race's waypoint list.
        currentArrowTarget = currentRace.startPoint.thisBlock.AIWaypointsStartIndex;

        startArrowIndex = currentArrowTarget;
        startArrowTarget = currentRace.startPoint.thisBlock.AIWaypoints[0];
        endArrowTarget = currentRace.Waypoints.IndexOf(currentRace.Blocks[currentRace.finishBlockIndex].thisBlock.AIWaypoints[1]);

        // Measured in a straight line, not along the waypoints.
        trackDistance = Vector3.Distance(startArrowTarget.position, currentRace.Waypoints[endArrowTarget - 1].position);

        curTrackDistance = Vector3.Distance(startArrowTarget.position, currentRace.Waypoints[currentArrowTarget].position);

        // The same per-step share that UpdateArrow uses: 8 steps give 12.5.
        singlePerc = 100f / (endArrowTarget - startArrowIndex);

        // Hands the start block to the race before telling the game manager that the route is
        // ready.
        currentRace.SwitchActiveBlock(currentRace.startPoint);
        GameManager.instance.RaceConstructed();
    }

    /// <summary>
    /// Reads the race type from the account, builds the route, then starts the timer and spawns
    /// opponents according to the type before the intro animation.
    /// </summary>
    public void CreateRace() { 
        currentRace.raceType = (RaceType)Account.instance.gameState;

        ConstructRoute();

        if (currentRace.raceType == RaceType.TakedownRace) {
            // The timed race gets the route's timeToComplete, and the criminal drives at 0.6 of
            // the usual opponent speed.
            GameManager.instance.StartRace(currentRace.timeToComplete);

            SpawnCriminalAtStart(0.6f);

            Analytics.gua.sendEventHit("Start TakedownRace", "TakedownRace");
        }
        else if (currentRace.raceType == RaceType.MarkedMan) {
            // Marked Man gets 1.5 times the route time, so 75 seconds becomes 112.5.
            GameManager.instance.StartRace(currentRace.timeToComplete*1.5f);

            Analytics.gua.sendEventHit("Start MarkedMan", "MarkedMan");
        }
        else if (currentRace.raceType == RaceType.GangTutorial) {

            // Gang races start no timer; the tutorial gang is held to half the player's top speed.
            GameManager.instance.ResetRaceData();
            SpawnGangAtStart(0.5f);

            Analytics.gua.sendEventHit("Start Race", "GangTutorial");
        }
        else if (currentRace.raceType == RaceType.GangRace) {

            GameManager.instance.ResetRaceData();
            SpawnGangAtStart();

            Analytics.gua.sendEventHit("Start Race", "GangRace");
        }
        else if (currentRace.raceType == RaceType.BossRace) {

            GameManager.instance.ResetRaceData();
            SpawnBossAtStart();

            Analytics.gua.sendEventHit("Start Race", "BossRace");
        }
        else if (currentRace.raceType == RaceType.TutorialCatchTheCriminal) {
            // Both tutorials get 20 times the route time.
            GameManager.instance.StartRace(currentRace.timeToComplete*20);

            SpawnCriminalAtStart(0.4f);

            Analytics.gua.sendEventHit("Start Tutorial", "TutorialCatchTheCriminal");
        }
        else if (currentRace.raceType == RaceType.TutorialPrisonerTransport) {
            GameManager.instance.StartRace(currentRace.timeToComplete*20);

            Analytics.gua.sendEventHit("Start Tutorial", "TutorialPrisonerTransport");
        }

        StartRaceAnimation();
    }

    /// <summary>
    /// Spawns one opponent from the career tier (LevelCareer - 1) / 4, using integer division
    /// clamped to the career list. LevelCareer 9 gives tier 2, and LevelCareer 1 gives tier 0.
    /// </summary>
    public void SpawnBossAtStart() {
        raceAIs.Clear();
        var career = Mathf.FloorToInt(Mathf.Clamp((Account.instance.LevelCareer - 1) / 4, 0, Account.instance.Career.Count - 1));
        var car = Account.instance.Career[career].CarType.transform;

        var raceCar = GameObject.Instantiate(car, Vector3.zero, Quaternion.identity) as Transform;

        // Placed on the start block's first spawn point and aimed at the first waypoint the AI
        // follows.
        raceCar.position = new Vector3(
            currentRace.startPoint.thisBlock.SpawnPoints[0].position.x,
            currentRace.startPoint.thisBlock.SpawnPoints[0].position.y,
            currentRace.startPoint.thisBlock.SpawnPoints[0].position.z);

        raceCar.transform.LookAt(currentRace.Waypoints[currentRace.startPoint.thisBlock.AIWaypointsStartIndex].position);

        RRCCSmartAI ai = raceCar.GetComponent<RRCCSmartAI>();

        List<int> colorIndexes = new List<int>();

        for (int i = 0; i < AIColors.Count; i++) {
            colorIndexes.Add(i);
        }

        // The texture is picked by this random index into AIColors; an empty AIColors list makes
        // the indexing throw.
        int randomIndex = UnityEngine.Random.Range(0, colorIndexes.Count);
        int randomColorIndex = colorIndexes[randomIndex];

        colorIndexes.RemoveAt(randomIndex);

        // The body channel takes BodyVariations[0], whose main texture is then set to the chosen
        // color.
        Material[] materials = ai.myBody.materials;
        materials[ai.BodyChannel] = ai.BodyVariations[0];
        ai.myBody.materials = materials;

        ai.BodyVariations[0].mainTexture = AIColors[randomIndex];

        ai.currentWaypoint = currentRace.startPoint.thisBlock.AIWaypointsStartIndex;
        ai.Aggressive = false;
        ai.finished = false;
        // Speed grows with career progress: LevelCareer 5 of a MaxLevel of 20 gives 1.25 times the
        // player's top speed.
        ai.maxspeed = GameManager.instance.playerController.maxspeed * (1 + (Account.instance.LevelCareer * (1f / Account.instance.MaxLevel)));
        raceAIs.Add(raceCar.GetComponent<RRCCSmartAI>());
    }

    /// <summary>
    /// Like the boss spawn, but the car comes from a random career tier, is marked isCriminal, and
    /// has its speed scaled by modifier. With modifier 0.6, LevelCareer 10 and MaxLevel 20 it gets
    /// 0.6 × 1.5 = 0.9 of the player's top speed.
    /// </summary>
    public void SpawnCriminalAtStart(float modifier = 0.6f) {
        raceAIs.Clear();

        var career = UnityEngine.Random.Range(0, Account.instance.Career.Count);
        var car = Account.instance.Career[career].CarType.transform;

        var raceCar = GameObject.Instantiate(car, Vector3.zero, Quaternion.identity) as Transform;

        raceCar.position = new Vector3(
            currentRace.startPoint.thisBlock.SpawnPoints[0].position.x,
            currentRace.startPoint.thisBlock.SpawnPoints[0].position.y,
            currentRace.startPoint.thisBlock.SpawnPoints[0].position.z);

        raceCar.transform.LookAt(currentRace.Waypoints[currentRace.startPoint.thisBlock.AIWaypointsStartIndex].position);

        RRCCSmartAI ai = raceCar.GetComponent<RRCCSmartAI>();

        List<int> colorIndexes = new List<int>();

        for (int i = 0; i < AIColors.Count; i++) {
            colorIndexes.Add(i);
        }

        int randomIndex = UnityEngine.Random.Range(0, colorIndexes.Count);
        int randomColorIndex = colorIndexes[randomIndex];

        colorIndexes.RemoveAt(randomIndex);

        Material[] materials = ai.myBody.materials;
        materials[ai.BodyChannel] = ai.BodyVariations[0];
        ai.myBody.materials = materials;

        ai.BodyVariations[0].mainTexture = AIColors[randomIndex];

        ai.currentWaypoint = currentRace.startPoint.thisBlock.AIWaypointsStartIndex;
        ai.Aggressive = false;
        ai.finished = false;
        ai.isCriminal = true;

        ai.maxspeed = GameManager.instance.playerController.maxspeed * modifier * (1 + (Account.instance.LevelCareer * (1f / Account.instance.MaxLevel)));
        raceAIs.Add(raceCar.GetComponent<RRCCSmartAI>());
    }

    /// <summary>
    /// Spawns three opponents from one career tier. It reads CarTypes[0..2] and SpawnPoints[0..2],
    /// so each needs at least three entries.
    /// </summary>
    public void SpawnGangAtStart(float customMaxspeed = 0) {
        raceAIs.Clear();
        var careerIndex = Mathf.Clamp((Account.instance.LevelCareer - 1) / 4, 0, Account.instance.Career.Count - 1);
        for (int i = 0; i < 3; i++) {
            var career = Account.instance.Career[careerIndex];
            var car = career.CarTypes[i].transform;

            var raceCar = GameObject.Instantiate(car, Vector3.zero, Quaternion.identity) as Transform;
            
            raceCar.position = new Vector3(
            currentRace.startPoint.thisBlock.SpawnPoints[i].position.x,
            currentRace.startPoint.thisBlock.SpawnPoints[i].position.y,
            currentRace.startPoint.thisBlock.SpawnPoints[i].position.z);

            raceCar.transform.LookAt(currentRace.Waypoints[currentRace.startPoint.thisBlock.AIWaypointsStartIndex].position);

            RRCCSmartAI ai = raceCar.GetComponent<RRCCSmartAI>();
            // When the tier has a member skin, it is put on the tier's shared Body material on the
            // first pass only; otherwise the boss skin is assigned on every pass.
            if (Account.instance.Career[careerIndex].MemberSkin != null) {
                if (i == 0) {
                    Account.instance.Career[careerIndex].Body.mainTexture = Account.instance.Career[careerIndex].MemberSkin;
                }

            }
            else {
                Account.instance.Career[careerIndex].Body.mainTexture = Account.instance.Career[careerIndex].BossSkin;
            }
            ai.currentWaypoint = currentRace.startPoint.thisBlock.AIWaypointsStartIndex;
            ai.Aggressive = false;
            ai.finished = false;

            // Scales with the number of account cars: 8 cars at LevelCareer 10 of 20 gives 4, so
            // the speed factor is 1 + 0.5 + 4/8 = 2.
            var carFactor = (Account.instance.Cars.Count * ((float)Account.instance.LevelCareer / Account.instance.MaxLevel));
            // A positive customMaxspeed replaces the formula; the default 0 uses it.
            if (customMaxspeed > 0) {
                ai.maxspeed = GameManager.instance.playerController.maxspeed * customMaxspeed;
            }
            else {
                ai.maxspeed = GameManager.instance.playerController.maxspeed * (1 + (Account.instance.LevelCareer * (1f / Account.instance.MaxLevel)) + carFactor / 8);
            }
            raceAIs.Add(raceCar.GetComponent<RRCCSmartAI>());
        }
    }

    /// <summary>
    /// Resets race flags and the selected race and unflags the finish BrakeZone. It also clears the
    /// race flag on MinimapColor objects and removes all traffic.
    /// </summary>
    public void ClearRace() {
        currentIndex = -1;
        RaceStarted = false;
        RaceWarmup = false;
        currentRace = null;

        if (currentFinish != null) {
            currentFinish.isFinish = false;
        }
        currentFinish = null;

        // FindObjectsOfType returns only active objects, so inactive ones keep their flag.
        foreach (MinimapColor mc in FindObjectsOfType(typeof(MinimapColor)) as MinimapColor[]) {
            mc.partOfRace = false;
        }
        RemoveAllAI();
    }

    public void StartRace() {
        StartRace(currentIndex);
    }

    public void StartRace(int index) {
        GameManager.instance.gameStarted = true;

        // A fresh stats record per race; the end screen, timers and placement all write into it.
        currentRaceStats = new RaceStats();

        currentRace.raceType = (RaceType)Account.instance.gameState;
        // Runs before CreateRace because ConstructRoute sizes the route from the account level.
        Account.instance.SetLevel();
        RaceWarmup = true;
        CreateRace();
    }

    //The RaceWarmup variable is used when a race has been started (but countdown has not ended)
    //While the warmup is true the throttle and nitro are used normally
    //When the warmup is false the throttle and nitro only pressed, but not reset
    //So when the race actually starts throttle will be applied because it's still pressed, but the player would have to hold the nitro button down

    public void CountDown() {
        StartCoroutine(countDown());
    }

    /// <summary>
    /// Waits 10 seconds, shows 3, 2 and 1 a second apart with their sounds, then on GO starts the
    /// race, stamps StartTime and replays the held inputs. The label hides 2 seconds later.
    /// </summary>
    IEnumerator countDown() {
        yield return new WaitForSeconds(10);
        InterfaceManager.instance.CountDown.IsVisible = true;
        InterfaceManager.instance.CountDown.Text = "3";
        GameManager.instance.Three.Play();
        yield return new WaitForSeconds(1);
        InterfaceManager.instance.CountDown.Text = "2";
        GameManager.instance.Two.Play();
        yield return new WaitForSeconds(1);
        InterfaceManager.instance.CountDown.Text = "1";
        GameManager.instance.One.Play();
        yield return new WaitForSeconds(1);
        InterfaceManager.instance.CountDown.Text = "GO";
        RaceStarted = true;
        RaceWarmup = false;
        currentRaceStats.StartTime = Time.time;
        if (InterfaceManager.instance.GasButtonInWarmupPressed) {
            InterfaceManager.instance.ThrottlePressed();
        }
        if (InterfaceManager.instance.NitroButtonInWarmupPressed) {
            InterfaceManager.instance.NitroPressed();
        }
        yield return new WaitForSeconds(2);
        InterfaceManager.instance.CountDown.IsVisible = false;
        yield return null;
    }

    private void StartRaceAnimation() {
        StartCoroutine(RaceAnimation());
    }

    /// <summary>
    /// Scene objects for the intro: the number texts each pair with a camera start and end
    /// transform.
    /// </summary>
    public Transform StartItemsParent;
    public GameObject RaceText;
    public GameObject TimedText;
    public GameObject MarkedText;
    public GameObject RageText;

    public GameObject OneText;
    public GameObject TwoText;
    public GameObject ThreeText;

    public GameObject GoText;

    public Transform GameModeStart;
    public Transform GameModeEnd;

    public Transform OneStart;
    public Transform OneEnd;

    public Transform TwoStart;
    public Transform TwoEnd;

    public Transform ThreeStart;
    public Transform ThreeEnd;

    public SmoothLookAt StartAnimationCamera;

    /// <summary>
    /// Moves the start props to the start block, hides the loading screen and HUD, and swaps to the
    /// intro camera. Each yield on StartCoroutine waits for that number's animation to finish, so
    /// 3, 2 and 1 play in turn before GO and EndRaceAnimation.
    /// </summary>
    private IEnumerator RaceAnimation() {
        StartItemsParent.transform.position = currentRace.startPoint.thisBlock.itemsLocation.transform.position;
        StartItemsParent.transform.rotation = currentRace.startPoint.thisBlock.itemsLocation.transform.rotation;
        InterfaceManager.instance.LoadingScreen.IsVisible = false;
        InterfaceManager.instance.Interface.IsVisible = false;

        bool skip = false;
        if (!skip) {
            StartAnimationCamera.gameObject.SetActive(true);
            GameManager.instance.carCamera.gameObject.SetActive(false);

            yield return StartCoroutine(ItemAnimation(ThreeText, ThreeStart, ThreeEnd, GameManager.instance.Three));
            yield return StartCoroutine(ItemAnimation(TwoText, TwoStart, TwoEnd, GameManager.instance.Two));
            yield return StartCoroutine(ItemAnimation(OneText, OneStart, OneEnd, GameManager.instance.One));
            GoText.SetActive(true);
        }

        EndRaceAnimation();
        yield return null;
    }

    /// <summary>
    /// Returns to the car camera aimed at the player, starts the race, and shows the timer bar for
    /// every type except the gang and boss races. The percentage bar shows for every type except
    /// the takedown ones.
    /// </summary>
    public void EndRaceAnimation() {
        StartAnimationCamera.gameObject.SetActive(false);
        GameManager.instance.carCamera.transform.LookAt(GameManager.instance.Player.transform.position);
        GameManager.instance.carCamera.gameObject.SetActive(true);
        RaceStarted = true;
        RaceWarmup = false;
        currentRaceStats.StartTime = Time.time;
        InterfaceManager.instance.Interface.IsVisible = true;
        if (currentRace.raceType != RaceType.BossRace && currentRace.raceType != RaceType.GangTutorial && currentRace.raceType != RaceType.GangRace) {
            GameManager.instance.startTimer = true;
            InterfaceManager.instance.TimeBar.IsVisible = true;
        }
        else {
            InterfaceManager.instance.TimeBar.IsVisible = false;
        }
        if (currentRace.raceType == RaceType.TutorialCatchTheCriminal || currentRace.raceType == RaceType.TakedownRace) {
            InterfaceManager.instance.PercentageOfTrack.IsVisible = false;
        }
        else {
            InterfaceManager.instance.PercentageOfTrack.IsVisible = true;
        }
        // Inputs held during warmup are applied now that the race has started.
        if (InterfaceManager.instance.GasButtonInWarmupPressed) {
            InterfaceManager.instance.ThrottlePressed();
        }
        if (InterfaceManager.instance.NitroButtonInWarmupPressed) {
            InterfaceManager.instance.NitroPressed();
        }
        InterfaceManager.instance.Fade.IsVisible = false;

        // Each opponent gets the same forward push so it launches at the start.
        foreach (RRCCSmartAI ai in raceAIs) {
            ai.GetComponent<Rigidbody>().AddForce(ai.transform.forward * 50000);
        }

        // Passes "EndRaceAnimation" to the tutorial check.
        TutorialManager.instance.CheckTutorial(MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// Moves the intro camera from Start to End at 8 units per second with SmoothStep easing, so a
    /// 24 unit path takes 3 seconds. It fades in from black at the start and begins fading out once
    /// 70 percent of the path is covered.
    /// </summary>
    IEnumerator ItemAnimation(GameObject Item, Transform Start, Transform End, AudioSource soundToPlay = null) {

        // Fade is started by name so StopCoroutine("Fade") can halt a fade still running from the
        // previous item.
        StopCoroutine("Fade");
        StartCoroutine("Fade", false);

        Item.SetActive(true);
        StartAnimationCamera.transform.position = Start.position;
        StartAnimationCamera.target = Item.transform;
        StartAnimationCamera.transform.LookAt(Item.transform);
        float speed = 8;

        float startTime = Time.time;
        float journeyLength = Vector3.Distance(Start.position, End.position);
        bool fadeStarted = false;

        float fracJourney = 0;
        if (soundToPlay != null) {
            soundToPlay.Play();
        }
        while (fracJourney < 1) {
            // The fraction can pass 1 on the last frame; SmoothStep clamps it, so the camera ends
            // exactly on End.
            float distCovered = (Time.time - startTime) * speed;
            fracJourney = distCovered / journeyLength;
            StartAnimationCamera.transform.position = Vector3.Lerp(Start.position, End.position, Mathf.SmoothStep(0f, 1f, fracJourney));

            if (!fadeStarted) {
                if (fracJourney > 0.7f) {
                    StopCoroutine("Fade");
                    StartCoroutine("Fade", true);
                    fadeStarted = true;
                }
            }
            yield return new WaitForEndOfFrame();
        }
        Item.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Steps opacity by 0.05 every 0.05 seconds, about one second in all. reverse darkens the
    /// overlay and leaves it visible; otherwise it clears the overlay and hides it.
    /// </summary>
    IEnumerator Fade(bool reverse) {
        InterfaceManager.instance.Fade.IsVisible = true;
        if (reverse) {
            InterfaceManager.instance.Fade.Opacity = 0;
            while (InterfaceManager.instance.Fade.Opacity < 0.95f) {
                InterfaceManager.instance.Fade.Opacity += 0.05f;
                yield return new WaitForSeconds(0.05f);
            }
            yield return null;
        }
        else {
            InterfaceManager.instance.Fade.Opacity = 1;
            while (InterfaceManager.instance.Fade.Opacity > 0.05f) {
                InterfaceManager.instance.Fade.Opacity -= 0.05f;
                yield return new WaitForSeconds(0.05f);
            }
            InterfaceManager.instance.Fade.IsVisible = false;
            yield return null;
        }
    }

    /// <summary>
    /// Per-race record created in StartRace, filled during and after the race and handed to
    /// ShowEndScreen.
    /// </summary>
    public class RaceStats {
        public float StartTime;
        public float TimeLeft;
        public int TakeDowns;
        public float TrackTime;
        public int Placement;
        public int AIFinished;
        public bool PlayerWon;
        public int Experience;
    }
}
