// The project's namespace that a using in LauncherManager names; nothing in it is called, so it is empty.
namespace Solvotix.Launcher { }
