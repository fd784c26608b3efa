using UnityEngine;
using Synapse;


public class NetworkManager : MonoBehaviour {
	private static NetworkManager instance;
	private NetworkBase network;
	
	public NetworkManager ()
	{
	}
	
	///Access to NetworkManager singleton instance
	public static NetworkManager Instance {
		get {
			if(instance==null)
			{
				GameObject findObject=GameObject.Find("NetworkManager");
				if(findObject!=null)
				{
					instance=findObject.GetComponent(typeof(NetworkManager)) as NetworkManager;
				}
				if(instance == null) {
					Debug.Log("Creating new NetworkManager");
					// AddComponent runs Awake at once, which assigns instance and calls Init; the
					// Init call below only runs if Awake has not.
					instance = new GameObject("NetworkManager", typeof(NetworkManager)).GetComponent<NetworkManager>();							
					if(instance.network == null)
					{
						instance.Init();
					}
				}
				
			}
			return instance;
		}
	}

	private void Init()
	{
	 network = GetComponent(typeof(NetworkBase)) as NetworkBase;
		if(network==null)
		{
			// Photon is the default back end, used only when the host object has none.
			network = this.gameObject.AddComponent<PhotonNetwork>();
		}
		
		network.Init();
		DontDestroyOnLoad(this.gameObject);	
	}
	
	
	
	void Awake () {
		if(instance==null)
		{
			instance=this;
			if(network==null)
			{
				Init();
			}
		}
		else if(instance!=this)
		{
			// Destroys the whole host object, not just this component, so only the first
			// NetworkManager and its network back end survive.
			Destroy (this.gameObject);
		}
	}
	
	public NetworkBase Network {
		get {
		return network;	
		}
	}
	
}
