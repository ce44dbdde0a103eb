namespace Ralbevel {
    // A value that closures can share and change.
    public class MutableBox<T> {
        public T value;

        public MutableBox(T value) {
            this.value = value;
        }
    }
}
