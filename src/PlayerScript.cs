/*
 * Moves the local player. Each frame it sets velocity from horizontal input and gravity, and
 * raycasts from the collider's bottom corners to land or to start falling. It then starts jumps,
 * moves the transform, eases the main camera after the player, and renders the animator.
 * Multiplayer reads this through instance and clears hasLanded, hasJumped and hasEmoted when it
 * sends.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour
{
    [HideInInspector] public Vector2 velocity = Vector2.zero; // also used for animator

    public float Gravity = 9.81f;
    public float WalkSpeed = 8.0f;
    public float JumpPower = 5.0f;
    [HideInInspector] public bool Airborne = true;

    public float CamDistMax = 1.0f;
    public float CamVertOffset = 1.5f;

    public float CamSpeed = 3.0f;

    BoxCollider2D self;
    /// <summary>
    /// Multiplied by the collider size and added to the position, these give the collider's
    /// bottom-left and bottom-right corners.
    /// </summary>
    private Vector2[] raycastLocations = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) };

    public PlayerAnimator animator;

    public static PlayerScript instance;

    public bool hasLanded;
    public bool hasEmoted;
    public bool hasJumped;

    public AudioSource[] Effects;

    // Start is called before the first frame update
    void Start()
    {
        self = transform.GetComponent<BoxCollider2D>();
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 pos = transform.position;

        bool landed = false;

        float WAxis = Input.GetAxisRaw("Horizontal");

        // Horizontal speed is set outright, with no acceleration. Vertical speed is zero while
        // grounded and loses Gravity per second while airborne.
        velocity = new Vector2(WAxis * WalkSpeed, Airborne ? velocity.y - Gravity * Time.deltaTime : 0);

        if (Airborne)
        {
            RaycastHit2D? foundFloor = smartFindFloor(pos);

            if (foundFloor != null)
            {
                PlaySoundPitched(Effects[1], 0.1f);

                RaycastHit2D floor = (RaycastHit2D)foundFloor;

                Airborne = false;
                landed = true;
                hasLanded = true;
                velocity = new Vector2(velocity.x, 0f);
                // Snaps pos.y to the hit point plus half the collider height. velocity.y is now
                // zero, so the move below adds only horizontal motion.
                pos += new Vector2(0, floor.point.y - pos.y + (self.size.y / 2));
            }
        } else
        {
            if (!isGrounded(pos)) Airborne = true;
        }

        if (!Airborne)
        {
            // GetButton is true while the button is held, so holding jump jumps again on the frame
            // of landing.
            if (Input.GetButton("Jump"))
            {
                PlaySoundPitched(Effects[0], 0.1f);

                hasJumped = true;
                Airborne = true;
                velocity += new Vector2(0, JumpPower);
            }
        }

        pos += velocity * Time.deltaTime;

        transform.position = pos;

        Transform cam = Camera.main.transform;
        Vector3 camPos = cam.position;

        float camOffsetX = transform.position.x - camPos.x;
        float camOffsetY = transform.position.y - (camPos.y - CamVertOffset);

        if (Mathf.Abs(camOffsetX) > CamDistMax || Mathf.Abs(camOffsetY) > 0)
        {
            // The target keeps the camera CamDistMax from the player on the side it is already on,
            // CamVertOffset above, at z -10.
            camPos = new Vector3(transform.position.x + (camOffsetX < 0 ? CamDistMax : -CamDistMax), transform.position.y, -10) + new Vector3(0, CamVertOffset, 0);
        }

        float camDist = (cam.position - camPos).magnitude;

        // The factor grows with distance, so a far camera catches up faster. At 60 fps, with
        // CamSpeed 3 and a gap of 2 units, it closes about 10% of the gap per frame.
        cam.position = Vector3.Lerp(cam.position, camPos, Time.deltaTime * CamSpeed * camDist);

        bool emoted = Input.GetKeyDown(KeyCode.G);
        if (emoted) hasEmoted = true;

        animator.Render(Airborne, landed, velocity.y, emoted, WAxis);
    }

    RaycastHit2D? smartFindFloor(Vector2 pos)
    {
        // Casts only as far as this frame's fall distance, and only while falling, so a ceiling
        // met on the way up is not taken for a floor.
        if (velocity.y > 0) return null;
        // Falling at 5 with a 0.016 s frame, dir is 0.08 down, and only hits closer than that
        // count.
        Vector2 dir = new Vector2(0, velocity.y * Time.deltaTime);
        foreach(Vector2 ray in raycastLocations)
        {
            RaycastHit2D hit = Physics2D.Raycast(pos + (self.size * ray), dir);
            if (hit.collider != null && hit.distance < Mathf.Abs(dir.y)) return hit;
        }

        return null;
    }

    bool isGrounded(Vector2 pos)
    {
        // The cast points down with a 0.1 reach from the bottom corners, to the floor below.
        Vector2 dir = new Vector2(0, -0.1f);
        foreach (Vector2 ray in raycastLocations)
        {
            RaycastHit2D hit = Physics2D.Raycast(pos + (self.size * ray), dir);
            if (hit.collider != null && hit.distance < Mathf.Abs(dir.y)) return true;
        }

        return false;
    }

    private void PlaySoundPitched(AudioSource aud, float range)
    {
        // A range of 0.1 gives a pitch between 0.9 and 1.1.
        aud.pitch = 1 + Random.Range(-range, range);
        aud.Play();
    }
}
