using UnityEngine.UI;

// The project's own uGUI input field.
public class SolvotixUIInputField : InputField { }
