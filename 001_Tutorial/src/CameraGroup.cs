/*
 * Exposes the most recently awakened CameraGroup through the static Instance and caches its own
 * transform; disabling the component clears Instance.
 */
using UnityEngine;

public class CameraGroup : MonoBehaviour
{
    public Camera mainCamera;
    public Transform xform;

    private static CameraGroup instance;
    public static CameraGroup Instance { get { return instance; } }

    void Awake() {
        instance = this;
        xform = transform;
    }

    void OnDisable() {
        instance = null;
    }

    void Start() {
    }
}
