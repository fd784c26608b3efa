/*
 * Removes this component from its object on its first Update; RepositionDeferred repositions a
 * grid after half a second.
 */
using System.Collections;
using UnityEngine;

public class ExcludeFromTerrible : MonoBehaviour {
    void Update () {        
        Destroy(this);
    }

    IEnumerator RepositionDeferred (UIGrid grid) {
        yield return new WaitForSeconds(0.5f);
        grid.Reposition();
    }
}
