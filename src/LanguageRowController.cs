/*
 * Holds the selectors of one row; LanguageMenuController fills slots 0 to 2.
 */
using UnityEngine;

public class LanguageRowController : MonoBehaviour
{
    public LanguageSelector[] languageSelectors;
}
