/*
 * Draws a pie chart from stacked radial-filled images. Each AddPart adds a child image filled by
 * its fraction and rotated so that it starts where the previous slices end. Slices are kept so
 * ResetChart can destroy them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPieChart : MonoBehaviour
{
    public Sprite sprite;
    private readonly List<KeyValuePair<float, Image>> parts = new List<KeyValuePair<float, Image>>();

    public void ResetChart()
    {
        foreach (var part in parts)
        {
            Destroy(part.Value.gameObject);
        }

        parts.Clear();
    }

    public void AddPart(float part, Color color)
    {
        // Keys hold degrees, so this sums the angle already used. Example: after a 0.25 slice, the
        // sum is 90 and a following 0.5 slice is turned -90° about z, starting where the first
        // ends.
        float partsSum = 0;
        for (int i = 0; i < parts.Count; i++)
        {
            partsSum += parts[i].Key;
        }

        float degrees = 360 * part;
        GameObject chartPart = new GameObject(color.ToString());
        chartPart.transform.SetParent(transform);
        chartPart.transform.localPosition = Vector3.zero;
        chartPart.transform.localScale = Vector3.one;

        chartPart.transform.localEulerAngles = new Vector3(0, 0, -partsSum);

        Image img = chartPart.AddComponent<Image>();
        img.sprite = sprite;
        img.color = color;
        img.type = Image.Type.Filled;
        img.fillMethod = Image.FillMethod.Radial360;
        img.fillOrigin = (int)Image.Origin360.Top;
        img.fillAmount = part;
        // The slice takes the chart's size at the moment of the call; later size changes do not
        // resize existing slices.
        chartPart.GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().rect.width,
            GetComponent<RectTransform>().rect.height);

        parts.Add(new KeyValuePair<float, Image>(degrees, img));
    }
}
