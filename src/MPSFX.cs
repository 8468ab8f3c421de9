/*
 * Plays a sound by index: PlayerAnimator uses 0 for jumps and 1 for landings.
 */
using UnityEngine;

public class MPSFX : MonoBehaviour
{
    public AudioSource[] Sounds;

    public void PlaySoundId(int id)
    {
        Sounds[id].Play();
    }
}
