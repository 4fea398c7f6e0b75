/*
 * Shows two stacked metre labels on one ruler segment and fades and resizes each by its world
 * height every frame. SetMeter writes the numbers, and Start applies the challenge and skin
 * settings and the render order. Update places each label in one of three height bands that set
 * its colour, alpha and scale, and most bands also tint the Parent sprite. Meter2 is handled after
 * Meter1, so when both set the Parent colour in one frame, Meter2's value stays.
 */
using UnityEngine;

public class RullerElement : MonoBehaviour
{
    public TextMesh Meter1, Meter2;
    public GameObject Parent;
    private float alpha;
    private bool m_bHideTexts;
    private bool m_bWhiteElements;

    public int GetMeter()
    {
        // A label with no number ("-", blank, "TAP!" or a level) gives -1.
        int meter;
        return int.TryParse(this.Meter1.text, out meter) ? meter : -1;
    }

    /// <summary>
    /// Meter1 shows m and Meter2 shows m+1, and negatives show "-"; for example, m = -1 gives "-"
    /// and "0".
    /// </summary>
    public void SetMeter(int m)
    {
        this.Meter1.text = m >= 0 ? "" + m : "-";
        this.Meter2.text = m + 1 >= 0 ? "" + (m + 1) : "-";
    }

    private void Start()
    {
        // In the challenge with Index 0 the labels are blanked and stay hidden for the element's
        // whole life.
        if (MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 0)
        {
            m_bHideTexts = true;
            Meter1.text = string.Empty;
            Meter2.text = string.Empty;
        }

        // HasVar is checked first because bool.Parse throws on a missing value; white labels also
        // hide the Parent sprite.
        if (SkinManager.HasVar("WHITE_LEVEL_ELEMENTS") && bool.Parse(SkinManager.GetVar("WHITE_LEVEL_ELEMENTS")))
        {
            Meter1.color = Color.white;
            Meter2.color = Color.white;
            m_bWhiteElements = true;
            Parent.GetComponent<SpriteRenderer>().enabled = false;
        }

        int sortingOrder = 802;
        GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
        Meter1.renderer.sortingOrder = sortingOrder;
        Meter2.renderer.sortingOrder = sortingOrder;
    }

