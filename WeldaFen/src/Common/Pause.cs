using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Common {
    public class Pause {
        private int _count;
        private event Action _onComplete;

        public PauseAwaiter GetAwaiter() {
            return new PauseAwaiter(this);
        }

        // will take a lock on the pause once it's awaited
        public async Task<IDisposable> LockAsync() {
            // Re-checks _count after each wake-up: another continuation resumed by the same
            // Release may have taken a hold first, so loop until the count is still zero here.
            do {
                await this;
            } while (_count != 0);

            return Acquire();
        }
        
        // bump the lock up, return a disposable object to unlock
        public IDisposable Acquire() {
            // No thread synchronization; holds count up without limit.
            _count++;
            return new Unpauser(this);
        }

        private void Release() {
            _count--;

            if (_count <= 0) {
                // Invoking clears all waiters at once; the list is emptied before they run, so a
                // continuation that re-subscribes lands on the fresh list and is not dropped.
                var onComplete = _onComplete;
                _onComplete = null;
                onComplete?.Invoke();
            }
        }

        public struct PauseAwaiter : INotifyCompletion {
            private Pause pause;
            public PauseAwaiter(Pause pause) {
                this.pause = pause;
            }

            public bool IsCompleted => pause._count <= 0;

            public void OnCompleted(Action continuation) {
                // Runs the continuation inline when already free, so nothing waits on an event
                // that never fires.
                if (pause._count <= 0) {
                    continuation();
                    return;
                }

                pause._onComplete += continuation;
            }

            public void GetResult() {
            }
        }

        private struct Unpauser : IDisposable {
            private Pause pause;

            public Unpauser(Pause pause) {
                this.pause = pause;
            }

            void IDisposable.Dispose() {
                pause.Release();
            }
        }
    }
}
