/*
 * Holds selection state, a label, a menu link and two colours; it defines no behaviour.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class BtnLanguage : MonoBehaviour
{
    bool isSelected;

    [SerializeField] TextMeshPro text;
    [SerializeField] MenuManager menu;

    Color colorSelect;
    Color colorUnselect;
}
