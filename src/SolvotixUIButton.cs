using UnityEngine.UI;

// The project's own uGUI button.
public class SolvotixUIButton : Button { }
