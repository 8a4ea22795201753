using SolleVel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Mono;

/// <summary>
/// Provides functionality to handle multiline text input in a TMP_InputField component.
/// </summary>
/// <remarks>This class monitors input key states to toggle between submit-on-enter and newline modes in a
/// TMP_InputField. The newline mode is activated when the left Shift key is held and the input field is focused.
/// </remarks>
public class MultilineInputField : MonoBehaviour
{
    // State
    private TMP_InputField _inputField;

    void Awake()
    {
        _inputField = GetComponent<TMP_InputField>();
        if (_inputField == null)
        {
            Plugin.Logger.LogError("ChatInputField: No TMP_InputField found on the GameObject.");
            return;
        }

        _inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
    }

    void Update()
    {
        if (_inputField == null || !_inputField.isFocused)
        {
            return;
        }

        // Hold Shift so Enter inserts a new line, release so Enter submits
        if (Input.GetKey(KeyCode.LeftShift))
        {
            _inputField.lineType = TMP_InputField.LineType.MultiLineNewline;
        }
        else
        {
            _inputField.lineType = TMP_InputField.LineType.MultiLineSubmit;
        }
    }
}
