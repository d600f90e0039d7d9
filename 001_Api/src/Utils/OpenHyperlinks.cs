/*
 * Makes links in a TextMeshPro text clickable and recolours the link under the mouse. Each frame,
 * Update finds the link at the mouse position, paints it with a tinted colour and restores the
 * base colour of the link it last hovered. A click opens the hit link's ID as a URL, and leaving
 * the text restores the last link. SetLinkToColor writes a colour into the vertices of a link's
 * visible characters and pushes the mesh update.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Utils
{
[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler, IPointerExitHandler
{

    /// <summary>
    /// Text searched for links. It must be assigned, since nothing here fills it from the required
    /// TextMeshProUGUI.
    /// </summary>
    public TMP_Text pTextMeshPro;

    public Camera pCamera; // Set to null if Canvas RenderMode.Overlay


    /// <summary>
    /// Base link colour, used when restoring a link; the hover colour is
    /// hyperlinkColor.Tint(0.75f).
    /// </summary>
    Color32 hyperlinkColor = new Color32(255, 156, 0, 255);
    /// <summary>
    /// Index of the last hovered link. It starts at 0, so before any hover, Update paints link 0
    /// with the base colour whenever no link is hit.
    /// </summary>
    private int lastLink;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Uses Input.mousePosition rather than eventData; -1 means no link was hit.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);

        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }

    /// <summary>
    /// Проверка позиции Mouse относительно ссылок
    /// при наведении меняем цвет
    /// </summary>
    public void Update()
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);

        if (linkIndex != -1)
        {
            // The hovered link is recoloured every frame, not only when it changes.
            SetLinkToColor(linkIndex, hyperlinkColor.Tint(0.75f));
            // When the pointer moves straight from one link to another, the old link is restored
            // in the same frame.
            if (lastLink != linkIndex)
            {
                SetLinkToColor(lastLink, hyperlinkColor);
            }
            lastLink = linkIndex;
        }
        else
        {
            // With no link hit, the last link is repainted every frame and lastLink keeps its
            // value.
            SetLinkToColor(lastLink, hyperlinkColor);
        }
    }

    /// <summary>
    /// Restores the last hovered link; Update does the same on the next frame when no link is hit.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        SetLinkToColor(lastLink, hyperlinkColor);
    }

    /// <summary>
    /// Returns copies of the colour arrays taken before each character is changed; the callers here
    /// ignore the result.
    /// </summary>
    List<Color32[]> SetLinkToColor(int linkIndex, Color32 color)
    {
        // A text without that link has nothing to colour.
        if (linkIndex >= pTextMeshPro.textInfo.linkCount)
            return new List<Color32[]>();
        TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
        var oldVertexColors = new List<Color32[]>();

        for (int i = 0; i < linkInfo.linkTextLength; i++)
        {
            // A link covers linkTextLength consecutive characters, starting at
            // linkTextfirstCharacterIndex.
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;

            TMP_CharacterInfo charInfo = pTextMeshPro.textInfo.characterInfo[characterIndex];
            int meshIndex = charInfo.materialReferenceIndex;
            int vertexIndex = charInfo.vertexIndex;

            //пишем предыдущий набор цветов вершин для обратной связи
            Color32[] vertexColors = pTextMeshPro.textInfo.meshInfo[meshIndex].colors32;
            // ToArray copies the material's whole colour array once per character, so a
            // 5-character link makes 5 full copies.
            oldVertexColors.Add(vertexColors.ToArray());

            // Invisible characters, such as spaces, have no quad, so no vertices are changed for
            // them.
            if (charInfo.isVisible)
            {
                // Each character quad has four vertices starting at vertexIndex, and all four get
                // the same colour.
                vertexColors[vertexIndex + 0] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;
            }
        }

        // Update Geometry
        pTextMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);

        return oldVertexColors;
    }
}
}
