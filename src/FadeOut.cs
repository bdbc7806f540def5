/*
 * Fades this black Image's alpha down by a third per second. Once the tnx text object is active,
 * it starts, a single time, a coroutine that keeps nudging the text's hue.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FadeOut : MonoBehaviour
{
    [SerializeField]
    TMP_Text tnx;

    Image image;

    void Start()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
        float alpha = image.color.a;
        // From full alpha the image reaches transparent after 3 seconds.
        alpha -= Time.deltaTime / 3f;
        image.color = new Color(0f,0f,0f, alpha);


        // one stays false after the first start, so the hue coroutine runs only once.
        if (one && tnx.gameObject.activeSelf)
        {
            one = false;
            StartCoroutine(colors());
        }
    }

    IEnumerator colors()
    {
        while(true)
        {
            Color.RGBToHSV(tnx.color, out float h, out float s, out float v);
            h = Mathf.Clamp(h + 0.01f, 0, 360);

            tnx.color = Color.HSVToRGB(h, s, v);
            // A real-time wait, so the hue keeps changing even when Time.timeScale is 0.
            yield return new WaitForSecondsRealtime(0.01f);
        }
    }
    bool one = true;
}
