/*
 * Shows the preview when a blaster cell on the board is selected: a timed select effect under
 * effectParent, plus short-lived highlight particles on each blastable cell the blaster would
 * reach. PlaySelectEffect reads the selected cell's specials from the current game mode's table.
 * It then starts sweep coroutines for the row, the column, both, or the eight neighbours. Row and
 * column sweeps walk outward one cell every 0.1 seconds and check the shared stopHighlightLoop
 * flag before each step, so StopSelectEffect halts them part-way and the next PlaySelectEffect
 * clears the flag again. PlayBlastLines is separate and spawns the blast-line effect with its
 * sound.
 */
using UnityEngine;
using System.Collections;

public class BlasterVisual : MonoBehaviour
{
    public Transform effectParent;

    public GameObject selectEffect_prefab;
    public GameObject selectHighlight_prefab;

    public GameObject blastLines_prefab;

    /// <summary>
    /// The last select effect spawned; DeInit destroys it if it is still alive, so a new selection
    /// replaces it instead of stacking a second one.
    /// </summary>
    GameObject selectEffect;
    Material circleMat;

    /// <summary>
    /// Set by StopSelectEffect and cleared by PlaySelectEffect; every sweep reads it before each
    /// cell it visits.
    /// </summary>
    bool stopHighlightLoop;
    /// <summary>
    /// Guards the three loop coroutines, but none of them yields before clearing it, so it is
    /// already false again by the time StartCoroutine returns.
    /// </summary>
    bool isPlayingHighlightLoop;

    public float maxCircleSize = 0.6f;
    public float animLength = 0.25f;
    public float waitTime = 0.5f;
    public float selectEffectLength = 1f;
    public float selectHighlightLength = 1f;

    public void Init()
    {
    }

    public void DeInit()
    {
        if (selectEffect != null)
            Destroy(selectEffect);
    }

    public void PlaySelectEffect(CellIndex c)
    {
        // Removes the previous select effect before spawning a new one, then clears the stop flag
        // so the new sweeps are allowed to run.
        DeInit();
        stopHighlightLoop = false;

        PlayArrowSelectedEffect();

        Table t = Gamelogic.Instance.gameMode.table;
        Number num = t.GetNumber(c);

        if (num.HasSpecial(Number.eSpecial.blaster_hor))
        {
            StartCoroutine(HorizontalLoop(c, t));
        }
        else if (num.HasSpecial(Number.eSpecial.blaster_vert))
        {
            StartCoroutine(VerticalLoop(c, t));
        }
        else if (num.HasSpecial(Number.eSpecial.blaster_round))
        {
            StartCoroutine(RoundLoop(c, t));
        }

        // Tested apart from the chain above, so a cross blaster sweeps both row and column; the
        // second start still runs because HorizontalLoop has already cleared
        // isPlayingHighlightLoop when it returns.
        if (num.HasSpecial(Number.eSpecial.blaster_cross))
        {
            StartCoroutine(HorizontalLoop(c, t));
            StartCoroutine(VerticalLoop(c, t));
        }
    }

    void PlayArrowSelectedEffect()
    {
        if (selectEffect_prefab == null)
            return;

        selectEffect = (GameObject)Instantiate(selectEffect_prefab);

        selectEffect.transform.parent = effectParent;
        selectEffect.transform.localScale = Vector3.one;

        // Copies the prefab's own local position, so the effect sits where the prefab was authored
        // relative to effectParent.
        selectEffect.transform.localPosition = selectEffect_prefab.transform.localPosition;

        // Timed destroy after selectEffectLength seconds; DeInit can destroy it earlier if a new
        // selection comes first.
        Destroy(selectEffect.gameObject, selectEffectLength);
    }

    IEnumerator HorizontalLoop(CellIndex c, Table t)
    {
        if (isPlayingHighlightLoop)
            yield break;

        isPlayingHighlightLoop = true;

        int x = c.i;
        int y = c.j;

        if (stopHighlightLoop)
        {
            isPlayingHighlightLoop = false;
            yield break;
        }

        // Both halves run in parallel, each starting at the cell next to the selected one; the
        // selected cell itself gets no highlight.
        StartCoroutine(HorizontalLeftHighlight(x, y, t));
        StartCoroutine(HorizontalRightHighlight(x, y, t));

        isPlayingHighlightLoop = false;
    }

