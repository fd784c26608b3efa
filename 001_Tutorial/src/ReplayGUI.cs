/*
 * Runs the replay list page, filling a fixed pool of ReplayRow objects from the PlaybackManager on
 * the same GameObject. Update rebuilds the list each time the Replays page becomes current.
 * IsLoadingGame switches between watching any replay and resuming only unfinished games against an
 * AI player. Watch and Load both send the selected row's scenario and file through ViewReplay,
 * which sets the shared Globals and loads the scenario. While the LoadingReplay page is current,
 * Update opens the file in filenameToView or goes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class ReplayGUI : MonoBehaviour
{
    public UIButtonAdapter watchButton;
    public UIButtonAdapter shareButton;
    public UIButtonAdapter loadButton;

    /// <summary>
    /// Static mode switch read by LoadReplays and by Update to decide which action button is
    /// visible.
    /// </summary>
    public static bool IsLoadingGame;

    /// <summary>
    /// Fixed pool of rows filled in order; replays beyond its length are not shown.
    /// </summary>
    public ReplayRow[] availableRows;

    /// <summary>
    /// Index of the next unused pool row, reset by ClearReplayRows.
    /// </summary>
    private int usedRowIndex;

    private List<ReplayRow> rows = new List<ReplayRow>();
    private bool hasLoaded;
    private string pendingShareFilename;

    private StringBuilder filenameToView = new StringBuilder(1024);

    private void LoadReplays() {
        ClearReplayRows();

        foreach(PlaybackManager.Replay replay in this.GetComponent<PlaybackManager>().AvailableReplays) {
            // Watching includes every replay. Loading includes only replays with turns left and an
            // AI player.
            bool include = replay.turnsRemaining > 0 || !IsLoadingGame;

            if(include && IsLoadingGame && !replay.hasAIPlayer) {
                include = false;
            }

            if(include) {
                string status = string.Empty;
                if(replay.turnsRemaining <= 0) {
                    status = LocalizationManager.Instance.GetString("Finished");
                }
                else if(replay.turnsRemaining == 1) {
                    status = LocalizationManager.Instance.GetString("LastTurn");
                }
                else {
                    status = string.Format(LocalizationManager.Instance.GetString("TurnsRemaining"), replay.turnsRemaining);
                }

                string player1 = replay.player1Name;
                // Names longer than 14 characters are cut to 11 plus "...", which keeps the shown
                // name at 14.
                if(player1.Length > 14) {
                    player1 = player1.Substring(0, 11) + "...";
                }
                string player2 = replay.player2Name;
                if(player2.Length > 14) {
                    player2 = player2.Substring(0, 11) + "...";
                }


                ReplayRow row = AddReplayRow(replay, replay.when, replay.scenarioName, "\"" + player1 + "\" " + "vs." + " \"" + player2 + "\"", status);
                // A null row means the pool is full, so the remaining replays are dropped.
                if(row == null) {
                    break;
                }

                rows.Add(row);
            }
            else {
                Debug.Log("Skipping " + replay);
            }
        }

        // The first row starts selected so Watch or Load has a target.
        if(rows.Count > 0) {
            rows[0].IsSelected = true;
        }

        // Stops Update from rebuilding the list every frame until the page is left.
        hasLoaded = true;
    }

    private void ViewReplay(string scenario, string filename) {
        // Globals are set before LoadScenario so the loaded scenario sees the replay file and
        // connection type.
        Globals.Instance.ConnectionType = CombatMissionCommon.ConnectionType.None;
        Globals.Instance.SelectedScenarioId = ScenarioManager.GetScenarioId(scenario);
        Globals.Instance.ReplayFilename = filename;
        SplashGUIGlobals.Instance.LoadScenario(Globals.Instance.SelectedScenarioId);
    }

    private void Start() {
        foreach(ReplayRow row in availableRows) {
            // Copied into a local so each handler captures its own row.
            ReplayRow thisRow = row;
            // A tap selects this row and clears the others in the filled list.
            thisRow.GetComponent<UIButtonAdapter>().OnButtonTapped += () => {
                foreach(ReplayRow other in rows) {
                    other.IsSelected = other == thisRow;
                }
            };
        }
        ClearReplayRows();

        watchButton.OnButtonTapped += () => {
            if(!SplashGUIGlobals.Instance.IsTransitioning) {
                foreach(ReplayRow row in rows) {
                    if(row.IsSelected) {
                        Globals.Instance.IsResumingGame = false;
                        ViewReplay(row.Where, row.Replay.filename);
                        break;
                    }
                }
            }
        };

        loadButton.OnButtonTapped += () => {
            if(!SplashGUIGlobals.Instance.IsTransitioning) {
                foreach(ReplayRow row in rows) {
                    if(row.IsSelected) {
                        Globals.Instance.IsResumingGame = true;
                        ViewReplay(row.Where, row.Replay.filename);
                        break;
                    }
                }
            }
        };

        // The share button starts hidden.
        shareButton.gameObject.SetActive(false);
    }

    private void Update() {
        watchButton.gameObject.SetActive(!IsLoadingGame);
        loadButton.gameObject.SetActive(IsLoadingGame);

        // A pending share is carried out once the LoadingReplay page settles, and the page is then
        // left.
        if(!SplashGUIGlobals.Instance.IsTransitioning && pendingShareFilename != null && SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.LoadingReplay) {
            this.GetComponent<PlaybackManager>().ShareReplay(pendingShareFilename);
            pendingShareFilename = null;
            SplashGUIGlobals.Instance.TransitionBack();
        }

        if(!SplashGUIGlobals.Instance.IsTransitioning && SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.LoadingReplay) {
            string fn = filenameToView.ToString();
            Debug.Log("Viewing [" + fn + "]");

            // Android
            fn = fn.Replace("file://localhost", string.Empty);
            // Windows
            fn = fn.Replace("file://", string.Empty);

            if(File.Exists(fn)) {
                // DecompressReplay's result is what Read parses and what ViewReplay stores as
                // ReplayFilename.
                string decompressedReplay = this.GetComponent<PlaybackManager>().DecompressReplay(fn);
                PlaybackManager.Replay replay = this.GetComponent<PlaybackManager>().Read(decompressedReplay, false, false);
                if(replay == null) {
                    Debug.LogError("Failed to load replay");
                    SplashGUIGlobals.Instance.TransitionBack();
                }
                else {
                    Debug.Log("Viewing replay");
                    ViewReplay(replay.scenarioName, decompressedReplay);
                }
            }
            else {
                Debug.LogError("Failed to find replay file");
                SplashGUIGlobals.Instance.TransitionBack();
            }
        }

        // Leaving the Replays page clears hasLoaded, so the next visit rebuilds the list.
        if(SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.Replays) {
            if(!hasLoaded) {
                LoadReplays();
            }
        }
        else {
            hasLoaded = false;
        }
    }

   
    /// <summary>
    /// Returns null once the pool is used up; otherwise it shows the next row and fills it.
    /// </summary>
    private ReplayRow AddReplayRow(PlaybackManager.Replay replay, DateTime when, string scenarioName, string players, string status) {
        ReplayRow row = null;
        if(usedRowIndex < availableRows.Length) {
            row = availableRows[usedRowIndex++];
            row.gameObject.SetActive(true);

            // Formats the date as abbreviated month and day, such as "Mar 5".
            row.When = string.Format("{0:MMM d}", when);
            row.Where = scenarioName;
            row.Who = players;
            row.Status = status;
            row.Replay = replay;
        }

        return row;
    }

    /// <summary>
    /// Hides and deselects every pool row and empties the list, so LoadReplays starts again from
    /// index 0.
    /// </summary>
    private void ClearReplayRows() {
        rows.Clear();
        usedRowIndex = 0;
        foreach(ReplayRow row in availableRows) {
            row.IsSelected = false;
            row.gameObject.SetActive(false);
        }
    }
}
