using System.Collections;

/// <summary>
/// Dims the screen by putting a show or hide request on the matte panel, owned by this instance.
/// </summary>
public class Matte : ICutscenePlayback
{
    public bool Show = true;

    public Matte(bool show)
    {
        Show = show;
    }

    public IEnumerator Play()
    {
        if (Show)
            App.UI.Get<MattePanel>().Require(typeof(Matte), 1); // one owner for all steps, so Matte(false) withdraws Matte(true)
        else
            App.UI.Get<MattePanel>().Require(typeof(Matte), 0);
        yield return null;
    }
}