    IEnumerator HorizontalRightHighlight(int x, int y, Table t)
    {
        // The x index is bounded by t.size.dimensions.y. Example: x = 2 with a bound of 5
        // highlights cells 3 and then 4, 0.1 s apart, unless the stop flag is set in between.
        for (int i = x + 1; i < t.size.dimensions.y && !stopHighlightLoop; i++)
        {
            Number num = t.GetNumber(i, y);

            MakeHighlightParticle(num);
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator HorizontalLeftHighlight(int x, int y, Table t)
    {
        // Walks down to column 0; from x = 2 it highlights cell 1 and then cell 0.
        for (int i = x - 1; i >= 0 && !stopHighlightLoop; i--)
        {
            Number num = t.GetNumber(i, y);

            MakeHighlightParticle(num);
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator VerticalLoop(CellIndex c, Table t)
    {
        if (isPlayingHighlightLoop)
            yield break;

        isPlayingHighlightLoop = true;

        int x = c.i;
        int y = c.j;

        if (stopHighlightLoop)
        {
            isPlayingHighlightLoop = false;
            yield break;
        }

        StartCoroutine(VerticalUpHighlight(x, y, t));
        StartCoroutine(VerticalDownHighlight(x, y, t));

        isPlayingHighlightLoop = false;
    }

    IEnumerator VerticalUpHighlight(int x, int y, Table t)
    {
        // Here the y index is bounded by t.size.dimensions.x, the mirror of the horizontal sweep.
        for (int i = y + 1; i < t.size.dimensions.x && !stopHighlightLoop; i++)
        {
            Number num = t.GetNumber(x, i);

            MakeHighlightParticle(num);
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator VerticalDownHighlight(int x, int y, Table t)
    {
        for (int i = y - 1; i >= 0 && !stopHighlightLoop; i--)
        {
            Number num = t.GetNumber(x, i);

            MakeHighlightParticle(num);
            yield return new WaitForSeconds(0.1f);
        }
    }

    IEnumerator RoundLoop(CellIndex c, Table t)
    {
        if (isPlayingHighlightLoop)
            yield break;

        isPlayingHighlightLoop = true;

        int x = c.i;
        int y = c.j;

        if (stopHighlightLoop)
        {
            isPlayingHighlightLoop = false;
            yield break;
        }

        // All eight neighbours get their particles in the same frame, each only when its bounds
        // check passes; at corner (0, 0) only right, right & up and up pass.
        if (x > 0) //left
        {
            Number num = t.GetNumber(x - 1, y);

            MakeHighlightParticle(num);
        }

        if (x > 0 && y > 0) //left & down
        {
            Number num = t.GetNumber(x - 1, y - 1);

            MakeHighlightParticle(num);
        }

        if (y > 0) //down
        {
            Number num = t.GetNumber(x, y - 1);

            MakeHighlightParticle(num);
        }

        if (y > 0 && x < t.size.dimensions.y - 1) //right & down
        {
            Number num = t.GetNumber(x + 1, y - 1);

            MakeHighlightParticle(num);
        }

        if (x < t.size.dimensions.y - 1) //right
        {
            Number num = t.GetNumber(x + 1, y);

            MakeHighlightParticle(num);
        }

        if (x < t.size.dimensions.y - 1 && y < t.size.dimensions.x - 1) //right & up
        {
            Number num = t.GetNumber(x + 1, y + 1);

            MakeHighlightParticle(num);
        }

        if (y < t.size.dimensions.x - 1) //up
        {
            Number num = t.GetNumber(x, y + 1);

            MakeHighlightParticle(num);
        }

        if (x > 0 && y < t.size.dimensions.x - 1) //left & up
        {
            Number num = t.GetNumber(x - 1, y + 1);

            MakeHighlightParticle(num);
        }

        isPlayingHighlightLoop = false;
    }

    void MakeHighlightParticle(Number num)
    {
        // Empty cells and cells that CanBeBlasted rejects get no particle.
        if (num == null)
            return;

        if (!num.CanBeBlasted())
            return;

        GameObject highlight = (GameObject)Instantiate(selectHighlight_prefab);

        // Parented to the number so the highlight moves with it; it is destroyed after
        // selectHighlightLength seconds.
        highlight.transform.parent = num.transform;
        highlight.transform.localScale = Vector3.one;

        highlight.transform.localPosition = selectHighlight_prefab.transform.localPosition;

        Destroy(highlight.gameObject, selectHighlightLength);
    }

    public void StopSelectEffect(CellIndex c)
    {
        // Sweeps already running stop at their next step.
        stopHighlightLoop = true;
    }

    void OnEnable()
    {
    }

    public void PlayBlastLines()
    {
        SoundManager.Instance.Play(SoundManager.eSfx.BlasterBlast);

        GameObject blast = Instantiate(blastLines_prefab) as GameObject;

        // Placed at this object's position moved one unit along negative z, since Vector3.forward
        // is +z. It is destroyed after two seconds.
        blast.transform.position = transform.position - Vector3.forward;

        Destroy(blast, 2.0f);
    }
}
