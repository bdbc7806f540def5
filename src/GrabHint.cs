/*
 * Shows a grab hint when a sitting Enemy enters this trigger and swaps it for an interrogate hint
 * once that enemy is interrogated. buff holds the running flash coroutine and stays set for 2
 * seconds after the flash, so a new flash starts only when none ran recently. Leaving the trigger
 * hides both hints while the grab hint is showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GrabHint : MonoBehaviour
{
    [SerializeField]
    Image hint;

    [SerializeField]
    public Image InterrogateHint;

    /// <summary>
    /// Non-null while a flash and its 2 s cooldown are running.
    /// </summary>
    Coroutine buff;
    private void OnTriggerEnter(Collider other)
    {
        // Reacts only while the hint is hidden, so another sitting enemy entering does not restart
        // it.
        if(!hint.enabled && other.tag == "Enemy")
        {
            if (other.GetComponent<Enemy>().isSitting)
            {
                hint.enabled = true;
                // Cancels any running flash before starting a fresh one, and buff is overwritten
                // with the new coroutine.
                StopAllCoroutines();
                buff = StartCoroutine(FlashHint());
            }
        }

    }
    private void OnTriggerExit(Collider other)
    {
        if (hint.enabled && other.tag == "Enemy")
        {
            if (other.GetComponent<Enemy>().isSitting)
            {
                hint.enabled = false;
                InterrogateHint.enabled = false;
            }
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (hint.enabled && other.tag == "Enemy")
        {
            Enemy e = other.GetComponent<Enemy>();
            if (e.isSitting)
            {
                if (hint.enabled)
                {
                    // On interrogation the grab hint is hidden, and later in this same call the
                    // interrogate hint is shown.
                    if (e.interrogated)
                    {
                        hint.enabled = false;
                    }
                    else if(buff == null)
                    {
                        buff = StartCoroutine(FlashHint());
                    }
                }
                else if(!e.interrogated)
                {
                    if (buff == null)
                    {
                        buff = StartCoroutine(FlashHint());
                    }
                    hint.enabled = true;
                }

                // The interrogate hint tracks the enemy's interrogated flag.
                if (e.interrogated)
                {
                    InterrogateHint.enabled = true;
                }
                else
                {
                    InterrogateHint.enabled = false;

                }
            }
        }
    }

    /// <summary>
    /// Blinks the hint twice in 25 ms steps and ends fully visible. It then waits 2 s of scaled
    /// time before allowing another flash.
    /// </summary>
    IEnumerator FlashHint()
    {
        hint.color = new Color(1f, 1f, 1f, 1f);
        yield return new WaitForSeconds(0.025f);
        hint.color = new Color(1f, 1f, 1f, 0f);
        yield return new WaitForSeconds(0.025f);
        hint.color = new Color(1f, 1f, 1f, 1f);
        yield return new WaitForSeconds(0.025f);
        hint.color = new Color(1f, 1f, 1f, 0f);
        yield return new WaitForSeconds(0.025f);
        hint.color = new Color(1f, 1f, 1f, 1f);

        yield return new WaitForSeconds(2f);
        buff = null;
    }
}
