/*
 * Removes the key on player contact and broadcasts key_got, which Stage2Script counts.
 */
using UnityEngine;

public class KeyScript : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.tag == "Player"){
            Messenger.Broadcast("key_got");
            Destroy(gameObject);
        }
    }
}
