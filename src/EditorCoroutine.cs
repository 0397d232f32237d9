/*
 * Steps an IEnumerator by hand, one step per Update call, keeping a stack so that an enumerator
 * yielded from a routine runs to its end before its parent resumes. Start and Stop have empty
 * bodies here, so each routine advances only when its owner calls Update.
 */
using System.Collections;
using System.Collections.Generic;

public class EditorCoroutine {

    private Stack<IEnumerator> routines = new Stack<IEnumerator>();

    private EditorCoroutine() {}

    private static List<EditorCoroutine> coroutines = new List<EditorCoroutine>();
    public static void StopAll() {
        while (coroutines.Count > 0) {
            coroutines[0].Stop();
        }
    }

    public static EditorCoroutine Start(IEnumerator routine) {
        EditorCoroutine coroutine = new EditorCoroutine();
        coroutine.routines.Push(routine);
        coroutine.Start();
        return coroutine;
    }

    void Start() { }
    public void Stop() { }

    public void Update() {
        if (routines.Count == 0) {
            Stop();
        } else {
            IEnumerator currentRoutine = routines.Peek();
            bool yielded = currentRoutine.MoveNext();
            if (yielded) {
                var current = currentRoutine.Current;
                // A nested enumerator is pushed so the next Update steps it first; any other
                // yielded value just waits one Update.
                if (current is IEnumerator) {
                    routines.Push((IEnumerator)current);
                }
            } else {
                // A finished routine is popped so its parent continues on the next Update.
                routines.Pop();
            }
        }
    }
}
