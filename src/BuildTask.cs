/*
 * Applies a stored decor state to the user: SetDecor records an ID and a state, then Begin finds
 * or creates the matching UserDecor, sets its State, raises the decor restore event and returns
 * the save promise. SetDecor must run before Begin, because a null ID makes Begin return an
 * already rejected promise.
 */
using System.Linq;

public class BuildTask : ITask
{
    private string decorId;
    private int decorState;

    public Promise Begin()
    {
        if (decorId == null)
        {
            Promise promise = new Promise();
            promise.Reject(null);
            return promise;
        }

        UserDecor decor = App.User.Decors.FirstOrDefault(x => x.ID == decorId);
        if (decor == null)
        {
            decor = new UserDecor();
            decor.ID = decorId;
            App.User.Decors.Add(decor);
        }

        decor.State = decorState;

        App.OnDecorRestoreComplete.Invoke(decorId);
        return App.Do(new SaveTask());
    }

    public BuildTask SetDecor(string decorId, int decorState)
    {
        this.decorId = decorId;
        this.decorState = decorState;
        return this;
    }
}
