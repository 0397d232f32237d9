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
            App.UI.Get<MattePanel>().Require(this, 1);
        else
            App.UI.Get<MattePanel>().Require(this, 0);
        yield return null;
    }
}
