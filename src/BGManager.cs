/*
 * Animates a background: it places the sun from the camera's aspect ratio, spins the rays, and
 * pulses the sun's face and scale on the beat, using the music's playback time minus SyncDelay.
 */
using UnityEngine;

public class BGManager : MonoBehaviour
{
    public float RaySpinSpeed = 10.0f;
    public float MusicBPM = 132.0f;
    public AudioSource Music;
    public Transform Rays;
    public Transform Sun;
    public Transform SunFace;
    public float SyncDelay;

    public float lastAspect;

    public static float InQuint(float t) { return t * t * t * t * t; }
    public static float OutQuint(float t) { return 1 - InQuint(1 - t); }
    static float InExpo(float t) { return Mathf.Pow(2, 10 * (t - 1)); }
    static float OutExpo(float t) { return 1 - InExpo(1 - t); }

    private void Update()
    {
        float aspect = (float)Camera.main.pixelWidth / (float)Camera.main.pixelHeight;
        if (aspect != lastAspect)
        {
            lastAspect = aspect;
            aspect -= 1;
            // For 16:9 and orthographicSize 5, aspect becomes 0.78, horz 1.94, and the sun's local
            // x is 6.39.
            float horz = Camera.main.orthographicSize * aspect / 2;
            Sun.localPosition = new Vector3(horz * 2 + 2.5f, 2.5f, 10);
            Rays.position = Sun.position;
        }

        var eul = Rays.eulerAngles;
        Rays.rotation = Quaternion.Euler(eul.x, eul.y, (eul.z - Time.unscaledDeltaTime * RaySpinSpeed) % 360);
        
        float t = Music.time - SyncDelay;

        // This is the phase within each beat (132 BPM is 2.2 beats a second), so the face rises
        // from -0.05 to 0.05 and then snaps back.
        float outQuint = OutQuint(((t * (MusicBPM / 60)) % 1));
        // This runs one cycle every two beats, shifted by half a cycle, and the scale eases from
        // 0.85 toward 0.80.
        float outExpo = OutExpo((t * (MusicBPM / 120) + 0.5f) % 1);
        
        SunFace.localPosition = new Vector2(0, -0.05f + 0.1f * outQuint);
        Sun.localScale = new Vector3(0.85f, 0.85f) - new Vector3(0.05f, 0.05f) * outExpo;
    }
}
