/*
 * Starts a serve: on the Toss input it spawns a ball moving up at 5 units per second and puts the
 * camera into tossing mode for one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class TossScript : MonoBehaviour
{
    public GameObject _ballPrefab;
    private Camera _cam;

    private CameraScript _cs;

    // Start is called before the first frame update
    void Start()
    {
        _cam = FindFirstObjectByType<Camera>();
        _cs = _cam.GetComponent<CameraScript>();
    }

    private void OnToss(InputValue value){ 
        // Only one ball exists at a time; an unserved ball removes itself after 2 s, which allows
        // the next toss.
        if(GameObject.FindGameObjectsWithTag("Ball").Length == 0){ // toss if there's no active balls
            GameObject ball = Instantiate(_ballPrefab, transform.position, Quaternion.identity);
            ball.GetComponent<Rigidbody>().velocity = new Vector3(0f, 5f, 0f);
            _cs.tossing = true;
            StartCoroutine(stopTossing());
        }
            
    }

    private IEnumerator stopTossing(){
        yield return new WaitForSeconds(1);
        // Clears tossing after one second even if no serve happened.
        _cs.tossing = false;
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }
}
