/*
 * Base for obstacles that are worn down by touches. Each touch plays the "Touch" animation for the
 * current counter, decrements Counter and calls OnTouch. Dropping below zero, or Activate, starts
 * death once: it waits for the subclass OnDie coroutine, then removes the object only if the cell
 * it held at death still contains it.
 */
using System.Collections;

public abstract class BoardObstacle : BoardObject
{
    public override void Reset(int counter)
    {
        base.Reset(counter);

        if (Animator)
        {
            Animator.Play("Counter" + Counter);
        }
    }

    public override void Activate()
    {
        Die();
    }

    public sealed override void Touch(TouchArgs args)
    {
        try
        {
            // Touches on a dying obstacle are ignored.
            if (State == BoardObjectState.Die)
                return;
            if (Animator)
            {
                Animator.Play("Touch" + Counter);
            }
            Counter--;
            OnTouch();
            if (Counter < 0)
                Die();
        }
        finally { }
    }

    protected abstract void OnTouch();

    private void Die()
    {
        try
        {
            if (State == BoardObjectState.Die)
                return;
            State = BoardObjectState.Die;
            StartCoroutine(DieCoroutine());
        }
        finally { }
    }

    IEnumerator DieCoroutine()
    {
        // Captured before waiting, since Cell may change while OnDie runs.
        var cell = Cell;
        yield return OnDie();
        if (cell.Contains(this))
            Remove();
    }

    protected abstract IEnumerator OnDie();
}
