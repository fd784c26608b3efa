using UnityEngine;

/// <summary>
/// Destroys its game object when the connected vehicle or soldier goes dead.
/// </summary>
public class DeadDeleter : MonoBehaviour
{
    /// <summary>
    /// Destroys the whole game object, not only this component.
    /// </summary>
    public void HandleDied()
    {
        Destroy(gameObject);
    }
}
