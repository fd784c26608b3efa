/*
 * Stores fonts and black or white font materials, each in a normal and a retina version for medium
 * and large sizes, as public fields a Unity scene can assign; it has no methods.
 */
using UnityEngine;

public class ResolutionManager
    : MonoBehaviour
{
    static ResolutionManager instance;

    /// <summary>
    /// Every field starts null until set.
    /// </summary>
    public Font normalFontMedium = null;
    public Font normalFontLarge = null;
    public Font retinaFontMedium = null;
    public Font retinaFontLarge = null;

    public Material normalMediumBlackFontMaterial = null;
    public Material retinaMediumBlackFontMaterial = null;

    public Material normalLargeBlackFontMaterial = null;
    public Material retinaLargeBlackFontMaterial = null;

    public Material normalMediumWhiteFontMaterial = null;
    public Material retinaMediumWhiteFontMaterial = null;

    public Material normalLargeWhiteFontMaterial = null;
    public Material retinaLargeWhiteFontMaterial = null;
}
