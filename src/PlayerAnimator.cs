/*
 * Drives a player's squash and stretch, face sprite and outline bars from its motion state.
 * PlayerScript calls it for the local player and MPRenderer for remote ones; with multiplayer set,
 * it also plays the jump and land sounds through MPSFX. A width of x and a height of 1/x keep the
 * body's area constant.
 */
using TMPro;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    public Transform PlayerBody;
    public SpriteRenderer PlayerFace;
    public Sprite[] PlayerFaces;
    public Transform[] PlayerOutlines;

    float outlineConstant = 0.125f;

    float squishAmount = 0.3f;
    float landStretch = 0.25f;
    float landAnimSpeed = 12;
    float lastLand = -100;

    public void Render(bool airborne, bool landed, float velocityY, bool emoted, float WAxis, bool multiplayer = false, bool jumped = false)
    {
        float extraStretch = 0;

        if (multiplayer)
        {
            if (jumped) GetComponent<MPSFX>().PlaySoundId(0);
            if (landed) GetComponent<MPSFX>().PlaySoundId(1);
        }

        if (landed)
        {
            lastLand = Time.realtimeSinceStartup;
            PlayerFace.sprite = PlayerFaces[0];
        }

        if (!airborne)
        {
            // landAnimSpeed 12 makes the landing stretch last 1/12 s. At 0.04 s after landing,
            // animIndex is 0.48 and extraStretch is 0.13.
            float animIndex = (Time.realtimeSinceStartup - lastLand) / (1 / landAnimSpeed);
            if (animIndex < 1) { extraStretch = landStretch * Mathf.Clamp(1 - animIndex, 0, 1); }
            if (emoted) { PlayerFace.sprite = PlayerFaces[3]; }
            if (WAxis != 0) { PlayerFace.sprite = PlayerFaces[0]; }
        } else
        {
            PlayerFace.sprite = velocityY > 0 ? PlayerFaces[1] : PlayerFaces[2];
        }

        // 15/0.3 is 50, so rising at 10 gives x 0.8 and y 1.25 (tall). Falling fast stops at x
        // 1.1.
        float x = airborne ? 1 - Mathf.Clamp(velocityY / (15f / squishAmount), -0.1f, squishAmount) : 1 + extraStretch;
        float y = 1 / x;
        float xOutSize = outlineConstant / x;
        float yOutSize = outlineConstant / y;

        // Raises the body by half its extra height, so its bottom stays at -0.5.
        PlayerBody.localPosition = new Vector2(0, (y - 1) / 2);
        PlayerFace.transform.localPosition = PlayerBody.localPosition;

        PlayerBody.localScale = new Vector2(x, y);
        // When WAxis is 0, the last facing is kept.
        if (WAxis != 0) PlayerFace.transform.localScale = new Vector3(WAxis < 0 ? -2 : 2, 2, 2);

        // i % 2 picks a horizontal bar (i = 0, 2) or a vertical bar (i = 1, 3). i % 3 sends i = 1
        // and 2 to the negative edge, and each bar lies just inside its ±0.5 edge.
        for (int i = 0; i < 4; i++)
        {
            Transform outline = PlayerOutlines[i];
            bool height = (i % 2) == 0;
            float size = height ? yOutSize : xOutSize;
            float offs = 0.5f;

            if ((i % 3) > 0)
            {
                size = -size;
                offs = -offs;
            }

            if (height)
            {
                outline.localPosition = new Vector3(0, offs - (size / 2), 0);
                outline.localScale = new Vector3(1, size, 1);
            } else
            {
                outline.localPosition = new Vector3(offs - (size / 2), 0, 0);
                outline.localScale = new Vector3(size, 1, 1);
            }
        }
    }
}
