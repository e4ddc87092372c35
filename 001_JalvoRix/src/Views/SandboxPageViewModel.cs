namespace JalvoRix.Views
{
    // The sender of the "allowLandScapePortrait" and "preventLandScape" messages the Android head subscribes to.
    public class SandboxPageViewModel
    {
    }
}
