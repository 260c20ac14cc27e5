/*
 * Drives the camera's pitch from the tossing flag, which TossScript and PaddleScript set, and
 * copies that flag into PlayerScript every frame.
 */
using UnityEngine;

// While tossing, the player shouldn't be able to move or rotate, that's what this script does while tossing. 
// Also makes the camera look down.
public class CameraScript : MonoBehaviour
{
    public bool tossing;
    
    public GameObject _player;

    private PlayerScript _ps;

    // Start is called before the first frame update
    void Start()
    {
        _ps = _player.GetComponent<PlayerScript>();
    }

    // Update is called once per frame
    void Update()
    {
        if(tossing){
            _ps.tossing = true;
            
            GameObject ball = GameObject.FindGameObjectWithTag("Ball");
            if(ball != null)
                transform.LookAt(ball.transform.position);

            // Keeps only pitch after LookAt, so yaw stays with the player body.
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0f, 0f);
        } else{
            _ps.tossing = false;

            // Eases pitch back to level by 10% of the remaining angle per frame; for example, 40°
            // becomes 36°.
            float newCamAngle = Mathf.LerpAngle(transform.localEulerAngles.x, 0f, 0.1f);

            transform.localEulerAngles = new Vector3(newCamAngle, 0f, 0f);
        }
    }
}
