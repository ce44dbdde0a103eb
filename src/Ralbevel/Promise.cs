using System;

namespace Ralbevel {
    // The completing side of a CoroutineTask: whoever holds the promise fulfills or fails it,
    // and whoever holds its task is told.
    public class Promise {
        public readonly CoroutineTask task = new CoroutineTask();

        public void Fulfill() {
            task._CompleteSuccessfully();
        }

        public void Fail(Exception exception) {
            task._CompleteWithFailure(exception);
        }
    }

    public class Promise<T> {
        public readonly CoroutineTask<T> task = new CoroutineTask<T>();

        public void Fulfill(T result) {
            task._CompleteSuccessfully(result);
        }

        public void Fail(Exception exception) {
            task._CompleteWithFailure(exception);
        }
    }
}
