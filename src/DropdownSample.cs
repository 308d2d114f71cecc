// Defines the Drop Down
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Shows the two dropdowns' selected indices in a text label when a button is clicked.
/// </summary>
public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;
        [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown's value is checked, and -1 gives the error text; indices 0
        // (without) and 2 (with) show "0 - 2".
        text.text = dropdownWithPlaceholder.value > -1
        ? "Selected values:\n" + dropdownWithoutPlaceholder.value.ToString() + " - " + dropdownWithPlaceholder.value.ToString()
        : "Error: Please make a selection";
    }
}
