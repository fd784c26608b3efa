/*
 * Drives the scenario-selection screen. Tapping a row stores that scenario in Globals, shows its
 * thumbnail and highlights only that row. The play button either opens the not-purchased panel or
 * moves on. The purchase and restore buttons show a wait message and schedule a ScenarioManager
 * request that Update starts a couple of frames later; the request's callback then moves on or
 * shows the store's message. Update also puts the store price into the purchase label once one
 * arrives. While the Scenario page is showing and no store request is outstanding, it keeps a
 * scenario selected and resets player and network settings every frame.
 */
using UnityEngine;
using CombatMissionCommon;

public class ScenarioDesc : MonoBehaviour
{
	public ScenarioRow[] scenarioRows;

	public UIButtonAdapter playButton;

	public UIPanel descPanel;

	public UIPanel notPurchasedPanel;
	
	public UIButtonAdapter purchaseButton;

	public UIButtonAdapter restoreButton;

	public UIButtonAdapter dismissPurchasePanelButton;
	
	public UILabel purchaseLabel;

	public UIScrollView descPanelScrollView;

	/// <summary>
	/// The label text as read at Start, before the price placeholder is formatted in. It is put
	/// back when the purchase panel is dismissed or a networked selection is accepted.
	/// </summary>
	private string origPurchaseText;

	/// <summary>
	/// The frame on which Update starts a restore request; zero means none is scheduled.
	/// </summary>
	private int restorePurchasesFrame;

	private int purchaseFrame;

	/// <summary>
	/// Set from the frame a store request starts until its callback runs. While it is set, Update
	/// skips the Scenario-page resets.
	/// </summary>
	private bool isAsyncWorkPending;
	
	private bool hasLoadedPrice;

	private string stillLoadingText;

	public UISprite thumbnailSprite;

	void Start()
	{
		origPurchaseText = purchaseLabel.text;

		// Set up scenario buttons
		foreach (ScenarioRow row in scenarioRows)
		{
			// Copying into a local gives each delegate its own row. Under older C# compilers every
			// closure over the foreach variable would share the last row.
			ScenarioRow thisRow = row;
			thisRow.GetComponent<UIButtonAdapter>().OnButtonTapped += delegate()
			{
				ScenarioManager.ScenarioId scenarioId = thisRow.scenarioId;
				thumbnailSprite.spriteName = thisRow.thumbnailSpriteName;
				Globals.Instance.SelectedScenarioId = scenarioId;
				
				foreach (ScenarioRow scenario in scenarioRows)
				{
					scenario.IsSelected = (scenario == thisRow);
				}
				
				descPanelScrollView.ResetPosition();
			};
		}

		playButton.OnButtonTapped += HandlePlayButtonTapped;

		// Purchase
		purchaseButton.OnButtonTapped += delegate()
		{
			purchaseLabel.text = LocalizationManager.Instance.GetString("PleaseWait");
			// Update starts the purchase once Time.frameCount reaches this value. It checks with
			// >=, so a skipped frame still triggers it.
			purchaseFrame = Time.frameCount + 2;
		};
		restoreButton.OnButtonTapped += delegate()
		{
			purchaseLabel.text = LocalizationManager.Instance.GetString("PleaseWait");
			restorePurchasesFrame = Time.frameCount + 2;
		};
		dismissPurchasePanelButton.OnButtonTapped += delegate()
		{
			purchaseLabel.text = origPurchaseText;
			notPurchasedPanel.gameObject.SetActive(false);
		};
		
		stillLoadingText = LocalizationManager.Instance.GetString("Loading...");
		// The price is not known yet, so the loading text fills the placeholder. Update later
		// swaps it for the real price.
		purchaseLabel.text = string.Format(LocalizationManager.Instance.GetString("UnpurchasedScenario"), stillLoadingText);
	}

	/// <summary>
	/// Needs at least one row. Selects row 0 in both the UI and Globals and deselects every other
	/// row.
	/// </summary>
	private void SelectFirstScenario()
	{
		scenarioRows[0].IsSelected = true;
		Globals.Instance.SelectedScenarioId = scenarioRows[0].scenarioId;

		for (int i = 1; i < scenarioRows.Length; ++i)
		{
			scenarioRows[i].IsSelected = false;
		}
	}

