/*
 * Builds the whole bootcamp tutorial as one ordered list of steps, handed to the Tutorial
 * component on the same object from a coroutine Start. Each step pairs a voice clip and an
 * optional prompt with OnStart and IsComplete callbacks. Those callbacks move the camera, lock or
 * unlock units, pause the game and check what the player has done. The callbacks share state
 * through locals captured by their closures (camera start values, an ammo baseline, a victory
 * flag) and through the charlieLeader and fo fields. Later steps rely on waypoints, locks and unit
 * states that earlier steps leave behind.
 */
using UnityEngine;
using System;
using System.Collections;

public class BootcampTutorial : MonoBehaviour
{
    //Variables
    public Element sherman;
    /// <summary>
    /// panzer1 is the vehicle the camera is steered towards on the ridge. It and germanHalftrack
    /// are made destroyable at the target-advice step and are destroyed outright if either still
    /// stands 90 seconds into the first firefight.
    /// </summary>
    public Element panzer1;
    public Element germanHalftrack;
    /// <summary>
    /// panzer2, panzer3, germanHalftrack2 and germanHalftrack3 are activated together only after
    /// the forward observer's target is accepted. panzer3 is also destroyed when the final phase
    /// starts if it is still alive.
    /// </summary>
    public Element panzer2;
    public Element panzer3;
    public Element germanHalftrack2;
    public Element germanHalftrack3;
    /// <summary>
    /// Given 1000 damage on each of its components when the first firefight step starts, unless its
    /// state is already Dead.
    /// </summary>
    public Element charlieSacrificialLamb;
    /// <summary>
    /// Destination building for the rifle squad's first move, and the centre of the 100-unit check
    /// that detects approaching enemies.
    /// </summary>
    public Building charlieBuilding;
    /// <summary>
    /// Destination building for the forward observer; one step waits until fo.OccupiedBuilding
    /// equals this building.
    /// </summary>
    public Building church;

    /// <summary>
    /// Every entry is activated at once when the observer's target is accepted. germanSquad1 is
    /// listed separately because its position at Start becomes jerryPosition, the spot the observer
    /// must target.
    /// </summary>
    public GameObject[] germanSquads;
    public GameObject germanSquad1;
    /// <summary>
    /// Searched for its leader at Start and again on every poll of the step that waits for the
    /// enemy to die. Its SetupPositioners are unlocked only after the Sherman has been placed.
    /// </summary>
    public GameObject charlieSquad;
    /// <summary>
    /// Switched on with SetActive(true) when the observer step starts; its first Element found at
    /// Start becomes fo.
    /// </summary>
    public GameObject foSquad;
    /// <summary>
    /// Each squad in this array is activated when the final phase starts.
    /// </summary>
    public GameObject[] reinforcements;

    /// <summary>
    /// The observer step ends once no munition of this weapon has any rounds left.
    /// </summary>
    public Weapon supportBattery;

    //Audio clips
    //Familiar controls
    public AudioClip familiarControlsIntroClip;
    /// <summary>
    /// Each clip is given to a step as its StartSound. doubleTapShermanClip serves two steps: once
    /// with the camera on the Sherman and once with the camera on the observer.
    /// </summary>
    public AudioClip dragToMoveClip;
    public AudioClip zoomOutClip;
    public AudioClip zoomInClip;
    public AudioClip twistClip;
    public AudioClip doubleTapMoveClip;
    //Basic setup
    public AudioClip setupIntroClip;
    public AudioClip setupBorderClip;
    public AudioClip setupBorder2Clip;
    public AudioClip victoryLocationIntroClip;
    public AudioClip bringInSomeTroopsClip;
    public AudioClip setupDragIntroClip;
    public AudioClip setupDragShermanClip;
    public AudioClip setupDragRifleClip;
    public AudioClip setupSummaryClip;
    public AudioClip setupEndClip;
    //Give basic commands
    public AudioClip commandsIntroClip;
    public AudioClip faceEastClip;
    public AudioClip goodPositionClip;
    public AudioClip selectShermanClip;
    public AudioClip tapIconOrBodyClip;
    public AudioClip firstMoveShermanClip;
    public AudioClip wantRifleInBuildingClip;
    public AudioClip moveRifleToBuildingClip;
    public AudioClip selectRifleClip;
    //Locking view to a unit
    public AudioClip viewLockIntroClip;
    public AudioClip lockToRifleClip;
    public AudioClip viewLockSummaryClip;
    public AudioClip unlockRifleClip;
    //While we're issuing orders, let the game run
    public AudioClip ridgeLosPlanClip;
    public AudioClip pauseGameClip;
    public AudioClip doubleTapShermanClip;
    //Advanced commands
    public AudioClip commandButtonsIntro;
    public AudioClip moveButtonClip;
    public AudioClip moveFastButtonClip;
    public AudioClip reverseButtonClip;
    public AudioClip huntButtonClip;
    public AudioClip targetButtonClip;
    public AudioClip stopButtonClip;
    public AudioClip hideButtonClip;
    public AudioClip infoButtonClip;
    //Move fast
    public AudioClip moveShermanFastClip;
    public AudioClip moveShermanFastDestinationClip;
    //Hunt
    public AudioClip huntShermanIntroClip;
    public AudioClip huntShermanDestinationClip;
    public AudioClip sherman2WaypointsClip1;
    public AudioClip sherman2WaypointsClip2;
    //Reverse
    public AudioClip letShermanSpotClip;
    public AudioClip foundJerryClip;
    public AudioClip moveCameraToJerryClip;
    public AudioClip germanSummaryClip;
    public AudioClip germanGunsAdviceClip;
    public AudioClip moveViewBackToShermanClip;
    public AudioClip doubleTapShermanOnRidgeClip;
    public AudioClip tapOnReverseClip;
    public AudioClip tapIndicatedAreaClip;
    public AudioClip unpauseGameClip;
    public AudioClip backingUpClip;
    //Ambush
    public AudioClip setupWelcomeVisitorsClip;
    public AudioClip goingToAmbushClip;
    public AudioClip moveShermanToAmbushClip;
    public AudioClip rifleAmbushClip;
    //Hide
    public AudioClip tapInfoButtonClip;
    public AudioClip unitInfoIntroClip;
    public AudioClip rifleHideClip;
    public AudioClip hideModeSummaryClip;
    public AudioClip targetAdviceClip;
    public AudioClip hereTheyComeClip;
    public AudioClip eatLeadClip;
    public AudioClip getSomeClip;
    public AudioClip checkCasualtiesClip;
    public AudioClip explainCasualtiesClip;
    public AudioClip closeRifleInfoWindowClip;
    public AudioClip unhideRiflesClip;
    public AudioClip suppressionExplanationClip;
    public AudioClip newAttackComingClip;
    //Target
    public AudioClip foIntoClip;
    public AudioClip doubleTapFoClip;
    public AudioClip planAheadFoClip;
    public AudioClip tapTargetButtonClip;
    public AudioClip tapFoTargetClip;
    public AudioClip foTargettedClip;
    //Victory, losing games
    public AudioClip runTheShowClip;
    public AudioClip reinforcementsClip;
    public AudioClip victoryClip;
    public AudioClip defeatClip;
    //Other stuff
    public AudioClip doubleTapPanIntroClip;
    public AudioClip firstPauseClip;
    public AudioClip doubleTapRifleClip;
    public AudioClip tapXToCloseClip;
    public AudioClip unpauseToWelcomeClip;
    public AudioClip waitForIt1Clip;
    public AudioClip waitForIt2Clip;
    public AudioClip moveFoToChurchClip;

