/*
 * Moves and turns the player body from input unless CameraScript has set tossing, and draws the
 * aiming reticule.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerScript : MonoBehaviour
{
    public Texture reticule;
    
    public GameObject _head;

    private CharacterController _cc;

    public bool tossing;

    private Vector2 _movement = new Vector2(0f, 0f);

    public int movementSpeed; // usually 5, but shift for 10

    private bool hasMoved;


    void Start()
    {
        _cc = GetComponent<CharacterController>();
        movementSpeed = 5;
        hasMoved = false;
    }

    private void OnMove(InputValue value){
        // Stored and applied every frame in Update; the first move sends a single move broadcast.
        _movement = value.Get<Vector2>();
        if(!hasMoved){
            Messenger.Broadcast("move", 0);
            hasMoved = true;
        }
    }

    private void OnGUI(){
        int reticuleSize = 30;
        // Uses integer halves: with a 30 pixel reticule on a 1920×1080 view, the label starts at
        // 945, 525.
        float xPosition = Camera.main.pixelWidth / 2 - reticuleSize / 2;
        float yPosition = Camera.main.pixelHeight / 2 - reticuleSize / 2;
        GUI.Label(new Rect(xPosition, yPosition, reticuleSize, reticuleSize), reticule);
    }

    // Update is called once per frame
    void Update()
    { 
        if(Input.GetKey(KeyCode.LeftShift)){
            movementSpeed = 10;
        }else{
            movementSpeed = 5;
        }

        if(!tossing){
            // Input is rotated into the body's facing, and y adds a constant 2 units per second
            // downward.
            _cc.Move(transform.rotation * (Time.deltaTime * new Vector3(movementSpeed * _movement.x, -2f, movementSpeed * _movement.y)));

            // Mouse x delta at half scale turns yaw; pitch and roll stay zero because the camera
            // handles pitch.
            float lookHorizontal = transform.localEulerAngles.y + 0.5f *
                Mouse.current.delta.x.value;

            transform.localEulerAngles = new Vector3(0f, lookHorizontal, 0f);
        }
    }
}