	void Update()
	{
		// Update store stuff
		if (!hasLoadedPrice)
		{
			// Waits until ScenarioManager reports a real price, not "N/A" and not the loading
			// text. Then it replaces the loading text inside the labels once; hasLoadedPrice stops
			// any further checks.
			if (ScenarioManager.LocalizedPrice != "N/A" &&
			    ScenarioManager.LocalizedPrice != stillLoadingText)
			{
				Debug.Log("Replacing localizedPrice");
				origPurchaseText = origPurchaseText.Replace(stillLoadingText, ScenarioManager.LocalizedPrice);
				purchaseLabel.text = purchaseLabel.text.Replace(stillLoadingText, ScenarioManager.LocalizedPrice);
				hasLoadedPrice = true;
			}
		}

		if (restorePurchasesFrame > 0 &&
		    Time.frameCount >= restorePurchasesFrame)
		{
			restorePurchasesFrame = 0;
			isAsyncWorkPending = true;

			// If the selected scenario is licensed afterwards, the flow continues as if Play had
			// been accepted; otherwise the store's message replaces the label text.
			ScenarioManager.RestorePurchases(delegate(string result)
			{
				isAsyncWorkPending = false;
				if (ScenarioManager.IsLicensed(Globals.Instance.SelectedScenarioId))
				{
					HandleScenarioSelected();
				}
				else
				{
					purchaseLabel.text = result.ToString();
				}
			});
		}

		if (purchaseFrame > 0 &&
		    Time.frameCount >= purchaseFrame)
		{
			purchaseFrame = 0;
			isAsyncWorkPending = true;

			ScenarioManager.Purchase("ScenarioPack1", delegate(string result)
			{
				Debug.Log("Handling purchase with result [" + result + "]");
				isAsyncWorkPending = false;
				if (ScenarioManager.IsLicensed(Globals.Instance.SelectedScenarioId))
				{
					HandleScenarioSelected();
				}
				else
				{
					purchaseLabel.text = result.ToString();
				}
			});
		}

		// This runs on every frame the page is showing. It is held off while a purchase or restore
		// is pending, so state is not cleared in the middle of a request.
		if (SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.Scenario &&
		    !isAsyncWorkPending)
		{
			// Sanity check scenario selections
			if (Globals.Instance.SelectedScenarioId == ScenarioManager.ScenarioId.Any)
			{
				// Any means no concrete scenario is chosen, so the first row is forced.
				SelectFirstScenario();
			}
			
			// Reset players so we get new random seeds per game
			Globals.Instance.ClearPlayers();
			
			// Reset network settings
			Globals.Instance.GameOnlineId = 0;
			Globals.Instance.ConnectionType = ConnectionType.None;
		}
	}

	private void HandlePlayButtonTapped()
	{
		bool shouldGoToNextScreen = true;

		// Get the scenario to check purchased status
		if (!ScenarioManager.IsLicensed(Globals.Instance.SelectedScenarioId))
		{
			notPurchasedPanel.gameObject.SetActive(true);
			shouldGoToNextScreen = false;
		}

		if (shouldGoToNextScreen)
		{
			HandleScenarioSelected();
		}
	}

	/// <summary>
	/// If CreateGame is on the page stack, the selection is for a networked game: it is tracked and
	/// the screen goes back. Otherwise the chosen scenario loads at once.
	/// </summary>
	private void HandleScenarioSelected()
	{
		if (SplashGUIGlobals.Instance.PageStackContains(SplashGUIGlobals.Page.CreateGame))
		{
			AnalyticsManager.Instance.TrackEvent("Network:SelectScenario:" + Globals.Instance.SelectedScenarioId);
			purchaseLabel.text = origPurchaseText;
			SplashGUIGlobals.Instance.TransitionBack();
		}
		else
		{
			SplashGUIGlobals.Instance.LoadScenario(Globals.Instance.SelectedScenarioId);
		}
	}
}
