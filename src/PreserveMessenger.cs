/*
 * Keeps its object alive across scene loads and clears all Messenger listeners when it is
 * disabled.
 */
using UnityEngine;

public sealed class PreserveMessenger : MonoBehaviour {
    void Awake() {
        // make sure that the object stays through scene transitions.
        DontDestroyOnLoad(gameObject);
    }

    /* scene is being destructed, remove all event handlers.
     */
    public void OnDisable() {
        Messenger.Cleanup();
    }


}
