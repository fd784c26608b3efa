/*
 * Tags a game object with a material kind and caches its Transform in Awake.
 */
using UnityEngine;

public class CollisionManager : MonoBehaviour {
    public enum MaterialType {
        Metal,
        Flesh,
        Wood
    }

    public MaterialType materialType;
    public Transform xform;

    void Awake () {
        xform = transform;
    }

    void Start () {
    
    }
    
}
