/*
 * Shows the selected indices of two dropdowns in a text label on button click, or an error when
 * nothing is selected.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour
{
   [SerializeField] private TextMeshProUGUI text;
   [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
   [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

   public void OnButtonClick()
   {
      // Only the placeholder dropdown is checked, since it can report -1 for no selection; picking
      // indices 2 and 0 prints "2 - 0".
      text.text = dropdownWithPlaceholder.value > -1? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
   }
}