    private void Update()
    {
        // While hidden, the labels are blanked every frame and nothing else runs, unless Meter1
        // reads "TAP!", which then goes through the fading below.
        if (m_bHideTexts || !RollingBackground.ShowMeter)
        {
            if (!Meter1.text.Equals("TAP!"))
            {
                Meter1.text = string.Empty;
                Meter2.text = string.Empty;
                return;
            }
        }

        float scale;
        // Below y 1, alpha ramps from 0 at y -5 to its 0.4 cap at y -2 and keeps the label's
        // colour, which is also copied to the Parent sprite; scale is 0.075 at y 1 and 0.06 at y
        // -2.
        if (Meter1.transform.position.y < 1) //bis 1
        {
            float alpha = Mathf.Clamp((Meter1.transform.position.y + 5) / 3 * 0.4f, 0, 0.4f);
            Color newColor = new Color(Meter1.color.r, Meter1.color.g, Meter1.color.b, alpha);
            Meter1.color = newColor;
            Parent.GetComponent<SpriteRenderer>().color = newColor;
            scale = 0.005f * Meter1.transform.position.y + 0.07f;
        }
        else if (Meter1.transform.position.y < 2.5)
        {
            // Between y 1 and 2.5, w rises from 0 to 1, so alpha climbs from 0.4 and caps at 0.8
            // by about y 1.4 (y 1.3 gives 0.6); the Parent sprite is not touched in this band.
            float w = (Meter1.transform.position.y - 1) / 1.5f; //2.5 bis 1   w von 1->0
            float alpha = Mathf.Clamp(0.4f + w, 0.4f, 0.8f);    //alpha 0.4 bis 0.8
            if (!m_bWhiteElements)
                Meter1.color = new Color(0, 0, 0, alpha);
            else
                Meter1.color = new Color(1, 1, 1, alpha);

            var skinColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            if (!m_bWhiteElements)
            {
                Meter1.color = new Color(1 * skinColor.r, 1 * skinColor.g, 1 * skinColor.b, alpha);
            }
            scale = 0.046f * Meter1.transform.position.y + 0.034f;  //skalierung von 0.08 bis 0.148
        }
        else
        {
            // Above y 2.5, alpha stays capped at 0.8 up to y 3, then falls to 0.4 at y 4.5 and to
            // 0 at y 6.
            float alpha = Mathf.Clamp((1 - ((Meter1.transform.position.y - 3) / 3)) * 0.8f, 0, 0.8f); //alpha von 0.8 bis erste 3 meter

            Color skinColor;
            if (!m_bWhiteElements)
                skinColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            else
                skinColor = new Color(1, 1, 1, 0.8f);

            Meter1.color = new Color(1 * skinColor.r, 1 * skinColor.g, 1 * skinColor.b, alpha);
            var col2 = Parent.GetComponent<SpriteRenderer>().color;
            // The Parent sprite keeps its colour and gets 0.4 times the label's alpha, so it is
            // never above 0.4.
            alpha = Mathf.Clamp(alpha * 0.4f, 0, 0.4f); //alpha von 0.4 bis erste 3 meter
            Parent.GetComponent<SpriteRenderer>().color = new Color(col2.r, col2.g, col2.b, alpha);
            // For example, scale is about 0.149 at y 2.5, 0.11 near y 3.8 and 0.041 at y 6.
            scale = -0.031f * Meter1.transform.position.y + 0.227f;    //skalierung von 0.148 bis 0.11
        }
        Meter1.transform.localScale = new Vector3(scale, scale, 1);

        // Meter2 goes through the same three bands, measured by its own height.
        if (Meter2.transform.position.y < 1)
        {
            float alpha2 = Mathf.Clamp((Meter2.transform.position.y + 5) / 3 * 0.4f, 0, 0.4f);
            Color newColor = new Color(Meter2.color.r, Meter2.color.g, Meter2.color.b, alpha2);
            Meter2.color = newColor;
            Parent.GetComponent<SpriteRenderer>().color = newColor;
            scale = 0.005f * Meter2.transform.position.y + 0.07f;
        }
        else if (Meter2.transform.position.y < 2.5)
        {
            float w = (Meter2.transform.position.y - 1) / 1.5f; //2.5 bis 1   w von 1->0
            float alpha = Mathf.Clamp(0.4f + w, 0.4f, 0.8f);    //alpha 0.4 bis 0.8
            if (!m_bWhiteElements)
                Meter2.color = new Color(0, 0, 0, alpha);
            else
                Meter2.color = new Color(1, 1, 1, alpha);

            var skinColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            if (!m_bWhiteElements)
            {
                Meter2.color = new Color(1 * skinColor.r, 1 * skinColor.g, 1 * skinColor.b, alpha);
            }
            scale = 0.046f * Meter2.transform.position.y + 0.034f;  //skalierung von 0.08 bis 0.148
        }
        else
        {
            float alpha = Mathf.Clamp((1 - ((Meter2.transform.position.y - 3) / 3)) * 0.8f, 0, 0.8f); //alpha von 0.8 bis erste 3 meter

            Color skinColor;
            if (!m_bWhiteElements)
                skinColor = new Color(0.2f, 0.2f, 0.2f, 0.8f);
            else
                skinColor = new Color(1, 1, 1, 0.8f);

            Meter2.color = new Color(1 * skinColor.r, 1 * skinColor.g, 1 * skinColor.b, alpha);

            var col2 = Parent.GetComponent<SpriteRenderer>().color;
            alpha = Mathf.Clamp(alpha * 0.4f, 0, 0.4f); //alpha von 0.4 bis erste 3 meter
            Parent.GetComponent<SpriteRenderer>().color = new Color(col2.r, col2.g, col2.b, alpha);

            scale = -0.031f * Meter2.transform.position.y + 0.227f;    //skalierung von 0.148 bis 0.11
        }
        Meter2.transform.localScale = new Vector3(scale, scale, 1);
    }
}