    //Private vars
    private Element charlieLeader;
    /// <summary>
    /// The observer unit, found once at Start. Its orders, target and building are driven by the
    /// steps near the end.
    /// </summary>
    private Element fo;

    /// <summary>
    /// Start is a coroutine only so that it can wait one frame; after that, every step is added in
    /// a single pass with no further yields.
    /// </summary>
    IEnumerator Start()
    {
        //Find the tutorial
        Tutorial tutorial = GetComponent<Tutorial>();

        // Resumes on the next frame, after every object active in the first frame has had its
        // Start called, and only then searches the squads.
        yield return null;

        //Find the rifle leader and the FO
        foreach (Element element in charlieSquad.GetComponentsInChildren<Element>())
        {
            // When more than one member has IsLeader set, the last one in hierarchy order wins.
            // Many later steps dereference charlieLeader, so the squad needs a leader at this
            // point.
            if (element.IsLeader)
            {
                charlieLeader = element;
            }
        }
        // GetComponentInChildren returns the first Element found, checking foSquad itself before
        // its children.
        fo = foSquad.GetComponentInChildren<Element>();

        // Vector3.zero means "not recorded yet". The first poll of the drag step and of the twist
        // step stores the real camera position or facing, and later polls compare against that
        // stored value.
        Vector3 cameraStartWorldPos = Vector3.zero;
        Vector3 cameraStartFacing = Vector3.zero;
        // Captured now, before the player moves the Sherman during setup. It is reused as the
        // camera target of the hunt waypoint step.
        Vector3 huntCameraPos = sherman.transform.position;
        // The observer target check measures against germanSquad1's position at Start, not its
        // live position, and on success snaps the target onto this point.
        Vector3 jerryPosition = germanSquad1.transform.position;
        // Written by the OnStart of the step that waits for enemies to come near. It is then read
        // as the baseline by the step that waits for the first shot.
        int ammoCount = 0;
        // Set by the after-action report handler added in the last step; that step completes only
        // once this flag is true.
        bool victoryOrDefeatStepAdded = false;

        //Familiar controls
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = familiarControlsIntroClip,
            PromptText = "Try dragging the camera around",
            IsComplete = step =>
            {
                //Figure out if the player has moved the camera around at least a little bit
                if (cameraStartWorldPos == Vector3.zero)
                {
                    // The first poll records where the camera is. Example: from (100,50,100),
                    // moving to (130,50,110) is about 31.6 units, which is more than 30 and
                    // completes the step.
                    cameraStartWorldPos = Camera.main.transform.position;
                }
                return (Camera.main.transform.position - cameraStartWorldPos).magnitude > 30;
            },
        });

        // Both zoom checks allow a margin of one unit. With MinZoom 10 and MaxZoom 60, for
        // example, Zoom must reach 59 or more here and 11 or less in the next step.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = zoomOutClip,
            PromptText = "Zoom out",
            IsComplete = step => BattleGlobals.Instance.CameraController.Zoom >= BattleGlobals.Instance.CameraController.MaxZoom - 1,
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = zoomInClip,
            PromptText = "Zoom in",
            IsComplete = step => BattleGlobals.Instance.CameraController.Zoom <= BattleGlobals.Instance.CameraController.MinZoom + 1,
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = twistClip,
            PromptText = "Twist to rotate the camera",
            IsComplete = step =>
            {
                //Figure out if the player has rotated the camera around at least a little bit
                if (cameraStartFacing == Vector3.zero)
                {
                    // Only the x component of the facing is compared with the first value
                    // recorded. A change of more than 0.5 counts, for example from 1.0 to 0.4.
                    cameraStartFacing = BattleGlobals.Instance.CameraController.TargetFacing;
                }
                return Mathf.Abs(BattleGlobals.Instance.CameraController.TargetFacing.x - cameraStartFacing.x) > 0.5f;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = doubleTapMoveClip,
            PromptText = "Double-tap on the ground nearby to move the camera",
            OnStart = step =>
            {
                // The goal point is offset by +20 on both x and z from where the camera orbits at
                // the start, about 28.3 units away horizontally. IsComplete passes once the orbit
                // target is within 5 units of it.
                step.AnimationStartWorldPos = new Vector3(BattleGlobals.Instance.CameraController.OrbitTargetPosition.x + 20, BattleGlobals.Instance.CameraController.OrbitTargetPosition.y, BattleGlobals.Instance.CameraController.OrbitTargetPosition.z + 20);
            },
            IsComplete = step =>
            {
                Vector3 dist = BattleGlobals.Instance.CameraController.OrbitTargetPosition - step.AnimationStartWorldPos;
                // Zeroing y makes only horizontal distance count, so a height difference between
                // the two points cannot hold the step back.
                dist.y = 0;
                return dist.magnitude < 5;
            },
        });

        //Let the player know what we're about to do
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = setupIntroClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                // The Sherman and the rifle squad are switched on here, when setup is introduced,
                // and the camera holds on the tank.
                sherman.gameObject.SetActive(true);
                charlieSquad.gameObject.SetActive(true);
                step.CameraTargetPos = sherman.transform.position;
            },
        });

        // Unlocks only the Sherman's setup positioner. The rifles stay locked until the next step
        // sees the tank in place.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = setupDragIntroClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Just needed to init
                sherman.GetComponentInChildren<SetupPositioner>().IsLocked = false;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = setupBorderClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            PromptText = "Place your Sherman just north of the orange street facing east, with the gun to the south",
            IsComplete = step =>
            {
                //Check position in relationship to indicated destination
                bool complete = false;
                // Placement is checked only while no finger is on the screen. A tank dragged
                // across the mark mid-gesture does not count; it must be released within 10
                // horizontal units of AnimationEndWorldPos.
                if (EasyTouch.GetTouchCount() == 0)
                {
                    Vector3 dist = step.AnimationEndWorldPos - sherman.transform.position;
                    dist.y = 0;
                    if (dist.magnitude < 10)
                    {
                        complete = true;
                    }
                }
                if (complete)
                {
                    // Once placed, the tank's positioner is locked, so a later drag cannot move it
                    // off the accepted spot.
                    sherman.GetComponentInChildren<SetupPositioner>().IsLocked = true;
                    // The rifles are unlocked only once the tank is placed, so the player places
                    // the tank first.
                    foreach (SetupPositioner positioner in charlieSquad.GetComponentsInChildren<SetupPositioner>())
                    {
                        positioner.IsLocked = false;
                    }
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = setupBorder2Clip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            PromptText = "Now place your infantry with the lines so that their leader is in good shape to move to where the line ends",
            IsComplete = step =>
            {
                //Check position in relationship to indicated destination
                bool complete = false;
                if (EasyTouch.GetTouchCount() == 0)
                {
                    // Only the leader's position is tested against the 10-unit limit; the other
                    // riflemen can stand anywhere their positioners allow.
                    Vector3 dist = step.AnimationEndWorldPos - charlieLeader.transform.position;
                    dist.y = 0;
                    if (dist.magnitude < 10)
                    {
                        complete = true;
                    }
                }
                if (complete)
                {
                    // All rifle positioners are locked together once the leader is accepted, which
                    // ends setup placement for the squad.
                    foreach (SetupPositioner positioner in charlieSquad.GetComponentsInChildren<SetupPositioner>())
                    {
                        positioner.IsLocked = true;
                    }
                }
                return complete;
            },
            OnStart = step =>
            {
                // The camera holds on the leader's position as it was when this step started.
                step.CameraTargetPos = charlieLeader.transform.position;
            },
        });
        // Sets no IsComplete of its own. It only enables end turn, which lets the next step's
        // phase check pass once the player ends setup.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = victoryLocationIntroClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Regular,
            OnStart = step =>
            {
                //Allow player to end turn now
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
        });
        // Completes as soon as the battle leaves the Setup phase, whatever phase follows.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = setupEndClip,
            IsComplete = step => BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Setup,
        });

        //Wait for game to begin
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = bringInSomeTroopsClip,
            IsComplete = step =>
            {
                // Several steps use this pattern: the player has 6 seconds to pause. Once
                // TimeElapsed reaches 6, the code pauses for them, so the step completes on that
                // poll at the latest. End turn is then disabled until a later step turns it back
                // on.
                if (step.TimeElapsed >= 6)
                {
                    BattleGlobals.Instance.IsRealTimePaused = true;
                }
                bool complete = BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });

        //Give basic orders
        //Face east
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = goodPositionClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                // The facing is flattened and normalised, so x > 0.8 holds within about 36.9
                // degrees of +x. For example, (1,0,1) normalises to x 0.707 and fails, while
                // (2,0,1) gives 0.894 and passes.
                bool complete = false;
                Vector3 facing = BattleGlobals.Instance.CameraController.TargetFacing;
                facing.y = 0;
                facing.Normalize();
                if (facing.x > .8f)
                {
                    complete = true;
                }
                return complete;
            },
            OnStart = step =>
            {
                //Make sure nothing is selected
                BattleGlobals.Instance.SelectionManager.ClearSelection();
                step.CameraTargetPos = sherman.transform.position;
                step.AnimationStartWorldPos = new Vector3(sherman.transform.position.x, sherman.transform.position.y + 2, sherman.transform.position.z);
            },
        });
        //Select Sherman
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = selectShermanClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                // Any selection other than the Sherman is flagged WrongUnit and cleared at once,
                // so this step can only end with the Sherman selected.
                if (BattleGlobals.Instance.SelectionManager.AreAnySelected && BattleGlobals.Instance.SelectionManager.GetSelectedElement() != sherman)
                {
                    step.CurrentFeedback = Tutorial.TutorialStep.Feedback.WrongUnit;
                    BattleGlobals.Instance.SelectionManager.ClearSelection();
                }
                return BattleGlobals.Instance.SelectionManager.GetSelectedElement() == sherman;
            },
            OnStart = step =>
            {
                step.CameraTargetPos = sherman.transform.position;
                step.AnimationStartWorldPos = new Vector3(sherman.transform.position.x, sherman.transform.position.y + 10, sherman.transform.position.z);
            },
        });
        //Move
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = tapIconOrBodyClip,
            OnStart = step =>
            {
                // Points the step's animation at the Sherman's current spot, ahead of the move
                // step below.
                step.AnimationStartWorldPos = sherman.transform.position;
            },
        });
        // The casts to MoveTutorialStep inside these callbacks hold because step is this same
        // object, built with the Sherman as its unit.
        tutorial.AddStep(new MoveTutorialStep(sherman)
        {
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            StartSound = firstMoveShermanClip,
            OnStart = step =>
            {
                // Orders are unlocked only for this step. On success, the new waypoint and the
                // Sherman's orders are locked again, so the player cannot redirect the tank while
                // later steps run.
                sherman.AreOrdersLocked = false;
                ((MoveTutorialStep)step).InitMoveTutorialStep(step);
                //Sanity, clear any existing waypoints from a prior run
                sherman.ClearWaypoints();
            },
            IsComplete = step =>
            {
                // MoveIsComplete decides success for this kind of step; the lambda only adds the
                // locking that follows it.
                bool complete = ((MoveTutorialStep)step).MoveIsComplete(step);
                if (complete)
                {
                    sherman.CurrentWaypoint.IsLocked = true;
                    sherman.AreOrdersLocked = true;
                }
                return complete;
            },
        });

        // Same shape as the Sherman move step, but the destination is charlieBuilding, and the
        // leader's orders and waypoint are locked on success.
        tutorial.AddStep(new MoveBuildingTutorialStep(charlieLeader, charlieBuilding)
        {
            StartSound = wantRifleInBuildingClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                charlieLeader.AreOrdersLocked = false;
                ((MoveBuildingTutorialStep)step).InitMoveBuildingTutorialStep(step);
                //Sanity, clear any existing waypoints from a prior run
                charlieLeader.ClearWaypoints();
                //Let the player see what's being selected better
                Vector3 cameraPos = charlieLeader.transform.position;
                cameraPos.x = cameraPos.x + 10;
                step.CameraTargetPos = cameraPos;
            },
            IsComplete = step =>
            {
                // On success, both the leader's current waypoint and its orders are locked, so the
                // move into the building stays as placed.
                bool complete = ((MoveBuildingTutorialStep)step).MoveIsComplete(step);
                if (complete)
                {
                    charlieLeader.CurrentWaypoint.IsLocked = true;
                    charlieLeader.AreOrdersLocked = true;
                }
                return complete;
            },
        });

        //Let things run for a while
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = ridgeLosPlanClip,
            OnStart = step =>
            {
                // Relies on the leader still having the waypoint locked in the previous step; its
                // command is changed to MoveFast after the player placed it.
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
                charlieLeader.CurrentWaypoint.command = Command.MoveFast; //This will get reissued to the entire selected squad
            },
            IsComplete = step =>
            {
                // Completes when the player unpauses, and end turn is switched off again in the
                // same poll.
                bool complete = !BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });
        //Select the rifles
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = selectRifleClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Already selected, skip the prompt
                if (step.IsComplete(step))
                {
                    // OnStart calls this step's own IsComplete, which the object initializer has
                    // already assigned. When the leader is already selected, the prompt text and
                    // start sound are cleared.
                    step.PromptText = string.Empty;
                    step.StartSound = null;
                }
                step.CameraTargetPos = charlieLeader.transform.position;
                step.AnimationStartWorldPos = charlieLeader.transform.position;
            },
            IsComplete = step =>
            {
                // Both checks must hold: something is selected, and that selection is the rifle
                // leader.
                return BattleGlobals.Instance.SelectionManager.AreAnySelected && BattleGlobals.Instance.SelectionManager.GetSelectedElement() == charlieLeader;
            },
        });

        //Locking view to a unit
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = viewLockIntroClip,
            IsComplete = step =>
            {
                //Keep the rifles selected
                if (BattleGlobals.Instance.SelectionManager.GetSelectedElement() != charlieLeader)
                {
                    // Re-selecting on every poll undoes any tap that changes the selection, so the
                    // leader stays selected.
                    BattleGlobals.Instance.SelectionManager.SelectSingle(charlieLeader.GetComponent<SelectableItem>());
                }
                // Polled only once the clip has ended, so the step lasts as long as its clip and
                // leaves the rifles selected.
                return true;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = lockToRifleClip,
            IsComplete = step =>
            {
                if (BattleGlobals.Instance.SelectionManager.GetSelectedElement() != charlieLeader)
                {
                    BattleGlobals.Instance.SelectionManager.SelectSingle(charlieLeader.GetComponent<SelectableItem>());
                }
                //Help the player out if it's taking too long
                if (step.TimeElapsed > 10)
                {
                    // After 10 seconds without a lock, the view is locked to the leader for the
                    // player, and the step ends on that same poll.
                    BattleGlobals.Instance.CameraController.LockView(charlieLeader);
                }
                return BattleGlobals.Instance.CameraController.IsViewLocked;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = viewLockSummaryClip,
            IsComplete = step =>
            {
                // If the player unlocked early, the view is locked again. The step then waits
                // until the leader has no current waypoint left.
                if (!BattleGlobals.Instance.CameraController.IsViewLocked)
                {
                    BattleGlobals.Instance.CameraController.LockView(charlieLeader);
                }
                //Wait until the rifles have arrived
                return charlieLeader.CurrentWaypoint == null;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = unlockRifleClip,
            IsComplete = step =>
            {
                // After 10 seconds, the view is unlocked for the player, so this step cannot wait
                // forever.
                if (step.TimeElapsed > 10)
                {
                    BattleGlobals.Instance.CameraController.UnlockView();
                }
                return !BattleGlobals.Instance.CameraController.IsViewLocked;
            },
        });

        //Once something happens, ask the player to pause the game
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = pauseGameClip,
            OnStart = step =>
            {
                //Make sure you can unpause the game
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
            IsComplete = step =>
            {
                // The same 6-second auto-pause as the earlier pause steps, with end turn disabled
                // once paused.
                if (step.TimeElapsed >= 6)
                {
                    BattleGlobals.Instance.IsRealTimePaused = true;
                }
                bool complete = BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });

        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = doubleTapShermanClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            PromptText = "Double-tap Sherman's icon to reveal more controls",
            OnStart = step =>
            {
                // Advanced orders are enabled on both the Sherman and the rifle leader, and stay
                // enabled for the rest of the tutorial.
                sherman.GetComponentInChildren<SelectableItem>().AreAdvancedOrdersEnabled = true;
                charlieLeader.GetComponentInChildren<SelectableItem>().AreAdvancedOrdersEnabled = true;
                step.CameraTargetPos = sherman.transform.position;
                step.AnimationStartWorldPos = new Vector3(sherman.transform.position.x, sherman.transform.position.y + 2, sherman.transform.position.z);
                sherman.ClearWaypoints();
            },
            IsComplete = step =>
            {
                // Waypoints are cleared on every poll as well as at the start, so a tap on the
                // ground while the Sherman is selected leaves no move order behind.
                sherman.ClearWaypoints();
                if (BattleGlobals.Instance.SelectionManager.AreAnySelected && BattleGlobals.Instance.SelectionManager.GetSelectedElement() != sherman)
                {
                    step.CurrentFeedback = Tutorial.TutorialStep.Feedback.WrongUnit;
                    BattleGlobals.Instance.SelectionManager.ClearSelection();
                }
                // Completes only when the Sherman is selected and its advanced order popups are
                // showing.
                return BattleGlobals.Instance.SelectionManager.GetSelectedElement() == sherman && sherman.AdvancedOrdersPopupsActive;
            },
        });

        //Advanced commands
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = commandButtonsIntro,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                // AreCommandsLocked is static, so this locks commands for every SelectableItem
                // until the next step clears it.
                SelectableItem.AreCommandsLocked = true;
            },
            IsComplete = step =>
            {
                //Keep the advanced orders open while the buttons are explained
                if (BattleGlobals.Instance.SelectionManager.GetSelectedElement() != sherman || !sherman.AdvancedOrdersPopupsActive)
                {
                    // Whenever the Sherman is deselected or its popups close,
                    // HandleIconDoubleTapped is called to bring them back.
                    sherman.HandleIconDoubleTapped();
                }
                // Polled only once the clip has ended, so the step lasts as long as its clip.
                return true;
            },
        });

        //Move fast
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = moveShermanFastClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                // Unlocks both the Sherman's orders and the shared command lock, so the command
                // buttons respond again.
                sherman.AreOrdersLocked = false;
                SelectableItem.AreCommandsLocked = false;
            },
            IsComplete = step =>
            {
                //Only the move fast command is allowed here
                if (sherman.PendingCommand != Command.MoveFast && BattleGlobals.Instance.CameraController.IsPrompting)
                {
                    // A prompt for any other command is cancelled with a disabled-action notice,
                    // and the popup is reopened. Tapping Hunt here, for example, leaves no pending
                    // Hunt.
                    BattleGlobals.Instance.BattleGUI.NotifyDisabledAction();
                    BattleGlobals.Instance.CameraController.CancelCommand();
                    sherman.GetComponent<SelectableItem>().AdvancedOrdersPopupActive = true;
                }
                return BattleGlobals.Instance.CameraController.IsPrompting && sherman.PendingCommand == Command.MoveFast;
            },
        });
        // MoveIsComplete judges a MoveFast move here. While no finger is down and the move-fast
        // prompt has lapsed, HandleCommand arms it again.
        tutorial.AddStep(new MoveTutorialStep(sherman, Command.MoveFast)
        {
            StartSound = moveShermanFastDestinationClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                bool complete = ((MoveTutorialStep)step).MoveIsComplete(step);
                if (complete)
                {
                    // Stop is disabled for the Sherman until the spotting step turns it back on,
                    // and the fast-move waypoint is locked.
                    sherman.IsStopEnabled = false;
                    sherman.CurrentWaypoint.IsLocked = true;
                }
                else if (EasyTouch.GetTouchCount() == 0)
                {
                    //Reissue the command if the player cancelled it
                    if (sherman.PendingCommand != Command.MoveFast || !BattleGlobals.Instance.CameraController.IsPrompting)
                    {
                        sherman.HandleCommand(Command.MoveFast);
                    }
                }
                return complete;
            },
        });

        //Hunt
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = huntShermanIntroClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                // The camera holds on, and the animation starts at, the Sherman's current
                // position.
                step.CameraTargetPos = sherman.transform.position;
                step.AnimationStartWorldPos = sherman.transform.position;
            },
            IsComplete = step =>
            {
                if (BattleGlobals.Instance.SelectionManager.AreAnySelected && BattleGlobals.Instance.SelectionManager.GetSelectedElement() != sherman)
                {
                    step.CurrentFeedback = Tutorial.TutorialStep.Feedback.WrongUnit;
                    BattleGlobals.Instance.SelectionManager.ClearSelection();
                }
                // Requires the Sherman to be selected with its popups open; any other selection is
                // flagged and cleared above.
                return BattleGlobals.Instance.SelectionManager.GetSelectedElement() == sherman && sherman.AdvancedOrdersPopupsActive;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = huntShermanDestinationClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                //Only the hunt command is allowed here
                if (sherman.PendingCommand != Command.Hunt && BattleGlobals.Instance.CameraController.IsPrompting)
                {
                    // As in the move-fast step, any prompt other than Hunt is cancelled and the
                    // popup reopened.
                    BattleGlobals.Instance.BattleGUI.NotifyDisabledAction();
                    BattleGlobals.Instance.CameraController.CancelCommand();
                    sherman.GetComponent<SelectableItem>().AdvancedOrdersPopupActive = true;
                }
                return BattleGlobals.Instance.CameraController.IsPrompting && sherman.PendingCommand == Command.Hunt;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = sherman2WaypointsClip1,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                // The camera returns to where the Sherman stood at Start, not where it stands now.
                step.CameraTargetPos = huntCameraPos;
            },
            IsComplete = step =>
            {
                // Exactly two waypoints are expected, the last with a Hunt command. Until that
                // holds, the Hunt prompt is re-armed whenever it lapses.
                bool complete = sherman.NumberOfWaypoints == 2 && sherman.LastWaypoint.command == Command.Hunt;
                if (complete)
                {
                    // On success, the hunt waypoint is moved to AnimationEndWorldPos and locked,
                    // so the route ends at that fixed point wherever the player tapped.
                    sherman.LastWaypoint.transform.position = step.AnimationEndWorldPos;
                    sherman.LastWaypoint.IsLocked = true;
                    sherman.AreOrdersLocked = true;
                }
                else if (sherman.PendingCommand != Command.Hunt || !BattleGlobals.Instance.CameraController.IsPrompting)
                {
                    sherman.HandleCommand(Command.Hunt);
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = sherman2WaypointsClip2,
            OnStart = step =>
            {
                step.CameraTargetPos = sherman.transform.position;
                // End turn is enabled so the player can unpause; it is disabled again once the
                // game runs.
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
            IsComplete = step =>
            {
                bool complete = !BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });

        //Reverse
        //The player is running the game again, wait until something happens
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = letShermanSpotClip,
            IsComplete = step =>
            {
                bool complete = false;
                // Any element known to the local player whose playerId differs from the local
                // player's Id counts as spotted; one such element is enough.
                foreach (Element element in BattleGlobals.Instance.LocalPlayer.KnownSimulationObjects)
                {
                    if (element.playerId != BattleGlobals.Instance.LocalPlayer.Id)
                    {
                        complete = true;
                    }
                }
                if (complete)
                {
                    // Once an enemy is seen, the Sherman's orders and stop are re-enabled for the
                    // reverse lesson.
                    sherman.AreOrdersLocked = false;
                    sherman.IsStopEnabled = true;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = foundJerryClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Make sure you can unpause the game
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
                step.CameraTargetPos = sherman.transform.position;
                //Look at Jerry on the ridge
                Vector3 facing = panzer1.transform.position - sherman.transform.position;
                // The camera is turned along the horizontal direction from the Sherman to panzer1.
                // For example, a panzer 30 units along x and 40 units higher gives a facing of
                // (1,0,0).
                facing.y = 0;
                facing.Normalize();
                step.CameraFacing = facing;
            },
            IsComplete = step =>
            {
                if (step.TimeElapsed >= 6)
                {
                    BattleGlobals.Instance.IsRealTimePaused = true;
                }
                bool complete = BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = moveCameraToJerryClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                step.AnimationStartWorldPos = panzer1.transform.position;
                // AnimationEndWorldPos is set to the current orbit target, so the animation runs
                // between panzer1 and where the camera is now.
                step.AnimationEndWorldPos = BattleGlobals.Instance.CameraController.OrbitTargetPosition;
            },
            IsComplete = step =>
            {
                // The step passes once the camera orbits within 30 horizontal units of panzer1's
                // live position.
                Vector3 dist = panzer1.transform.position - BattleGlobals.Instance.CameraController.OrbitTargetPosition;
                dist.y = 0;
                return dist.magnitude < 30;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = doubleTapShermanOnRidgeClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                step.AnimationStartWorldPos = new Vector3(sherman.transform.position.x, sherman.transform.position.y + 2, sherman.transform.position.z);
                step.CameraTargetPos = sherman.transform.position;
            },
            IsComplete = step =>
            {
                // The same wrong-unit handling as the earlier Sherman selection steps.
                if (BattleGlobals.Instance.SelectionManager.AreAnySelected && BattleGlobals.Instance.SelectionManager.GetSelectedElement() != sherman)
                {
                    step.CurrentFeedback = Tutorial.TutorialStep.Feedback.WrongUnit;
                    BattleGlobals.Instance.SelectionManager.ClearSelection();
                }
                return BattleGlobals.Instance.SelectionManager.GetSelectedElement() == sherman && sherman.AdvancedOrdersPopupsActive;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = tapOnReverseClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Reverse command
                sherman.AreOrdersLocked = false;
            },
            IsComplete = step =>
            {
                // Unlike the move-fast and hunt steps, other commands are not cancelled here; the
                // step just waits for a Reverse prompt.
                return BattleGlobals.Instance.CameraController.IsPrompting && sherman.PendingCommand == Command.Reverse;
            },
        });
        // MoveIsComplete judges a Reverse move; on success, the waypoint and the Sherman's orders
        // are locked.
        tutorial.AddStep(new MoveTutorialStep(sherman, Command.Reverse)
        {
            StartSound = tapIndicatedAreaClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                bool complete = ((MoveTutorialStep)step).MoveIsComplete(step);
                if (complete)
                {
                    sherman.CurrentWaypoint.IsLocked = true;
                    sherman.AreOrdersLocked = true;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = unpauseGameClip,
            OnStart = step =>
            {
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
            IsComplete = step =>
            {
                // Completes when the game runs again, and end turn is then switched off.
                bool complete = !BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });

        //While they're backing out, explain what's going to happen next
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = backingUpClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                // The camera holds on the Sherman while it backs up under its locked orders.
                step.CameraTargetPos = sherman.transform.position;
            },
        });

        //Ambush
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = setupWelcomeVisitorsClip,
            OnStart = step =>
            {
                //Make sure you can unpause the game
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
            IsComplete = step =>
            {
                // The same 6-second auto-pause pattern, here ahead of the ambush placement.
                if (step.TimeElapsed >= 6)
                {
                    BattleGlobals.Instance.IsRealTimePaused = true;
                }
                bool complete = BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });
        tutorial.AddStep(new MoveTutorialStep(sherman)
        {
            StartSound = moveShermanToAmbushClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                ((MoveTutorialStep)step).InitMoveTutorialStep(step);
                // Orders are unlocked after the move step is initialised, so the player can now
                // place the ambush waypoint.
                sherman.AreOrdersLocked = false;
            },
            IsComplete = step =>
            {
                bool complete = ((MoveTutorialStep)step).MoveIsComplete(step);
                // Whenever no finger is down and the move is not accepted, waypoints and any
                // ordered target are wiped, so a wrong placement never survives a release.
                if (!complete && EasyTouch.GetTouchCount() == 0)
                {
                    sherman.ClearWaypoints();
                    sherman.ClearOrderedTarget();
                }
                else if (complete && EasyTouch.GetTouchCount() == 0)
                {
                    // Orders are locked only when success is seen with no finger down. A success
                    // seen mid-touch still ends the step, and the next step's OnStart locks the
                    // last waypoint.
                    sherman.AreOrdersLocked = true;
                }
                return complete;
            },
        });

        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = rifleAmbushClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Make sure the waypoint from previous steps has a settled position and won't update any more
                sherman.LastWaypoint.IsLocked = true;
                step.CameraTargetPos = charlieLeader.transform.position;
                // The animation starts 7 units above the rifle leader; the camera holds on the
                // leader.
                step.AnimationStartWorldPos = new Vector3(charlieLeader.transform.position.x, charlieLeader.transform.position.y + 7, charlieLeader.transform.position.z);
            },
            IsComplete = step =>
            {
                if (BattleGlobals.Instance.SelectionManager.AreAnySelected && BattleGlobals.Instance.SelectionManager.GetSelectedElement() != charlieLeader)
                {
                    step.CurrentFeedback = Tutorial.TutorialStep.Feedback.WrongUnit;
                    BattleGlobals.Instance.SelectionManager.ClearSelection();
                }
                // Needs the rifle leader selected with its popups open; any other selection is
                // flagged and cleared.
                return BattleGlobals.Instance.SelectionManager.GetSelectedElement() == charlieLeader && charlieLeader.AdvancedOrdersPopupsActive;
            },
        });

        //Hide
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = tapInfoButtonClip,
            IsComplete = step =>
            {
                // Waits until the info window shows the rifle leader; info for any other unit
                // keeps the step waiting.
                return BattleGlobals.Instance.ElementInfoGUI.Element == charlieLeader;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = unitInfoIntroClip,
            IsComplete = step =>
            {
                //Wait until the window closes
                return BattleGlobals.Instance.ElementInfoGUI.Element == null;
            },
            OnStart = step =>
            {
                //Make sure rifle doesn't page out, or charlie is leader so it overrides orders
                charlieLeader.AreOrdersLocked = false;
                // Orders are unlocked while IsMoveEnabled is off; the next step then waits for the
                // leader to be hiding.
                charlieLeader.IsMoveEnabled = false;
            },
        });
        //Explain about hide and waiting for an opportunity
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = rifleHideClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                // Completes as soon as the leader reports IsHiding, and the leader's orders are
                // then locked.
                bool complete = charlieLeader.IsHiding;
                if (complete)
                {
                    //Make sure rifle stays where we asked
                    charlieLeader.AreOrdersLocked = true;
                }
                return complete;
            },
            OnStart = step =>
            {
                //Make sure you can unpause the game
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = hideModeSummaryClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            IsComplete = step =>
            {
                // Completes when the player unpauses, with end turn disabled again.
                bool complete = !BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
            OnStart = step =>
            {
                step.CameraTargetPos = charlieLeader.transform.position;
                step.AnimationStartWorldPos = new Vector3(charlieLeader.transform.position.x, charlieLeader.transform.position.y + 7, charlieLeader.transform.position.z);
            },
        });
        // No IsComplete is set; OnStart only clears IsInvincible on the first two enemy vehicles
        // through one chained assignment.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = targetAdviceClip,
            OnStart = step =>
            {
                //Let the enemy be destroyed from now on
                panzer1.IsInvincible = germanHalftrack.IsInvincible = false;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = hereTheyComeClip,
            IsComplete = step =>
            {
                //See if they are close
                bool complete = false;
                // Completes when any enemy element known to the local player comes within 100
                // horizontal units of charlieBuilding; the loop stops at the first match.
                foreach (Element element in BattleGlobals.Instance.LocalPlayer.KnownSimulationObjects)
                {
                    if (element.playerId != BattleGlobals.Instance.LocalPlayer.Id)
                    {
                        Vector3 dist = element.transform.position - charlieBuilding.transform.position;
                        dist.y = 0;
                        if (dist.magnitude < 100)
                        {
                            complete = true;
                            break;
                        }
                    }
                }
                if (complete)
                {
                    //To get to infobutton
                    sherman.AreOrdersLocked = false;
                }
                return complete;
            },
            OnStart = step =>
            {
                // The baseline is every munition count carried by the Sherman and the rifle leader
                // as this step starts. For example, 40 shells plus 200 rounds gives 240.
                ammoCount = 0;
                foreach (Munition munition in sherman.Munitions)
                {
                    ammoCount += munition.numAvailable;
                }
                foreach (Munition munition in charlieLeader.Munitions)
                {
                    ammoCount += munition.numAvailable;
                }
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = eatLeadClip,
            IsComplete = step =>
            {
                //See if they fired
                bool complete = false;
                // The same sum is taken again on each poll. Any drop below the baseline, such as
                // 239 after one shot, counts as having fired. Only the leader's munitions are
                // counted, not the rest of the squad's.
                int currentAmmoCount = 0;
                foreach (Munition munition in sherman.Munitions)
                {
                    currentAmmoCount += munition.numAvailable;
                }
                foreach (Munition munition in charlieLeader.Munitions)
                {
                    currentAmmoCount += munition.numAvailable;
                }
                if (currentAmmoCount < ammoCount)
                {
                    complete = true;
                }
                return complete;
            },
        });

        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = getSomeClip,
            IsComplete = step =>
            {
                //Check if any enemy is still alive.  If not, give a gnetle reminder that there's an enemy up on the ridge
                bool complete = false;
                // Here, complete means some known enemy is neither Dead nor Burning. The step
                // returns the negation, so it ends only when every enemy the player knows of is
                // down.
                foreach (Element element in BattleGlobals.Instance.LocalPlayer.KnownSimulationObjects)
                {
                    if (element.playerId != BattleGlobals.Instance.LocalPlayer.Id && element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
                        element.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning)
                    {
                        complete = true;
                        break;
                    }
                }
                // The leader is looked up again on every poll, and the field keeps whichever
                // member is leader for all later steps.
                charlieLeader = null;
                //Find rifle leader, which may have died
                foreach (Element element in charlieSquad.GetComponentsInChildren<Element>())
                {
                    if (element.IsLeader)
                    {
                        charlieLeader = element;
                    }
                }
                // Once no known enemy is left, the leader's suppression is raised to at least 0.2;
                // a higher value is left alone.
                if (!complete && charlieLeader.Suppression < .2f)
                {
                    charlieLeader.Suppression = .2f; //So people know to be upset
                }
                // After 90 seconds with a live enemy still known, the remaining vehicle is destroyed
                // so the step cannot stall; 1000 damage per component is meant to be well above what
                // any component absorbs.
                if (complete && step.TimeElapsed > 90 && panzer1.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
                    panzer1.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning)
                {
                    //Jerry still hasn't shot at anyone, kill him off
                    foreach (ElementComponent child in panzer1.GetComponentsInChildren<ElementComponent>())
                    {
                        // The 1000 damage is applied to every ElementComponent under panzer1.
                        child.AbsorbDamage(1000);
                    }
                }
                // The same 90-second rule applies to germanHalftrack, independently of panzer1.
                if (complete && step.TimeElapsed > 90 && germanHalftrack.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
                    germanHalftrack.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning)
                {
                    //Jerry still hasn't shot at anyone, kill him off
                    foreach (ElementComponent child in germanHalftrack.GetComponentsInChildren<ElementComponent>())
                    {
                        child.AbsorbDamage(1000);
                    }
                }
                return !complete;
            },
            OnStart = step =>
            {
                //Make sure you can unpause the game
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
                //Hide building, better rifle targeting
                if (charlieSacrificialLamb.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead)
                {
                    // Every component of the sacrificial rifleman takes 1000 damage as the step
                    // starts, unless its state is already Dead.
                    foreach (ElementComponent child in charlieSacrificialLamb.GetComponentsInChildren<ElementComponent>())
                    {
                        child.AbsorbDamage(1000);
                    }
                }
            },
        });

        //Check the casualty report
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = waitForIt2Clip,
            IsComplete = step =>
            {
                // The same 6-second auto-pause, ahead of the casualty report.
                if (step.TimeElapsed >= 6)
                {
                    BattleGlobals.Instance.IsRealTimePaused = true;
                }
                bool complete = BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = checkCasualtiesClip,
            IsComplete = step =>
            {
                //Wait until the info window for this squad is open
                return BattleGlobals.Instance.ElementInfoGUI.Element == charlieLeader;
            },
        });
        // Completes when the info window no longer shows any element.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = explainCasualtiesClip,
            IsComplete = step =>
            {
                //Wait until the window closes
                return BattleGlobals.Instance.ElementInfoGUI.Element == null;
            },
        });

        //Target
        tutorial.AddStep(new MoveBuildingTutorialStep(fo, church)
        {
            StartSound = foIntoClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Enable FO
                foSquad.SetActive(true);
                //Enable targetting
                foreach (Element element in charlieSquad.GetComponentsInChildren<Element>())
                {
                    // The rifles lose invincibility and may break from here on, and the Sherman
                    // loses invincibility too.
                    element.IsInvincible = false;
                    element.CanBreak = true;
                }
                sherman.IsInvincible = false;
            },
            IsComplete = step =>
            {
                // On success, the observer's orders and last waypoint are locked, and that
                // waypoint's command becomes MoveFast.
                bool complete = ((MoveBuildingTutorialStep)step).MoveIsComplete(step);
                if (complete)
                {
                    fo.AreOrdersLocked = true;
                    fo.LastWaypoint.IsLocked = true;
                    fo.LastWaypoint.command = Command.MoveFast;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = doubleTapFoClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Unpause for people who waited too long
                BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
            },
            IsComplete = step =>
            {
                // Completes when the player unpauses; end turn is then disabled.
                bool complete = !BattleGlobals.Instance.IsRealTimePaused;
                if (complete)
                {
                    //Disable, as it's not relevant
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = false;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = planAheadFoClip,
            IsComplete = step =>
            {
                // Ends once the observer actually occupies the church, not merely when its
                // waypoint reaches it.
                return fo.OccupiedBuilding == church;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = doubleTapShermanClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                step.CameraTargetPos = fo.transform.position;
            },
            IsComplete = step =>
            {
                // Only the observer's popup state is checked, not which unit is selected.
                return fo.AdvancedOrdersPopupsActive;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = tapTargetButtonClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                //Target
                fo.AreOrdersLocked = false;
                // Orders are unlocked but moving is disabled, and the step waits until the
                // observer's pending command is Target.
                fo.IsMoveEnabled = false;
            },
            IsComplete = step =>
            {
                return fo.PendingCommand == Command.Target;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = tapFoTargetClip,
            CameraAnimation = Tutorial.TutorialStep.CameraAnimationType.Hold,
            OnStart = step =>
            {
                step.CameraTargetPos = fo.transform.position;
            },
            IsComplete = step =>
            {
                bool complete = false;
                // The target is judged only while the observer is in one of four states: Idle,
                // CrouchIdle, ProneIdle or Spotting.
                if (fo.BehaviorState == BehaviorStateSnapshot.BehaviorState.Idle ||
                    fo.BehaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle ||
                    fo.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle ||
                    fo.BehaviorState == BehaviorStateSnapshot.BehaviorState.Spotting)
                {
                    // As for the observer itself, a target is placed once its x is above zero.
                    if (fo.OrderedTargetPos.x > 0)
                    {
                        // Any target within 20 horizontal units of jerryPosition passes. A target
                        // 12 along x and 16 along z from it is exactly 20 away, passes, and is
                        // then snapped onto jerryPosition.
                        Vector3 dist = fo.OrderedTargetPos - jerryPosition;
                        dist.y = 0;
                        if (dist.magnitude <= 20)
                        {
                            //Success
                            fo.OrderedTargetPos = jerryPosition;
                            complete = true;
                        }
                        else
                        {
                            //Wrong location
                            step.CurrentFeedback = Tutorial.TutorialStep.Feedback.WrongLocation;
                            // A target too far away is cleared and flagged WrongLocation, so the
                            // player has to place it again.
                            fo.ClearOrderedTarget();
                        }
                    }
                }
                if (complete)
                {
                    //Enable the rest
                    panzer2.gameObject.SetActive(true);
                    // On success, the remaining enemy vehicles and every squad in germanSquads are
                    // switched on. End turn is enabled and the observer's orders are locked.
                    panzer3.gameObject.SetActive(true);
                    germanHalftrack2.gameObject.SetActive(true);
                    germanHalftrack3.gameObject.SetActive(true);
                    foreach (GameObject go in germanSquads)
                    {
                        go.SetActive(true);
                    }
                    BattleGlobals.Instance.BattleGUI.IsEndTurnEnabled = true;
                    fo.AreOrdersLocked = true;
                }
                return complete;
            },
        });
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = foTargettedClip,
            IsComplete = step =>
            {
                //Keep the FO on target
                fo.OrderedTargetPos = jerryPosition;
                // The target is re-pinned to jerryPosition on every poll. The battery counts as
                // spent once no munition has any rounds available.
                bool hasAmmo = false;
                foreach (Munition munition in supportBattery.Munitions)
                {
                    if (munition.numAvailable > 0)
                    {
                        hasAmmo = true;
                        break;
                    }
                }
                // Ends when the battery is spent or the observer is dead; the target is then
                // cleared and its orders unlocked.
                bool complete = !hasAmmo || fo.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead;
                if (complete)
                {
                    //The support battery is done, or the FO took a nap while it was coming in
                    fo.ClearOrderedTarget();
                    fo.AreOrdersLocked = false;
                }
                return complete;
            },
        });

        //Victory, losing games
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = runTheShowClip,
            OnStart = step =>
            {
                //Most of the enemies should be heckled off by now, kill panzer 3
                if (panzer3.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead &&
                    panzer3.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning)
                {
                    // panzer3 is destroyed outright if it is not already Dead or Burning.
                    foreach (ElementComponent child in panzer3.GetComponentsInChildren<ElementComponent>())
                    {
                        child.AbsorbDamage(1000);
                    }
                }
                // Each reinforcement squad is activated. CameraTargetPos is overwritten on each
                // pass, so it ends on the last squad, and is left unset here when the array is
                // empty.
                foreach (GameObject squad in reinforcements)
                {
                    squad.SetActive(true);
                    step.CameraTargetPos = squad.transform.position;
                }
                // CanSurrender is a static flag on Conductor, switched on here for the rest of the
                // battle.
                Conductor.CanSurrender = true; //All done with the button
            },
        });
        // A step with only a start sound and no callbacks.
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            StartSound = reinforcementsClip,
        });

        Debug.Log("Tutorial add victory / defeated step");
        //VictoryDefeated
        tutorial.AddStep(new Tutorial.TutorialStep()
        {
            OnStart = step =>
            {
                // OnStart subscribes a handler to the after-action report's OnStarted event. The
                // step stays incomplete until that handler has run and set the flag.
                BattleGlobals.Instance.BattleGUI.AAR.OnStarted += () =>
                {
                    //Make it so the player remembers
                    Globals.Instance.HasCompletedBootcamp = true;
                    // Only a strictly higher blue score gets the victory clip; equal scores, such
                    // as 5 to 5, fall through to the defeat clip.
                    if (BattleGlobals.Instance.BattleGUI.AAR.BlueScore > BattleGlobals.Instance.BattleGUI.AAR.RedScore)
                    {
                        tutorial.AddStep(new Tutorial.TutorialStep()
                        {
                            StartSound = victoryClip,
                        });
                    }
                    else
                    {
                        tutorial.AddStep(new Tutorial.TutorialStep()
                        {
                            StartSound = defeatClip,
                        });
                    }
                    // Set only after the follow-up step has been added, so this step cannot
                    // complete before that step exists.
                    victoryOrDefeatStepAdded = true;
                };
            },
            IsComplete = step =>
            {
                return victoryOrDefeatStepAdded;
            },
        });
    }
}
