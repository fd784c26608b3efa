/*
 * Identifies scenarios and holds the store state that decides which scenarios are unlocked.
 * Outside the editor, Start hooks the GoogleIABManager events once and initialises billing. When
 * billing is supported, an inventory query is scheduled ten frames later; its result fills in the
 * price and may mark the scenario pack as owned. Purchase and RestorePurchases only record a
 * callback. On the SplashGUI scene, Update issues the store purchase and polls CheckPurchaseResult
 * and CheckRestoreResult each frame, then hands the text result to the stored callback once. All
 * store state is static, so every instance shares it. The rest maps ids to titles and scene names
 * and back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using CombatMissionCommon;

public class ScenarioManager : MonoBehaviour
{
	/// <summary>
	/// Values count up from Any = 0, so CrossroadsVillage is 1 and Bootcamp is 11. Max is 12, the
	/// count including Any. RandomScenarioId depends on this order.
	/// </summary>
	public enum ScenarioId
	{
		Any,

		// These must match the scenario ids
		CrossroadsVillage,
		RavensteinBridge,
		MorningOfThe902nd,
		UncleRedBeach,
		PanzerAce,
		OffTheBeach,
		BattlegroupScholze,
		PurpleHeartHill,
		Grandcamp,
		DirectFromDetroit,
		Bootcamp,

		// Max number of scenarios including Any
		Max,

		Invalid = 255,
	}

	/// <summary>
	/// The cached licence answer for premium scenarios. It is valid only while isPurchaseCached is
	/// true.
	/// </summary>
	private static bool hasScenarioPack1 = false;

	private static bool isPurchaseCached = false;

	/// <summary>
	/// The store price text. It holds the loading text until an inventory query supplies the first
	/// SKU's price; ScenarioDesc compares against both.
	/// </summary>
	private static string localizedPrice = "Loading...";
	
	private static StringBuilder localizedPriceBuilder = new StringBuilder(1024);

	private static string stillLoadingText;

	private static StringBuilder purchaseResultBuilder = new StringBuilder(1024);

	private static StringBuilder restoreResultBuilder = new StringBuilder(1024);

	/// <summary>
	/// The callback from the latest Purchase call. Update clears it after the first result, so it
	/// fires once.
	/// </summary>
	private static StoreResultHandler purchaseHandler;

	private static StoreResultHandler restoreHandler;

	/// <summary>
	/// Set by Purchase. Update turns it into a real store purchase once a price has arrived.
	/// </summary>
	private static bool isPendingPurchase;

	private static bool isPendingRestore;

	private static bool isPurchasingInitialized;

	/// <summary>
	/// Once set, it is never cleared in this class. From then on both Check methods report it on
	/// every call.
	/// </summary>
	private static string purchaseNotSupportedError;

	private static bool areEventsHooked;

	private static string purchaseResult;

	/// <summary>
	/// The frame on which Update runs the inventory query; zero means none is scheduled.
	/// </summary>
	private static int restorePurchasesFrame;

	public delegate void StoreResultHandler(string result);

	void Awake()
	{
	}

	void Start()
	{
		stillLoadingText = LocalizationManager.Instance.GetString("Loading...");
		localizedPrice = stillLoadingText;
		InitializePurchasing();
	}

	/// <summary>
	/// Unhooks every store event and clears areEventsHooked, so a later GetProducts hooks them
	/// again without doubling handlers.
	/// </summary>
	void OnDisable()
	{
		GoogleIABManager.billingSupportedEvent -= HandleBillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= HandleBillingNotSupported;
		GoogleIABManager.purchaseSucceededEvent -= HandlePurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= HandlePurchaseFailed;
 		GoogleIABManager.queryInventorySucceededEvent -= HandleQueryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent -= HandleQueryInventoryFailed;
		areEventsHooked = false;
	}

	private static void HandleBillingSupported()
	{
		isPurchasingInitialized = true;
		// Update compares with ==, so the query runs only on exactly this frame.
		restorePurchasesFrame = Time.frameCount + 10;
	}

	private static void HandleBillingNotSupported(string msg)
	{
		// Cuts everything from "(response" onward, but only when that text is not at the very
		// start. For example, "Purchase failed (response ...)" becomes "Purchase failed ".
		if (msg != null && msg.IndexOf("(response") > 0)
		{
			msg = msg.Substring(0, msg.IndexOf("(response"));
		}
		Debug.Log("Got billing NOT supported event [" + msg + "]");
		purchaseNotSupportedError = msg;
	}

	private static void HandlePurchaseSucceeded(GooglePurchase purchase)
	{
		Debug.Log("Got purchase succeeded");
		PlayerPrefs.SetInt("ScenarioPack1", 1);
		// Marking the cache as filled makes IsLicensed use this true value without reading
		// PlayerPrefs.
		hasScenarioPack1 = isPurchaseCached = true;
		purchaseResult = LocalizationManager.Instance.GetString("Purchased");
	}

	private static void HandlePurchaseFailed(string msg)
	{
		if (msg != null && msg.IndexOf("(response") > 0)
		{
			msg = msg.Substring(0, msg.IndexOf("(response"));
		}
		Debug.Log("Got purchase failed [" + msg + "]");
		purchaseResult = msg;
	}

	/**
	 * Handler for queryInventory().
	 */
	private static void HandleQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skuInfos)
	{
		Debug.Log("Query inventory succeeded");
		foreach (GoogleSkuInfo skuInfo in skuInfos) {
 			Debug.Log("Received SKU: " + skuInfo.description + "," + skuInfo.price + "," + skuInfo.title);
 		}
 
		if (skuInfos != null && skuInfos.Count > 0)
		{
			// Only the first SKU's price is used.
			localizedPrice = skuInfos [0].price;
		}

		// Any returned purchase counts as owning the scenario pack. It is saved to PlayerPrefs so
		// IsLicensed finds it later.
		if (purchases != null && purchases.Count > 0)
		{
			PlayerPrefs.SetInt("ScenarioPack1", 1);
			hasScenarioPack1 = isPurchaseCached = true;
		}
	}

	private static void HandleQueryInventoryFailed(string msg)
	{
		if (msg != null && msg.IndexOf("(response") > 0)
		{
			msg = msg.Substring(0, msg.IndexOf("(response"));
		}
		Debug.Log("Query inventory failed [" + msg + "]");
		// Writing the message here and setting purchaseNotSupportedError makes CheckRestoreResult
		// report it on the next SplashGUI frame.
		restoreResultBuilder.Length = 0;
		restoreResultBuilder.Append(msg);
		purchaseNotSupportedError = msg;
	}

	private static void GetProducts()
	{
		Debug.Log("Getting products...");

		// The guard keeps handlers from being added twice when purchasing is initialised again.
		if (!areEventsHooked)
		{
			GoogleIABManager.billingSupportedEvent += HandleBillingSupported;
			GoogleIABManager.billingNotSupportedEvent += HandleBillingNotSupported;
			GoogleIABManager.purchaseSucceededEvent += HandlePurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent += HandlePurchaseFailed;
	 		GoogleIABManager.queryInventorySucceededEvent += HandleQueryInventorySucceeded;
			GoogleIABManager.queryInventoryFailedEvent += HandleQueryInventoryFailed;
			areEventsHooked = true;
		}

		GoogleIAB.setAutoVerifySignatures(true);
		GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY");
	}

	private static void GetLocalizedPrice(StringBuilder localizedPriceBuilder)
	{
		localizedPriceBuilder.Length = 0;
		localizedPriceBuilder.Append(localizedPrice);
	}

	private static bool Purchase(string productId)
	{
		Debug.Log ("Purchasing...");

		GoogleIAB.purchaseProduct("com.example.cmtouch.scenariopack1");
		
		return true;
	}

	private static void RestorePurchases()
	{
		Debug.Log ("Querying inventory...");

		GoogleIAB.queryInventory(new string[] {"com.example.cmtouch.scenariopack1"});
	}

	/// <summary>
	/// Returns true when it has written a result into the builder, checked in priority order: a
	/// billing error, then billing not yet ready, then a store result. The store result is consumed
	/// so it is reported once. While none of these applies it returns false and leaves the builder
	/// alone.
	/// </summary>
	private static bool CheckPurchaseResult(StringBuilder resultBuilder)
	{
		bool isDone = false;

		if (purchaseNotSupportedError != null)
		{
			resultBuilder.Length = 0;
			resultBuilder.Append(purchaseNotSupportedError);
			isDone = true;
		}
		else if (!isPurchasingInitialized)
		{
			resultBuilder.Length = 0;
			resultBuilder.Append("Still waiting for the servers to respond, please try again in a moment...");
			isDone = true;
		}
		else if (purchaseResult != null)
		{
			resultBuilder.Length = 0;
			resultBuilder.Append(purchaseResult);
			purchaseResult = null;
			isDone = true;
		}

		return isDone;
	}
	
	/// <summary>
	/// Reports only the billing-error and not-yet-ready cases, always into restoreResultBuilder.
	/// </summary>
	private static bool CheckRestoreResult(StringBuilder productId)
	{
		bool isDone = false;

		if (purchaseNotSupportedError != null)
		{
			restoreResultBuilder.Length = 0;
			restoreResultBuilder.Append(purchaseNotSupportedError);
			isDone = true;
		}
		else if (!isPurchasingInitialized)
		{
			restoreResultBuilder.Length = 0;
			restoreResultBuilder.Append("Still waiting for the servers to respond, please try again in a moment...");
			isDone = true;
		}

		return isDone;
	}

	public ScenarioId RandomScenarioId
	{
		// Redraws until the index lies strictly between Any and Max and is not Bootcamp, so the
		// result is always one of ids 1 to 10. Random.value can be 1.0, which gives 12 and is
		// rejected. For example, 0.5 × 12 = 6 gives OffTheBeach, while 0.95 × 12 = 11.4 truncates
		// to 11, Bootcamp, and is redrawn.
		get
		{
			// Pick a random one, excluding Any and Bootcamp
			int retVal = (int)ScenarioId.Max;
			while (retVal >= (int)ScenarioId.Max ||
			       retVal <= (int)ScenarioId.Any ||
			       retVal == (int)ScenarioId.Bootcamp)
			{
				retVal = (int)(Random.value * (float)ScenarioId.Max);
			}

			return (ScenarioId)retVal;
		}
	}

	public static string LocalizedPrice
	{
		get
		{
			return localizedPrice;
		}
	}

	public static void InitializePurchasing()
	{
		// In the editor no store is set up, and IsLicensed treats everything as owned.
		if (!Application.isEditor)
		{
			GetProducts();
		}
	}

	public static void RestorePurchases(StoreResultHandler handler)
	{
		RestorePurchases();
		restoreHandler = handler;
	}
	
	/// <summary>
	/// Only queues the request. Update on the SplashGUI scene makes the store call after a price
	/// has loaded.
	/// </summary>
	public static void Purchase(string productId, StoreResultHandler handler)
	{
		isPendingPurchase = true;
		purchaseHandler = handler;
	}

	/// <summary>
	/// Reads PlayerPrefs once and caches the answer until isPurchaseCached is cleared. Scenarios
	/// that are not premium always count as licensed, and in the editor the pack always counts as
	/// owned.
	/// </summary>
	public static bool IsLicensed(ScenarioId scenarioId)
	{
		if (!isPurchaseCached)
		{
			if (Application.isEditor)
			{
				hasScenarioPack1 = true;
			}
			else
			{
				hasScenarioPack1 = PlayerPrefs.HasKey("ScenarioPack1") &&
					(PlayerPrefs.GetInt("ScenarioPack1") == 1);
			}

			isPurchaseCached = true;
		}

		return IsPremiumScenario(scenarioId) ? hasScenarioPack1 : true;
	}

	/// <summary>
	/// Only these three scenarios need the scenario pack.
	/// </summary>
	public static bool IsPremiumScenario(ScenarioId scenarioId)
	{
		return (scenarioId == ScenarioId.Grandcamp) ||
			(scenarioId == ScenarioId.DirectFromDetroit) ||
				(scenarioId == ScenarioId.PurpleHeartHill);
	}

	public static bool IsScenarioAvailableOnTerribleQuality(ScenarioId id)
	{
		return (id != ScenarioId.MorningOfThe902nd);
	}

	public string GetScenarioTitle(ScenarioId scenario)
	{
		if (scenario == ScenarioId.CrossroadsVillage)
		{
			return LocalizationManager.Instance.GetString("Crossroads");
		}
		else if (scenario == ScenarioId.RavensteinBridge)
		{
			return LocalizationManager.Instance.GetString("RavensteinBridge");
		}
		else if (scenario == ScenarioId.MorningOfThe902nd)
		{
			return LocalizationManager.Instance.GetString("MorningOfThe902nd");
		}
		else if (scenario == ScenarioId.UncleRedBeach)
		{
			return LocalizationManager.Instance.GetString("UncleRedBeach");
		}
		else if (scenario == ScenarioId.PanzerAce)
		{
			return LocalizationManager.Instance.GetString("PanzerAce");
		}
		else if (scenario == ScenarioId.OffTheBeach)
		{
			return LocalizationManager.Instance.GetString("OffTheBeach");
		}
		else if (scenario == ScenarioId.BattlegroupScholze)
		{
			return LocalizationManager.Instance.GetString("BattlegroupSholze");
		}
		else if (scenario == ScenarioId.Grandcamp)
		{
			return LocalizationManager.Instance.GetString("Grandcamp");
		}
		else if (scenario == ScenarioId.DirectFromDetroit)
		{
			return LocalizationManager.Instance.GetString("DirectFromDetroit");
		}
		else if (scenario == ScenarioId.PurpleHeartHill)
		{
			return LocalizationManager.Instance.GetString("PurpleHeartHill");
		}
		else if (scenario == ScenarioId.Bootcamp)
		{
			return LocalizationManager.Instance.GetString("Bootcamp");
		}
		else
		{
			return LocalizationManager.Instance.GetString("Any");
		}
	}

	public static string GetScenarioTitle(string sceneName)
	{
		// Removes quality variants from the scene name, so "PanzerAceLowQuality" and
		// "PanzerAceTerribleQuality" both resolve to "PanzerAce". An unmatched name falls back to
		// the "Normandy" title.
		sceneName = sceneName.Replace("LowQuality", string.Empty).Replace("TerribleQuality", string.Empty);
		if (sceneName == "CrossroadsVillage")
		{
			return LocalizationManager.Instance.GetString("Crossroads");
		}
		else if (sceneName == "RavensteinBridge")
		{
			return LocalizationManager.Instance.GetString("RavensteinBridge");
		}
		else if (sceneName == "MorningOfThe902nd")
		{
			return LocalizationManager.Instance.GetString("MorningOfThe902nd");
		}
		else if (sceneName == "UncleRedBeach")
		{
			return LocalizationManager.Instance.GetString("UncleRedBeach");
		}
		else if (sceneName == "PanzerAce")
		{
			return LocalizationManager.Instance.GetString("PanzerAce");
		}
		else if (sceneName == "OffTheBeach")
		{
			return LocalizationManager.Instance.GetString("OffTheBeach");
		}
		else if (sceneName == "BattlegroupSholze")
		{
			// The scene and string key are spelled "BattlegroupSholze" while the enum member is
			// BattlegroupScholze. This method, GetScenarioSceneName and GetScenarioId must all
			// keep the same spelling.
			return LocalizationManager.Instance.GetString("BattlegroupSholze");
		}
		else if (sceneName == "Grandcamp")
		{
			return LocalizationManager.Instance.GetString("Grandcamp");
		}
		else if (sceneName == "PurpleHeartHill")
		{
			return LocalizationManager.Instance.GetString("PurpleHeartHill");
		}
		else if (sceneName == "DirectFromDetroit")
		{
			return LocalizationManager.Instance.GetString("DirectFromDetroit");
		}
		else if (sceneName == "Bootcamp")
		{
			return LocalizationManager.Instance.GetString("Bootcamp");
		}
		else
		{
			return LocalizationManager.Instance.GetString("Normandy");
		}
	}

	/// <summary>
	/// Reverses GetScenarioTitle by comparing against the current localized strings, so it only
	/// matches titles produced in the same language. An unmatched title logs a warning and returns
	/// Any.
	/// </summary>
	public static ScenarioId GetScenarioId(string scenarioTitle)
	{
		ScenarioId id = ScenarioId.Any;
		if (scenarioTitle == LocalizationManager.Instance.GetString("RavensteinBridge"))
		{
			id = ScenarioId.RavensteinBridge;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("MorningOfThe902nd"))
		{
			id = ScenarioId.MorningOfThe902nd;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("PanzerAce"))
		{
			id = ScenarioId.PanzerAce;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("UncleRedBeach"))
		{
			id = ScenarioId.UncleRedBeach;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("OffTheBeach"))
		{
			id = ScenarioId.OffTheBeach;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("BattlegroupSholze"))
		{
			id = ScenarioId.BattlegroupScholze;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("Crossroads"))
		{
			id = ScenarioId.CrossroadsVillage;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("Grandcamp"))
		{
			id = ScenarioId.Grandcamp;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("DirectFromDetroit"))
		{
			id = ScenarioId.DirectFromDetroit;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("PurpleHeartHill"))
		{
			id = ScenarioId.PurpleHeartHill;
		}
		else if (scenarioTitle == LocalizationManager.Instance.GetString("Bootcamp"))
		{
			id = ScenarioId.Bootcamp;
		}
		else
		{
			Debug.LogWarning("Unknown scenario title [" + scenarioTitle + "]");
		}

		return id;
	}

	public static string GetScenarioSceneName(ScenarioId scenario)
	{
		if (scenario == ScenarioId.CrossroadsVillage)
		{
			return "CrossroadsVillage";
		}
		else if (scenario == ScenarioId.RavensteinBridge)
		{
			return "RavensteinBridge";
		}
		else if (scenario == ScenarioId.MorningOfThe902nd)
		{
			return "MorningOfThe902nd";
		}
		else if (scenario == ScenarioId.UncleRedBeach)
		{
			return "UncleRedBeach";
		}
		else if (scenario == ScenarioId.PanzerAce)
		{
			return "PanzerAce";
		}
		else if (scenario == ScenarioId.OffTheBeach)
		{
			return "OffTheBeach";
		}
		else if (scenario == ScenarioId.BattlegroupScholze)
		{
			return "BattlegroupSholze";
		}
		else if (scenario == ScenarioId.Grandcamp)
		{
			return "Grandcamp";
		}
		else if (scenario == ScenarioId.DirectFromDetroit)
		{
			return "DirectFromDetroit";
		}
		else if (scenario == ScenarioId.PurpleHeartHill)
		{
			return "PurpleHeartHill";
		}
		else if (scenario == ScenarioId.Bootcamp)
		{
			return "Bootcamp";
		}
		// Any, Max, Invalid and other unlisted values reach this point and return null.
		Debug.LogWarning("Unknown scenario scene [" + scenario + "]");
		return null;
	}

	public void LoadScenario()
	{
		Debug.Log("Quality level is " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
		SplashGUIGlobals.Instance.LoadScenario(Globals.Instance.SelectedScenarioId);
	}

	void Update()
	{
		// Runs the inventory query scheduled by HandleBillingSupported.
		if (restorePurchasesFrame > 0 &&
		    Time.frameCount == restorePurchasesFrame)
		{
			RestorePurchases();
			restorePurchasesFrame = 0;
		}

		if (Application.loadedLevelName == "SplashGUI")
		{
			if (!Application.isEditor)
			{
				// The store purchase is held back until the price has loaded. Until then Purchase
				// requests stay pending.
				if (isPendingPurchase &&
				    localizedPrice != stillLoadingText)
				{
					isPendingPurchase = false;
					Purchase("ScenarioPack1");
				}

				if (localizedPrice == stillLoadingText)
				{
					GetLocalizedPrice(localizedPriceBuilder);
					localizedPrice = localizedPriceBuilder.ToString();
					localizedPriceBuilder.Length = 0;
				}

				if (CheckPurchaseResult(purchaseResultBuilder))
				{
					string result = purchaseResultBuilder.ToString();
					// Only the exact text "Purchased" is treated as success. The pack is saved,
					// and the cache is cleared so the next IsLicensed call reads PlayerPrefs
					// again.
					if (result == "Purchased")
					{
						Debug.Log("Got result purchased");
						PlayerPrefs.SetInt("ScenarioPack1", 1);
						isPurchaseCached = false; // clear IsLicense cache
					}
					if (purchaseHandler != null)
					{
						Debug.Log("Calling purchase handler with result [" + result + "]");
						purchaseHandler(result);
						purchaseHandler = null;
					}

					purchaseResultBuilder.Length = 0;
				}

				if (CheckRestoreResult(restoreResultBuilder))
				{
					string result = restoreResultBuilder.ToString();
					if (result == "Purchased")
					{
						PlayerPrefs.SetInt("ScenarioPack1", 1);
						isPurchaseCached = false; // clear IsLicense cache
					}
					if (restoreHandler != null)
					{
						restoreHandler(result);
						restoreHandler = null;
					}

					restoreResultBuilder.Length = 0;
				}
			}
		}
	}
}
