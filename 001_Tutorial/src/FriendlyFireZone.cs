/*
 * Setting Ignore moves the object to layer 0 while ignored and to layer 20 otherwise, then stores
 * the flag.
 */
using UnityEngine;

public class FriendlyFireZone : MonoBehaviour {
    bool ignore;

    public bool Ignore
    {
        get
        {
            return ignore;
        }
        set
        {
            if (value)
            {
                this.gameObject.layer = 0;
            }
            else
            {
                this.gameObject.layer = 20;
            }
            this.ignore = value;
        }
    }
}
